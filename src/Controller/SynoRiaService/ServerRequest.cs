/*
 * Callers set the method, parameters and cookies, then Start queues Run, which creates an
 * HttpWebRequest, writes any POST body in chunks through a throttling stream, and hands the reply
 * stream to the reader. Abort sets a flag shared with the worker thread and cancels the live
 * request, so Run ends in its stopped path whichever step it has reached. Outcomes reach the
 * request's own events and also the RequestsManager when one is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using BelveVo.Controller.Events;
using BelveVo.Controller.SynoRiaService.Requests;

namespace BelveVo.Controller.SynoRiaService
{
    /// <summary>
    /// Only the two POST kinds send the parameters, as a body; Get sends nothing but ServerUrl.
    /// </summary>
    public enum RequestMethodType
    {
        PostMultipart,
        PostUrlEncoded,
        Get
    }

    /// <summary>
    /// One HTTP request to the image service, sent on a thread pool thread. The reply body goes
    /// through the reader (text unless another is given) and arrives with OnSuccess; a transport
    /// failure or an HTTP error status raises OnError. RequestsManager hears OnStart when the
    /// request is started, progress while the body is sent and the reply is read, then OnSuccess,
    /// OnError, or OnStoped after Abort.
    /// </summary>
    public class ServerRequest
    {
        private readonly Logger.Logger _logger = new Logger.Logger(typeof(ServerRequest));
        /// <summary>
        /// Kept in order and may hold one key several times through AppendParameter; the body lists
        /// them in this order.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _parameters = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Sent with every run, bound to the request address.
        /// </summary>
        private readonly CookieCollection _cookies = new CookieCollection();
        /// <summary>
        /// Receives the whole reply stream, then gives its result through GetData.
        /// </summary>
        private readonly IResponseReader _reader;
        /// <summary>
        /// Null until Run creates the request; Abort reads it from another thread.
        /// </summary>
        private HttpWebRequest _request;
        /// <summary>
        /// Volatile because Abort runs on the caller's thread while Run reads the flag on a pool
        /// thread.
        /// </summary>
        private volatile bool _aborted;
        private readonly string _protocol;
        /// <summary>
        /// Server plus url; the ServerUrl setter replaces it.
        /// </summary>
        private string _address;

        public event EventHandler<WebResponseEventArgs> OnSuccess;
        public event EventHandler OnError;

        public IRequestsManager RequestsManager { get; set; }

        public RequestMethodType RequestMethod { get; set; }

        /// <summary>
        /// protocol + server + url, e.g. "http://" + "www.host.com" + "/login.php". Setting it
        /// replaces what follows the protocol.
        /// </summary>
        public string ServerUrl
        {
            get { return _protocol + _address; }
            set { _address = value; }
        }

        /// <summary>
        /// A null url adds nothing, since string concatenation treats null as empty.
        /// </summary>
        public ServerRequest(string protocol, string server, string url = null, IResponseReader reader = null)
        {
            _protocol = protocol;
            _address = server + url;
            _reader = reader ?? new TextResponseReaderStrategy();
            RequestMethod = RequestMethodType.Get;
        }

        /// <summary>
        /// Sets the parameter, replacing any value the key had.
        /// </summary>
        public void AddParameter(string key, string value)
        {
            // Removing first leaves the key once, at the end, e.g. a, b then setting a again gives
            // b, a.
            _parameters.RemoveAll(p => p.Key == key);
            _parameters.Add(new KeyValuePair<string, string>(key, value));
        }

        /// <summary>
        /// Adds one more value under the key; each is sent as its own field.
        /// </summary>
        public void AppendParameter(string key, string value)
        {
            _parameters.Add(new KeyValuePair<string, string>(key, value));
        }

        public void AddCookie(string name, string value)
        {
            _cookies.Add(new Cookie(name, value));
        }

        public virtual bool Start()
        {
            // The manager hears OnStart before the work is queued; the return value is whether the
            // thread pool accepted it.
            if (RequestsManager != null)
                RequestsManager.OnStart(this);
            return ThreadPool.QueueUserWorkItem(state => Run());
        }

        public void Abort()
        {
            // The flag is set before the request is read, so a Run without a request yet stops at
            // its first check, and a running one has its pending network call throw.
            _aborted = true;
            var request = _request;
            if (request != null)
                request.Abort();
        }

        /// <summary>
        /// A multipart request may supply one more part here: its headers from
        /// "Content-Disposition: ..." on, the blank line and the content.
        /// </summary>
        protected virtual void GetCustomPostData(ref byte[] buffer)
        {
        }

        private void Run()
        {
            WebResponseEventArgs args;
            try
            {
                // An Abort that came before the thread ran ends here, through the stopped path in
                // the catch.
                if (_aborted)
                    throw new WebException("aborted", WebExceptionStatus.RequestCanceled);

                _logger.debug("{0} {1}", RequestMethod, ServerUrl);
                var request = (HttpWebRequest)WebRequest.Create(ServerUrl);
                // Stored before any network call so that Abort can cancel it.
                _request = request;
                request.CookieContainer = new CookieContainer();
                // The cookies are bound to this address, so they go to this host only.
                request.CookieContainer.Add(request.RequestUri, _cookies);

                if (RequestMethod == RequestMethodType.Get)
                    request.Method = "GET";
                else
                {
                    string contentType;
                    byte[] body = RequestMethod == RequestMethodType.PostMultipart
                        ? GetMultipartBody(out contentType)
                        : GetUrlEncodedBody(out contentType);
                    request.Method = "POST";
                    request.ContentType = contentType;
                    request.ContentLength = body.Length;
                    // With the length known and buffering off, bytes go out as they are written,
                    // so progress and the bandwidth limit follow the real sending.
                    request.AllowWriteStreamBuffering = false;
                    // Chunks of the buffer size let the stream sleep and report between pieces,
                    // e.g. a 20000-byte body goes as 8192, 8192 and 3616 bytes.
                    using (var stream = new BwLimitedStream(request.GetRequestStream(), true, sent => Progress(sent, body.Length)))
                        for (int offset = 0; offset < body.Length; offset += BwLimitedStream._readBufferSize)
                            stream.Write(body, offset, Math.Min(BwLimitedStream._readBufferSize, body.Length - offset));
                }

                // GetResponse throws a WebException for an error status, which the catch turns
                // into OnError.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // ContentLength is -1 without a length header; the progress total is then 0.
                    long total = Math.Max(0, response.ContentLength);
                    using (var stream = new BwLimitedStream(response.GetResponseStream(), false, read => Progress(read, total)))
                        _reader.Read(stream);

                    // Each cookie the reply sets, as "name=value;", e.g. "id=5; user=bob;".
                    var cookie = new StringBuilder();
                    foreach (Cookie c in response.Cookies)
                        cookie.Append(cookie.Length > 0 ? " " : "").Append(c.Name).Append('=').Append(c.Value).Append(';');

                    // At most one field is filled: string data gives ResponseString, a byte array
                    // gives ResponseBytes, anything else gives neither.
                    object data = _reader.GetData();
                    args = new WebResponseEventArgs(data as string, data as byte[], cookie.ToString());
                }
                // An Abort arriving while the reply is read still counts as stopped, not as
                // success.
                if (_aborted)
                    throw new WebException("aborted", WebExceptionStatus.RequestCanceled);
            }
            catch (Exception ex)
            {
                // With the flag set, OnError handlers are not told; only the manager hears
                // OnStoped.
                if (_aborted)
                {
                    _logger.debug("Request stopped: {0}", ServerUrl);
                    if (RequestsManager != null)
                        RequestsManager.OnStoped(this);
                    return;
                }

                _logger.error("Request failed: {0}", ServerUrl);
                _logger.error(ex);
                // A throwing OnError handler is only logged, so the manager still hears of the
                // failure.
                try
                {
                    EventFire.Fire(this, OnError);
                }
                catch (Exception handlerEx)
                {
                    _logger.error(handlerEx);
                }
                if (RequestsManager != null)
                    RequestsManager.OnError(this);
                return;
            }

            // Binary replies are logged as empty text.
            _logger.traffic(args.ResponseString ?? "");
            // A handler that throws does not reach OnError; the manager hears of a failure.
            try
            {
                if (OnSuccess != null)
                    OnSuccess(this, args);
            }
            catch (Exception ex)
            {
                _logger.error(ex);
                if (RequestsManager != null)
                    RequestsManager.OnError(this);
                return;
            }
            if (RequestsManager != null)
                RequestsManager.OnSuccess(this);
        }

        /// <summary>
        /// current counts bytes moved in one direction; total is the body length while sending and
        /// the reply length while reading, so a POST reports two runs that each start again from
        /// the beginning.
        /// </summary>
        private void Progress(long current, long total)
        {
            if (RequestsManager != null)
                RequestsManager.OnProgressReport(this, current, total);
        }

        private byte[] GetMultipartBody(out string contentType)
        {
            // The boundary is dashes followed by the clock's ticks in hex.
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
            contentType = "multipart/form-data; boundary=" + boundary;

            var body = new MemoryStream();
            var text = new StringBuilder();
            // Each parameter becomes its own form part, with its value written as it is.
            foreach (var p in _parameters)
                text.Append("--").Append(boundary).Append("\r\n")
                    .Append("Content-Disposition: form-data; name=\"").Append(p.Key).Append("\"\r\n\r\n")
                    .Append(p.Value).Append("\r\n");

            byte[] custom = null;
            GetCustomPostData(ref custom);
            // The text so far goes into the body before the raw custom bytes, keeping the parts in
            // order; the buffer then restarts with the line break ending the custom part.
            if (custom != null)
            {
                text.Append("--").Append(boundary).Append("\r\n");
                Write(body, text.ToString());
                body.Write(custom, 0, custom.Length);
                text.Clear().Append("\r\n");
            }
            // The closing boundary ends with two dashes, which marks the end of a multipart body.
            text.Append("--").Append(boundary).Append("--\r\n");
            Write(body, text.ToString());
            return body.ToArray();
        }

        private byte[] GetUrlEncodedBody(out string contentType)
        {
            contentType = "application/x-www-form-urlencoded";
            var text = new StringBuilder();
            foreach (var p in _parameters)
            {
                if (text.Length > 0)
                    text.Append('&');
                // Keys and values are percent-escaped and a null value is sent empty, e.g. key "a
                // b" with "x&y" gives a%20b=x%26y.
                text.Append(Uri.EscapeDataString(p.Key)).Append('=').Append(Uri.EscapeDataString(p.Value ?? ""));
            }
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        private static void Write(Stream stream, string text)
        {
            // All text parts are UTF-8 encoded.
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
