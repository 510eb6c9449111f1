// Stand-in for UnityEngine.Networking (UnityWebRequest, download/upload handlers): real HTTP through the WWW request runner.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public bool isDone { get; internal set; }
        public byte[] data => m_Data;
        /// <summary>
        /// Always decodes as UTF-8, whatever the response's Content-Type says, while Unity's
        /// DownloadHandler.text takes the charset from that header and only falls back to UTF-8.
        /// </summary>
        public string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
        public virtual void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Tex;
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable flag is ignored here, while Unity uses it to decide whether the texture
        /// keeps a CPU-readable copy.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture { get { if (m_Tex == null && m_Data != null) { m_Tex = new Texture2D(2, 2); m_Tex.LoadImage(m_Data); } return m_Tex; } }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest.isDone;
        public override float progress => webRequest.isDone ? 1f : 0f;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE", kHttpVerbHEAD = "HEAD";

        WebFetch m_Fetch;
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string url { get; set; }
        public string method { get; set; } = "GET";
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool chunkedTransfer { get; set; }

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");
        public static UnityWebRequest Put(string uri, byte[] body) => new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(body));
        public static UnityWebRequest Put(string uri, string body) => Put(uri, Encoding.UTF8.GetBytes(body ?? ""));
        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            var r = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(form?.data));
            if (form != null) foreach (var kv in form.headers) r.SetRequestHeader(kv.Key, kv.Value);
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData)
        {
            var r = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(WebUtility.UrlEncode(postData ?? ""))));
            r.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var f = new WWWForm();
            if (formFields != null) foreach (var kv in formFields) f.AddField(kv.Key, kv.Value);
            return Post(uri, f);
        }
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s ?? "");
        public static string UnEscapeURL(string s) => WebUtility.UrlDecode(s ?? "");

        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }
        public string GetRequestHeader(string name) => m_Headers.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => m_Fetch != null && m_Fetch.done && m_Fetch.headers.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => m_Fetch != null && m_Fetch.done ? m_Fetch.headers : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Fetch != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            var headers = new Dictionary<string, string>(m_Headers, StringComparer.OrdinalIgnoreCase);
            if (uploadHandler?.contentType != null && !headers.ContainsKey("Content-Type")) headers["Content-Type"] = uploadHandler.contentType;
            m_Fetch = new WebFetch(url, method, uploadHandler?.data, headers, timeout, f =>
            {
                if (downloadHandler != null) { downloadHandler.m_Data = f.bytes; downloadHandler.isDone = true; }
            });
            return op;
        }
        public UnityWebRequestAsyncOperation Send() => SendWebRequest();
        public void Abort() { m_Fetch?.cancel.Cancel(); }

        public bool isDone => m_Fetch != null && m_Fetch.done;
        public bool isNetworkError => isDone && m_Fetch.networkError;
        public bool isHttpError => isDone && !m_Fetch.networkError && m_Fetch.status >= 400;
        public Result result => !isDone ? Result.InProgress : m_Fetch.networkError ? Result.ConnectionError : m_Fetch.status >= 400 ? Result.ProtocolError : Result.Success;
        public string error => isDone ? (m_Fetch.networkError ? m_Fetch.error : m_Fetch.status >= 400 ? "HTTP/1.1 " + m_Fetch.error : null) : null;
        public long responseCode => isDone ? m_Fetch.status : 0;
        /// <summary>
        /// Progress is only 0 until completion and then 1, while Unity reports partial values as
        /// data moves.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public float uploadProgress => isDone ? 1f : 0f;
        public ulong downloadedBytes => isDone ? (ulong)m_Fetch.bytes.Length : 0;
        /// <summary>
        /// The upload handler is always disposed here, while Unity skips it when
        /// disposeUploadHandlerOnDispose is false, a property this stub lacks.
        /// </summary>
        public void Dispose() { if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose(); uploadHandler?.Dispose(); }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
    }
}
