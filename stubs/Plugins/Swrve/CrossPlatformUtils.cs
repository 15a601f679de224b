// Stand-in for the Swrve SDK's CrossPlatformUtils: builds the engine web request the game sends its reports with.
using System.Collections.Generic;
using UnityEngine.Networking;

namespace SwrveUnity
{
    public static class CrossPlatformUtils
    {
        /// <summary>A request of the given method to url, carrying body (when there is one) and the given headers.</summary>
        public static UnityWebRequest MakeRequest(string url, string method, byte[] body, Dictionary<string, string> headers)
        {
            var request = new UnityWebRequest(url, method, new DownloadHandlerBuffer(), body != null ? new UploadHandlerRaw(body) : null);
            if (headers != null)
                foreach (var header in headers) request.SetRequestHeader(header.Key, header.Value);
            return request;
        }
    }
}
