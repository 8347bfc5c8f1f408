// Stand-in for what Mono's WCF lacks: WebFaultException<T>, and a WebHttpBehavior that answers
// faults with their status.
using System;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace ServiceBusLibrary
{
    // Mono's System.ServiceModel.Web has no WebFaultException<T> (an operation that names it fails to
    // load: TypeLoadException, answered 500), and its WebHttpBehavior turns no exception into an HTTP
    // status. Declared in this namespace, these two are what AzureServiceBus's
    // `throw new WebFaultException<string>(...)` and ServiceBus's `new WebHttpBehavior()` name, so a
    // fault is answered, as on .NET, with its status code and its detail as JSON.

    interface IWebFault
    {
        HttpStatusCode StatusCode { get; }
        object Detail { get; }
        Type DetailType { get; }
    }

    public class WebFaultException<T> : FaultException<T>, IWebFault
    {
        public WebFaultException(T detail, HttpStatusCode statusCode) : base(detail) => StatusCode = statusCode;

        public HttpStatusCode StatusCode { get; }

        object IWebFault.Detail => Detail;

        Type IWebFault.DetailType => typeof(T);
    }

    public class WebHttpBehavior : System.ServiceModel.Description.WebHttpBehavior
    {
        protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            base.AddServerErrorHandlers(endpoint, endpointDispatcher);
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new WebFaultHandler());
        }

        class WebFaultHandler : IErrorHandler
        {
            public bool HandleError(Exception error) => false;

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                if (!(error is IWebFault webFault))
                    return;
                fault = Message.CreateMessage(version, null, webFault.Detail, new DataContractJsonSerializer(webFault.DetailType));
                fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
                HttpResponseMessageProperty response = new HttpResponseMessageProperty { StatusCode = webFault.StatusCode };
                response.Headers[HttpResponseHeader.ContentType] = "application/json; charset=utf-8";
                fault.Properties.Add(HttpResponseMessageProperty.Name, response);
            }
        }
    }
}
