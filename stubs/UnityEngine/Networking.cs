// Stand-in for the Unity engine: UnityWebRequest for asset bundles (file:// folders open, SDK stand-ins' services answer, other URLs fail as offline).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.Networking
{
    /// <summary>
    /// GetAssetBundle on file://&lt;folder&gt; (a query string is ignored) opens that folder as an
    /// AssetBundle; SendWebRequest completes on the next frame. A URL under one of StandInServices is
    /// answered by that service. Any other URL ends as a network error.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        bool _sent;
        bool _aborted;

        public UnityWebRequest() { method = "GET"; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }
        public long responseCode { get; private set; }
        public float downloadProgress { get { return isDone ? 1f : 0f; } }
        public DownloadHandler downloadHandler { get; set; }

        /// <summary>Stand-in only: web services that SDK stand-ins answer in place of their servers,
        /// by URL prefix; each gets the request and gives the HTTP response code.</summary>
        public static readonly Dictionary<string, Func<UnityWebRequest, long>> StandInServices = new Dictionary<string, Func<UnityWebRequest, long>>();

        public static UnityWebRequest GetAssetBundle(string uri) { return GetAssetBundle(uri, 0u); }
        public static UnityWebRequest GetAssetBundle(string uri, uint crc)
        {
            return new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerAssetBundle() };
        }
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc) { return GetAssetBundle(uri, crc); }

        public void SetRequestHeader(string name, string value) { }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            _sent = true;
            var op = new UnityWebRequestAsyncOperation();
            EngineLoop.NextFrame(() =>
            {
                if (!_aborted) Finish();
                op.Complete();
            });
            return op;
        }

        void Finish()
        {
            string u = url ?? string.Empty;
            int q = u.IndexOf('?');
            if (q >= 0) u = u.Substring(0, q);
            if (u.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = Uri.UnescapeDataString(u.Substring(7));
                if (path.Length > 2 && path[0] == '/' && path[2] == ':') path = path.Substring(1);
                DownloadHandlerAssetBundle handler = downloadHandler as DownloadHandlerAssetBundle;
                if (Directory.Exists(path))
                {
                    if (handler != null) handler._bundle = AssetBundle.Open(path);
                    responseCode = 200;
                }
                else Fail("Cannot connect to destination host");
            }
            else
            {
                Func<UnityWebRequest, long> service = StandInServices.FirstOrDefault(s => u.StartsWith(s.Key, StringComparison.OrdinalIgnoreCase)).Value;
                if (service != null) responseCode = service(this);
                else Fail("Cannot resolve destination host");
            }
            isDone = true;
        }

        void Fail(string message)
        {
            error = message;
            isNetworkError = true;
            responseCode = 0;
        }

        public void Abort()
        {
            if (isDone) return;
            _aborted = true;
            isDone = true;
            Fail("Request aborted");
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler : IDisposable
    {
        public void Dispose() { }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        internal AssetBundle _bundle;

        /// <summary>The bundle of a finished request, else null.</summary>
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            DownloadHandlerAssetBundle h = www == null ? null : www.downloadHandler as DownloadHandlerAssetBundle;
            return h != null && www.isDone ? h._bundle : null;
        }
    }
}
