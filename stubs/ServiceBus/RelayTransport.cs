// Stand-in for the transport of the Azure relay client's WebHttpRelayBinding (Microsoft.ServiceBus,
// not served): the relay's listener, here System.Net's HttpListener on the local
// address that ServiceBusEnvironment.CreateServiceUri gives. Every HTTP method goes on to WCF (Mono's
// own HTTP transport takes only GET and POST), and each request comes on a channel of its own, a
// session of one request, so that Mono's WCF, which keys service instances by session, makes one
// instance per request as .NET does for a web binding (with Mono's own transport every request
// shares the first request's instance).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.ServiceBus
{
    class RelayTransportBindingElement : HttpTransportBindingElement
    {
        public RelayTransportBindingElement(HttpTransportBindingElement element) : base(element) { }

        public override BindingElement Clone() => new RelayTransportBindingElement(this);

        public override bool CanBuildChannelListener<TChannel>(BindingContext context) => typeof(TChannel) == typeof(IReplyChannel);

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            MessageEncodingBindingElement encoding = context.BindingParameters.Find<MessageEncodingBindingElement>()
                ?? context.Binding.CreateBindingElements().Find<MessageEncodingBindingElement>(); // Mono's web encoding adds itself to neither
            Uri uri = new Uri(context.ListenUriBaseAddress.AbsoluteUri.TrimEnd('/') + "/" + context.ListenUriRelativeAddress.TrimStart('/'));
            return (IChannelListener<TChannel>) (object) new RelayListener(uri, encoding.CreateMessageEncoderFactory().Encoder, context.Binding);
        }
    }

    class RelayListener : ChannelListenerBase<IReplyChannel>
    {
        private readonly Uri uri;
        internal readonly MessageEncoder Encoder;
        private readonly HttpListener listener = new HttpListener();
        private readonly BlockingCollection<HttpListenerContext> requests = new BlockingCollection<HttpListenerContext>();

        public RelayListener(Uri uri, MessageEncoder encoder, IDefaultCommunicationTimeouts timeouts) : base(timeouts)
        {
            this.uri = uri;
            Encoder = encoder;
        }

        public override Uri Uri => uri;

        /// <summary>The next request, or null when none came within timeout or the listener closed.</summary>
        internal HttpListenerContext Take(TimeSpan timeout) =>
            requests.TryTake(out HttpListenerContext request, Relay.Milliseconds(timeout)) ? request : null;

        private void Received(IAsyncResult result)
        {
            try
            {
                requests.Add(listener.EndGetContext(result));
            }
            catch (Exception) { } // the listener closed, or the request broke off
            try
            {
                if (listener.IsListening) listener.BeginGetContext(Received, null);
            }
            catch (Exception) { } // closed meanwhile
        }

        protected override IReplyChannel OnAcceptChannel(TimeSpan timeout) => State == CommunicationState.Opened ? new RelayChannel(this) : null;

        protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state) => Relay.Begin(() => OnAcceptChannel(timeout), callback, state);

        protected override IReplyChannel OnEndAcceptChannel(IAsyncResult result) => Relay.End<IReplyChannel>(result);

        protected override bool OnWaitForChannel(TimeSpan timeout) => State == CommunicationState.Opened;

        protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, object state) => Relay.Begin(() => OnWaitForChannel(timeout), callback, state);

        protected override bool OnEndWaitForChannel(IAsyncResult result) => Relay.End<bool>(result);

        protected override void OnOpen(TimeSpan timeout)
        {
            listener.Prefixes.Add(uri.AbsoluteUri.EndsWith("/") ? uri.AbsoluteUri : uri.AbsoluteUri + "/");
            listener.Start();
            listener.BeginGetContext(Received, null);
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => Relay.Begin(() => { OnOpen(timeout); return true; }, callback, state);

        protected override void OnEndOpen(IAsyncResult result) => Relay.End<bool>(result);

        protected override void OnClose(TimeSpan timeout) => OnAbort();

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) => Relay.Begin(() => { OnClose(timeout); return true; }, callback, state);

        protected override void OnEndClose(IAsyncResult result) => Relay.End<bool>(result);

        protected override void OnAbort()
        {
            listener.Close();
            requests.CompleteAdding();
        }
    }

    /// <summary>Receives one request, then reports that no more come, so WCF closes it and accepts another.</summary>
    class RelayChannel : ChannelBase, IReplyChannel, ISessionChannel<IInputSession>
    {
        private readonly RelayListener listener;
        private int received;

        public RelayChannel(RelayListener listener) : base(listener) => this.listener = listener;

        public EndpointAddress LocalAddress => new EndpointAddress(listener.Uri);

        /// <summary>Null until the request comes: Mono's dispatcher fails on a second channel that has a session when accepted.</summary>
        public IInputSession Session { get; private set; }

        class RelaySession : IInputSession
        {
            public string Id { get; } = Guid.NewGuid().ToString();
        }

        public bool TryReceiveRequest(TimeSpan timeout, out RequestContext context)
        {
            context = null;
            HttpListenerContext http = Interlocked.Exchange(ref received, 1) == 0 ? listener.Take(timeout) : null;
            if (http == null)
                return false;
            Session = new RelaySession();
            Message message = http.Request.HasEntityBody
                ? listener.Encoder.ReadMessage(http.Request.InputStream, 0x10000, http.Request.ContentType)
                : Message.CreateMessage(MessageVersion.None, (string) null);
            message.Headers.To = http.Request.Url;
            message.Properties.Via = listener.Uri;
            HttpRequestMessageProperty request = new HttpRequestMessageProperty { Method = http.Request.HttpMethod, QueryString = http.Request.Url.Query.TrimStart('?') };
            request.Headers.Add(http.Request.Headers);
            message.Properties.Add(HttpRequestMessageProperty.Name, request);
            context = new RelayRequestContext(http, message, listener.Encoder);
            return true;
        }

        public IAsyncResult BeginTryReceiveRequest(TimeSpan timeout, AsyncCallback callback, object state) =>
            Relay.Begin(() => TryReceiveRequest(timeout, out RequestContext context) ? context : null, callback, state);

        public bool EndTryReceiveRequest(IAsyncResult result, out RequestContext context) => (context = Relay.End<RequestContext>(result)) != null;

        public RequestContext ReceiveRequest(TimeSpan timeout) => TryReceiveRequest(timeout, out RequestContext context) ? context : throw new TimeoutException();

        public RequestContext ReceiveRequest() => ReceiveRequest(DefaultReceiveTimeout);

        public IAsyncResult BeginReceiveRequest(TimeSpan timeout, AsyncCallback callback, object state) => Relay.Begin(() => ReceiveRequest(timeout), callback, state);

        public IAsyncResult BeginReceiveRequest(AsyncCallback callback, object state) => BeginReceiveRequest(DefaultReceiveTimeout, callback, state);

        public RequestContext EndReceiveRequest(IAsyncResult result) => Relay.End<RequestContext>(result);

        /// <summary>
        /// WaitForRequest and its asynchronous pair always throw NotSupportedException in this
        /// stub, whereas WCF's own reply channels let a caller wait for a request to arrive without
        /// taking it.
        /// </summary>
        public bool WaitForRequest(TimeSpan timeout) => throw new NotSupportedException();

        public IAsyncResult BeginWaitForRequest(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();

        public bool EndWaitForRequest(IAsyncResult result) => throw new NotSupportedException();

        protected override void OnOpen(TimeSpan timeout) { }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => Relay.Begin(() => true, callback, state);

        protected override void OnEndOpen(IAsyncResult result) => Relay.End<bool>(result);

        protected override void OnClose(TimeSpan timeout) { }

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) => Relay.Begin(() => true, callback, state);

        protected override void OnEndClose(IAsyncResult result) => Relay.End<bool>(result);

        protected override void OnAbort() { }
    }

    /// <summary>Writes WCF's reply to the HTTP response: status and headers from its HttpResponseMessageProperty.</summary>
    class RelayRequestContext : RequestContext
    {
        private readonly HttpListenerContext http;
        private readonly MessageEncoder encoder;
        private int replied;

        public RelayRequestContext(HttpListenerContext http, Message request, MessageEncoder encoder)
        {
            this.http = http;
            this.encoder = encoder;
            RequestMessage = request;
        }

        public override Message RequestMessage { get; }

        public override void Reply(Message message) => Reply(message, TimeSpan.Zero);

        public override void Reply(Message message, TimeSpan timeout)
        {
            if (Interlocked.Exchange(ref replied, 1) == 1)
                return;
            HttpListenerResponse response = http.Response;
            try
            {
                HttpResponseMessageProperty property = message != null && message.Properties.TryGetValue(HttpResponseMessageProperty.Name, out object value)
                    ? value as HttpResponseMessageProperty : null;
                response.StatusCode = property != null ? (int) property.StatusCode : message != null && message.IsFault ? 500 : 200;
                foreach (string name in property?.Headers.AllKeys ?? new string[0])
                    if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) response.ContentType = property.Headers[name];
                    else if (!name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) response.Headers[name] = property.Headers[name];
                if (message != null && !message.IsEmpty && response.StatusCode != 204 && property?.SuppressEntityBody != true)
                {
                    MemoryStream body = new MemoryStream();
                    encoder.WriteMessage(message, body);
                    if (response.ContentType == null) response.ContentType = encoder.ContentType;
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body.GetBuffer(), 0, (int) body.Length);
                }
            }
            finally
            {
                response.Close();
            }
        }

        public override IAsyncResult BeginReply(Message message, AsyncCallback callback, object state) => BeginReply(message, TimeSpan.Zero, callback, state);

        public override IAsyncResult BeginReply(Message message, TimeSpan timeout, AsyncCallback callback, object state) =>
            Relay.Begin(() => { Reply(message, timeout); return true; }, callback, state);

        public override void EndReply(IAsyncResult result) => Relay.End<bool>(result);

        public override void Abort()
        {
            if (Interlocked.Exchange(ref replied, 1) == 0) http.Response.Abort();
        }

        public override void Close() => Close(TimeSpan.Zero);

        public override void Close(TimeSpan timeout) => Reply(null, timeout);
    }

    static class Relay
    {
        /// <summary>Runs work on a thread of its own (it may wait for a request) as an IAsyncResult carrying state.</summary>
        public static IAsyncResult Begin<T>(Func<T> work, AsyncCallback callback, object state)
        {
            Task<T> task = Task.Factory.StartNew(_ => work(), state, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            if (callback != null)
                task.ContinueWith(done => callback(done));
            return task;
        }

        public static T End<T>(IAsyncResult result) => ((Task<T>) result).GetAwaiter().GetResult();

        public static int Milliseconds(TimeSpan timeout) => timeout >= TimeSpan.FromMilliseconds(int.MaxValue) ? Timeout.Infinite : (int) Math.Max(0, timeout.TotalMilliseconds);
    }
}
