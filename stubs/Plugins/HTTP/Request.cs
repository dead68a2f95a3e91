// Replacement of the UnityHTTP-style HTTP.Request, handing on to HttpClient (EngineHost.Http, which reads
// the proxy setting http_proxy at each request); timeout is in seconds and ends in a System.TimeoutException.
// Send() can be yielded from a coroutine and is done when the response is in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
    public class Request
    {
        public string method;
        public Uri uri;
        public byte[] bytes;
        public int timeout = 30;
        public Headers headers = new Headers();
        public Response response;
        public Exception exception;
        public bool isDone;

        public Request(string method, string uri) : this(method, uri, null) { }
        public Request(string method, string uri, byte[] bytes)
        {
            this.method = method;
            this.uri = new Uri(uri);
            this.bytes = bytes;
        }

        public IEnumerator Send()
        {
            EngineHost.NetworkStarted();
            var task = Task.Run(Fetch);
            while (!task.IsCompleted) yield return null;
        }

        async Task Fetch()
        {
            try
            {
                var message = new HttpRequestMessage(new HttpMethod(method), uri);
                string contentType = null;
                foreach (var h in headers.list)
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                    else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                if (bytes != null)
                {
                    message.Content = new ByteArrayContent(bytes);
                    if (contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                var cancel = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout));
                try
                {
                    var answer = await EngineHost.Http().SendAsync(message, cancel.Token);
                    var body = await answer.Content.ReadAsByteArrayAsync(cancel.Token);
                    response = new Response { status = (int)answer.StatusCode, bytes = body };
                }
                catch (OperationCanceledException) when (cancel.IsCancellationRequested)
                {
                    throw new TimeoutException("The request timed out after " + timeout + " s: " + uri);
                }
            }
            catch (Exception e)
            {
                exception = e;
            }
            finally
            {
                isDone = true;
                EngineHost.NetworkFinished();
            }
        }
    }

    public class Headers
    {
        internal readonly List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
        public void Add(string name, string value) { list.Add(new KeyValuePair<string, string>(name, value)); }
    }

    public class Response
    {
        public int status;
        public byte[] bytes;
        public string Text { get { return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes); } }
    }
}
