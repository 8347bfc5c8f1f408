/*
 * Checks with a remote writebacks service whether a writeback may be saved and then marks it
 * successful, but only when the settings service turns verification on. Each request goes through
 * PrepareRequest, which chooses the proxy, and targets the fixed base URL plus the writeback ID.
 */
using System;
using System.IO;
using System.Net;
using Polly;
using ApplicationDatabaseLibrary.Services;

namespace SYMETROInterface
{
    public class WritebackVerifier
    {
        private IWebProxy NorvelorProxy { get; set; }
        private string BaseUrl = "https://train.service.example/v1.0";
        private SettingsService SettingsService;

        public WritebackVerifier(IWebProxy norvelorProxy) : this()
        {
            this.NorvelorProxy = norvelorProxy;
        }

        public WritebackVerifier()
        {
            SettingsService = new SettingsService();
        }

        private WebRequest PrepareRequest(string url)
        {
            var request = WebRequest.Create(url);

            // The supplied proxy is used when proxy settings are customised or a proxy is in use;
            // otherwise the request keeps its default proxy.
            if (!SettingsService.IsUsingDefaultProxySettings() || SettingsService.IsProxyUsed())
            {
                request.Proxy = NorvelorProxy;
            }


            return request;
        }

        public bool CanSaveWriteback(string norvelorId)
        {
            // With verification off, every writeback is allowed.
            if(!SettingsService.VerifyBehaviourWritebacks())
            {
                return true;
            }

            string webAddress = string.Format("{0}/writebacks/{1}", BaseUrl, norvelorId);
            var request = PrepareRequest(webAddress);
            // This is a GET request, and only 201 Created counts as allowed. Error statuses come
            // out as a WebException from GetResponse rather than as false.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                reader.ReadToEnd();

                return response.StatusCode == HttpStatusCode.Created;
            }
        }

        public void MarkWritebackAsSuccessful(string norvelorId)
        {
            if (!SettingsService.VerifyBehaviourWritebacks())
            {
                return;
            }

            // Nine retries five seconds apart give up to ten attempts. Only WebException is
            // retried, and the last one propagates.
            var policy = Policy.Handle<WebException>()
                .WaitAndRetry(9, retryAttempt => TimeSpan.FromSeconds(5));

            policy.Execute(() =>
            {
                string webAddress = string.Format("{0}/writebacks/{1}/successful", BaseUrl, norvelorId);
                var request = PrepareRequest(webAddress);
                request.Method = "PUT";
                var response = (HttpWebResponse)request.GetResponse();
                response.Close();
            });
        }
    }
}
