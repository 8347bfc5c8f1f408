/*
 * Posts a JSON copy of an XML attendance-writeback payload to a remote API for one school, but
 * only when the settings enable writeback verification. The proxy constructor chains to the
 * parameterless one, so SettingsService exists before any request is made; it decides both whether
 * to post and whether NorvelorProxy is applied.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Xml;
using ApplicationDatabaseLibrary.Services;
using Newtonsoft.Json;
using Polly;

namespace SYMETROInterface
{
    public class AttendanceWritebackLogger
    {
        public IWebProxy NorvelorProxy;
        public SettingsService SettingsService;

        public AttendanceWritebackLogger(IWebProxy norvelorProxy)
            : this()
        {
            NorvelorProxy = norvelorProxy;
        }

        private string BaseUrl = "https://train.api.example/v1.0";

        public AttendanceWritebackLogger()
        {
            SettingsService = new SettingsService();
        }

        [Conditional("DEBUG")]
        private void SetDebugBaseUrl()
        {
            BaseUrl = "https://service-train.example/v1.0";
        }

        private WebRequest PrepareRequest(string url)
        {
            var request = WebRequest.Create(url);

            // The supplied proxy is used when non-default proxy settings or a proxy are
            // configured; otherwise the request keeps its default proxy.
            if (!SettingsService.IsUsingDefaultProxySettings() || SettingsService.IsProxyUsed())
            {
                request.Proxy = NorvelorProxy;
            }
            return request;
        }

        public void MarkWritebackAsSuccessful(string schoolId, XmlNode payload)
        {
            if (SettingsService.VerifyAttendanceWritebacks() == false)
            {
                return;
            }

            // A WebException, including one GetResponse raises for an error status, causes up to 9
            // retries 5 seconds apart (10 attempts in all); after that, or on any other exception
            // type, it propagates.
            Policy
                .Handle<WebException>()
                .WaitAndRetry(9, retryAttempt => TimeSpan.FromSeconds(5))
                .Execute(() =>
                {
                    // A fresh request is built inside the lambda because each attempt needs its
                    // own WebRequest.
                    var url = $"{BaseUrl}/schools/{schoolId}/attendance-writebacks";
                    var request = PrepareRequest(url);
                    request.Method = "POST";
                    request.ContentType = "application/json";

                    using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                    {
                        string json = JsonConvert.SerializeXmlNode(payload);
                        streamWriter.Write(json);
                    }

                    var response = (HttpWebResponse) request.GetResponse();
                    response.Close();
                });
        }
    }
}
