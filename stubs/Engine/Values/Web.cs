// Stand-in for Unity's WWW, WWWForm and UnityWebRequest (+ texture and audio downloads): real HTTP on a
// background task. Env GAME_API_HOSTS="host=http://127.0.0.1:8080[,host2=...]" sends a request for
// https://host/path to http://127.0.0.1:8080/path.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal sealed class WebCall
    {
        /// <summary>
        /// Every call here fails with "Request timeout" after 60 seconds, whereas Unity's
        /// UnityWebRequest has no timeout unless its timeout property is set.
        /// </summary>
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        static readonly List<WebCall> open = new List<WebCall>();
        readonly Task task;
        readonly Action done;
        bool finished;
        static int doneFrame = -1;
        internal byte[] Data = new byte[0];
        internal long Code;
        internal string Error, Reason;
        internal bool NetworkError;

        static WebCall()
        {
            EngineLoop.Tickers.Add((dt, udt) => { foreach (WebCall c in open.ToArray()) { bool d = c.IsDone; } });
            // the frame after a request ends is pending too, so a caller that polls in Update can start the next one
            EngineLoop.PendingSources.Add(() => open.Count > 0 || doneFrame == Time.frameCount);
        }

        internal WebCall(string url, byte[] form, Action done)
        {
            this.done = done;
            open.Add(this);
            task = Run(Map(url), form);
        }

        internal static string Map(string url)
        {
            Uri u;
            string hosts = Environment.GetEnvironmentVariable("GAME_API_HOSTS");
            if (string.IsNullOrEmpty(hosts) || !Uri.TryCreate(url, UriKind.Absolute, out u)) return url;
            foreach (string pair in hosts.Split(','))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && string.Equals(pair.Substring(0, eq).Trim(), u.Host, StringComparison.OrdinalIgnoreCase))
                    return pair.Substring(eq + 1).Trim().TrimEnd('/') + u.PathAndQuery;
            }
            return url;
        }

        async Task Run(string url, byte[] form)
        {
            try
            {
                var req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (form != null)
                {
                    req.Content = new ByteArrayContent(form);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                using (HttpResponseMessage res = await http.SendAsync(req).ConfigureAwait(false))
                {
                    Code = (long)res.StatusCode;
                    Data = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    Reason = res.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                NetworkError = true;
                Error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host (" + e.Message + ")";
            }
        }

        // Finishes on the main thread, when polled by a frame or by a caller.
        internal bool IsDone
        {
            get
            {
                if (!finished && task.IsCompleted)
                {
                    finished = true;
                    open.Remove(this);
                    doneFrame = Time.frameCount;
                    if (done != null) done();
                }
                return finished;
            }
        }
    }

    public class WWWForm
    {
        readonly StringBuilder fields = new StringBuilder();
        public void AddField(string fieldName, string value)
        {
            if (fields.Length > 0) fields.Append('&');
            fields.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value));
        }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public byte[] data { get { return Encoding.UTF8.GetBytes(fields.ToString()); } }
    }

    public class WWW : CustomYieldInstruction
    {
        readonly WebCall call;
        public string url { get; private set; }

        // The url constructor gets; the form constructor posts and, as Unity's, reads the form at once (a null form throws).
        public WWW(string url)
        {
            this.url = url;
            call = new WebCall(url, null, null);
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            call = new WebCall(url, form.data, null);
        }

        public bool isDone { get { return call.IsDone; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get { return !isDone ? null : call.NetworkError ? call.Error : call.Code >= 400 ? call.Code + " " + call.Reason : null; } }
        public byte[] bytes { get { return isDone ? call.Data : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        WebCall call;
        public string url { get; set; }
        public UnityWebRequest(string url) { this.url = url; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            call = new WebCall(url, null, () => op.isDone = true);
            return op;
        }

        public bool isDone { get { return call != null && call.IsDone; } }
        public bool isNetworkError { get { return isDone && call.NetworkError; } }
        public bool isHttpError { get { return isDone && !call.NetworkError && call.Code >= 400; } }
        public long responseCode { get { return isDone ? call.Code : 0; } }
        public string error { get { return !isDone ? null : call.NetworkError ? call.Error : call.Code >= 400 ? "HTTP/1.1 " + call.Code + " " + call.Reason : null; } }
        internal byte[] Data { get { return isDone ? call.Data : new byte[0]; } }
        /// <summary>
        /// Dispose does nothing in this stub, whereas Unity's UnityWebRequest releases its native
        /// request and handlers here.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri); }
        /// <summary>
        /// The nonReadable flag is ignored here; in Unity it keeps the downloaded texture from
        /// being readable by script.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) { return new UnityWebRequest(uri); }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// The audio type is ignored here and the bytes later go to AudioClip.FromBytes, whereas
        /// Unity uses it to choose how the download is decoded.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) { return new UnityWebRequest(uri); }
    }

    public static class DownloadHandlerTexture
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            var tex = new Texture2D(2, 2);
            tex.LoadImage(www.Data);
            return tex;
        }
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) { return AudioClip.FromBytes(www.Data); }
    }
}
