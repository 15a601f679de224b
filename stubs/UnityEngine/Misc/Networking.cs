// Stand-in for the Unity engine's web requests (UnityEngine.Networking.UnityWebRequest and its handlers) and WWW.EscapeURL: there is no network here, so every request ends, a frame after it is sent, with a connection error.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        public void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { } }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        bool sent;

        public UnityWebRequest() { }
        /// <summary>
        /// The handlers are dropped, unlike Unity, which keeps them as downloadHandler and
        /// uploadHandler.
        /// </summary>
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public bool isNetworkError { get; private set; }
        public bool isHttpError => false;

        /// <summary>
        /// Headers are ignored, unlike Unity, which stores them on the request and returns them
        /// from GetRequestHeader.
        /// </summary>
        public void SetRequestHeader(string name, string value) { }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
            sent = true;
            Debug.Log("[UnityWebRequest] " + method + " " + url + " (no network in the stand-in)");
            var op = new UnityWebRequestAsyncOperation();
            op.work = () => { isNetworkError = true; return true; };
            op.Start();
            return op;
        }
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    public class WWW
    {
        /// Percent-encodes as the engine does (space as '+', lower-case hex).
        public static string EscapeURL(string s)
        {
            if (s == null) return null;
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*') sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
