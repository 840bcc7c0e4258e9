// Stand-in for Unity's AsyncOperation and UnityWebRequest: sent with HttpClient on a background task, completed on the main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AsyncOperation
    {
        Action<AsyncOperation> m_Completed;

        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed
        {
            // A handler added after the operation is done goes to Engine.Post instead of running
            // at once, as Unity would run it.
            add { if (isDone) Engine.Post(() => value(this)); else m_Completed += value; }
            remove => m_Completed -= value;
        }

        internal void Complete() { isDone = true; m_Completed?.Invoke(this); m_Completed = null; }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }
    public class UploadHandler { public byte[] data { get; protected set; } }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient s_Client = new HttpClient();
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        UnityWebRequestAsyncOperation m_Op;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => m_Op != null && m_Op.isDone;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;
        /// <summary>
        /// Dispose here does nothing, while Unity's Dispose releases the request's native
        /// resources.
        /// </summary>
        public void Dispose() { }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second SendWebRequest here starts another send and replaces m_Op, whereas Unity
            // throws InvalidOperationException for a request that was already sent.
            var op = m_Op = new UnityWebRequestAsyncOperation();
            var headers = new Dictionary<string, string>(m_Headers, StringComparer.OrdinalIgnoreCase);
            byte[] body = uploadHandler?.data;
            string u = url, m = method;
            Task.Run(async () =>
            {
                Result r = Result.ConnectionError; string err = "Cannot connect to destination host"; long code = 0; byte[] got = null;
                try
                {
                    using (var msg = new HttpRequestMessage(new HttpMethod(m), u))
                    {
                        string type = headers.Remove("Content-Type", out var ct) ? ct : "application/json";
                        foreach (var h in headers) msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        if (body != null) msg.Content = new ByteArrayContent(body) { Headers = { { "Content-Type", type } } };
                        using (var resp = await s_Client.SendAsync(msg))
                        {
                            code = (long)resp.StatusCode;
                            got = await resp.Content.ReadAsByteArrayAsync();
                            r = resp.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                            err = r == Result.Success ? null : "HTTP/1.1 " + code + " " + resp.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e) { err += " (" + e.Message + ")"; }
                Engine.Post(() =>
                {
                    result = r; error = err; responseCode = code;
                    if (downloadHandler != null) downloadHandler.data = got;
                    op.Complete();
                });
            });
            return op;
        }
    }
}
