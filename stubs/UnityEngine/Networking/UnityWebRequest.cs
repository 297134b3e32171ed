// Stand-in of the Unity engine API: UnityWebRequest, handing each request on to HttpClient on a worker thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        UnityWebRequestAsyncOperation m_Operation;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        /// <summary>Seconds; 0 waits for ever.</summary>
        public int timeout { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => m_Operation != null && m_Operation.isDone;
        /// <summary>
        /// Only 0 or 1 in this stub, jumping to 1 once the request is done; Unity reports the
        /// fraction of the body sent so far.
        /// </summary>
        public float uploadProgress => isDone ? 1f : 0f;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        /// <summary>The form's body (multipart when it holds a file, urlencoded otherwise) with its Content-Type.</summary>
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                byte[] data = formData.data;
                if (data.Length > 0) request.uploadHandler = new UploadHandlerRaw(data) { contentType = formData.headers["Content-Type"] };
            }
            return request;
        }

        /// <summary>Escapes as Unity does: UTF-8, lower-case %xx, spaces as '+'.</summary>
        public static string EscapeURL(string s) => s == null ? null : HttpUtility.UrlEncode(s);

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;
        public string GetRequestHeader(string name) => m_Headers.TryGetValue(name, out var v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
            m_Operation = new UnityWebRequestAsyncOperation();
            var op = m_Operation;
            // The transfer runs on a thread-pool task, and result, error, responseCode and the
            // handler's data are written from that task; Unity does the transfer natively and
            // updates the request on the main thread.
            Task.Run(() => url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? ReadFile(op) : Send(op));
            return op;
        }

        /// <summary>A file:// URL reads the local file, as Unity does: the path is what follows "file://".</summary>
        Task ReadFile(UnityWebRequestAsyncOperation op)
        {
            try
            {
                downloadHandler?.ReceiveData(System.IO.File.ReadAllBytes(Uri.UnescapeDataString(url.Substring("file://".Length))));
                result = Result.Success;
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
            op.MarkDone();
            return Task.CompletedTask;
        }

        async Task Send(UnityWebRequestAsyncOperation op)
        {
            using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), UrlMap.Rewrite(url));
                string contentType = GetRequestHeader("Content-Type") ?? uploadHandler?.contentType;
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                    if (!string.IsNullOrEmpty(contentType)) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                }
                foreach (var h in m_Headers)
                    if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        message.Headers.TryAddWithoutValidation(h.Key, h.Value);

                using var response = await s_Client.SendAsync(message, cts.Token).ConfigureAwait(false);
                byte[] body = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                downloadHandler?.ReceiveData(body);
                if (responseCode >= 400)
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                }
                else result = Result.Success;
            }
            catch (OperationCanceledException) { result = Result.ConnectionError; error = "Request timeout"; }
            catch (Exception e) when (e is HttpRequestException || e is UriFormatException || e is InvalidOperationException)
            {
                result = Result.ConnectionError;
                error = e is HttpRequestException he && he.HttpRequestError == HttpRequestError.NameResolutionError
                    ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            catch (Exception e) { result = Result.DataProcessingError; error = e.Message; }
            op.MarkDone();
        }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }
    }
}
