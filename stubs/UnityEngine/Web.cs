// Stand-in for Unity's web requests (WWW, UnityWebRequest): real HTTP with HttpClient, run in the
// background and polled by the scripts' coroutines; the frame a request is sent in waits for its
// answer (so runs repeat exactly), and completion is reported on the frame loop. The
// setting HTTP_PROXY points the scripts' fixed hosts at the servers stand-in; with the phone's
// network off (STANDIN_NETWORK=none) every request fails.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class Http
    {
        private static HttpClient client;

        internal static HttpClient Client
        {
            get
            {
                if (client == null)
                {
                    string proxy = Device.Get("HTTP_PROXY", null);
                    HttpClientHandler handler = new HttpClientHandler { UseProxy = proxy != null, Proxy = proxy != null ? new WebProxy(proxy) : null };
                    client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(20) };
                }
                return client;
            }
        }

        internal class Result
        {
            internal long code;
            internal byte[] data = new byte[0];
            internal string error;
            internal bool networkError;
            internal Dictionary<string, string> headers = new Dictionary<string, string>();
        }

        internal static async Task<Result> Send(string method, string url, byte[] body, Dictionary<string, string> headers)
        {
            Result result = new Result();
            try
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    throw new HttpRequestException("Cannot resolve destination host");
                }
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url);
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                }
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                    {
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                HttpResponseMessage response = await Client.SendAsync(request).ConfigureAwait(false);
                result.code = (long)response.StatusCode;
                result.data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                {
                    result.headers[h.Key] = string.Join(",", h.Value);
                }
                if (result.code >= 400)
                {
                    result.error = "HTTP/1.1 " + result.code + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                result.error = e is HttpRequestException || e is TaskCanceledException ? "Cannot connect to destination host" : e.Message;
                result.networkError = true;
            }
            return result;
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private volatile Http.Result result;

        public WWW(string url)
        {
            Task done = Http.Send("GET", url, null, new Dictionary<string, string>()).ContinueWith(t => result = t.Result);
            Action wait = null;
            wait = () =>
            {
                done.Wait();
                Engine.frameHooks.Remove(wait);
            };
            Engine.frameHooks.Add(wait);
        }

        public override bool keepWaiting { get { return result == null; } }
        public bool isDone { get { return result != null; } }
        /// <summary>
        /// Progress jumps from 0 straight to 1 in this stub, unlike Unity, which reports values in
        /// between while the download runs.
        /// </summary>
        public float progress { get { return result == null ? 0f : 1f; } }
        public string error { get { return result?.error; } }
        public byte[] bytes { get { return result?.data; } }
        public string text { get { return result == null ? null : System.Text.Encoding.UTF8.GetString(result.data); } }

        public void LoadImageIntoTexture(Texture2D texture) { texture.LoadPng(bytes); }

        /// <summary>
        /// Does nothing in this stub, while Unity's Dispose stops a request still running and frees
        /// it.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal byte[] data;

        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler : IDisposable
    {
        internal virtual void Receive(byte[] data) { }

        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        private byte[] received;

        public byte[] data { get { return received; } }
        public string text { get { return received == null ? null : System.Text.Encoding.UTF8.GetString(received); } }

        internal override void Receive(byte[] data) { received = data; }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;

        public DownloadHandlerFile(string path) { this.path = path; }

        internal override void Receive(byte[] data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";

        private readonly string url;
        private readonly string method;
        private Dictionary<string, string> headers = new Dictionary<string, string>();
        private Http.Result result;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public string error { get { return result?.error; } }
        public long responseCode { get { return result == null ? 0 : result.code; } }
        public bool isNetworkError { get { return result != null && result.networkError; } }
        public bool isHttpError { get { return result != null && !result.networkError && result.code >= 400; } }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        public Dictionary<string, string> GetResponseHeaders() { return result?.headers; }

        /// <summary>The operation completes on the frame loop: the frame it is sent in waits for the response.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            Task<Http.Result> task = Http.Send(method, url, uploadHandler?.data, headers);
            Action poll = null;
            poll = () =>
            {
                task.Wait();
                Engine.frameHooks.Remove(poll);
                result = task.Result;
                if (!result.networkError)
                {
                    downloadHandler?.Receive(result.data);
                }
                op.Complete();
            };
            Engine.frameHooks.Add(poll);
            return op;
        }

        /// <summary>
        /// Empty in this stub; Unity's Dispose frees the request's resources and, by default,
        /// disposes its handlers too.
        /// </summary>
        public void Dispose() { }
    }
}
