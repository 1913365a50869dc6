// Stand-in for the UniWebView plug-in: the web view holds its URL or HTML and shows it on the console screen while visible;
// the page of a loaded URL on a mapped host (GAME_API_HOSTS) is fetched over HTTP and its text shown after the URL.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public enum UniWebViewTransitionEdge { None, Top, Left, Bottom, Right }

public struct UniWebViewMessage
{
    public string Path;
}

public class UniWebViewNativeResultPayload { }

public class UniWebViewNativeListener : MonoBehaviour { }

public class UniWebView : MonoBehaviour, IConsoleView
{
    public delegate void PageStartedDelegate(UniWebView webView, string url);
    public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);

    public event PageStartedDelegate OnPageStarted;
    public event MessageReceivedDelegate OnMessageReceived;

    public Rect Frame { get; set; }
    public bool Visible { get; private set; }
    public string Url { get; private set; }
    public string Html { get; private set; }
    string page;

    string pageStarting;
    Action evaluated;
    static readonly List<UniWebView> waiting = new List<UniWebView>();

    static UniWebView()
    {
        EngineLoop.PendingSources.Add(() =>
        {
            waiting.RemoveAll(view => view == null || (view.pageStarting == null && view.evaluated == null));
            return waiting.Exists(view => view.enabled && view.gameObject.activeInHierarchy);
        });
    }

    public string ConsoleText
    {
        get
        {
            if (!Visible) return null;
            if (Html == null) return "[web] " + Url + (page == null ? "" : " " + Text(page));
            return "[web] " + Text(Html);
        }
    }

    static string Text(string html) { return Regex.Replace(Regex.Replace(html, "<[^>]*>", " "), @"\s+", " ").Trim(); }

    /// <summary>
    /// The fade, edge and duration arguments are ignored in this stub, which shows the view at
    /// once, while UniWebView can animate the transition with them.
    /// </summary>
    public void Show(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f)
    {
        Visible = true;
    }

    public void Hide(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f)
    {
        Visible = false;
    }

    /// <summary>
    /// Does nothing in this stub, so OnMessageReceived is never raised, unlike UniWebView, which
    /// reports a navigation to a registered scheme as a message.
    /// </summary>
    public void AddUrlScheme(string scheme) { }

    // The page starts on the next frame, as a native view reports it after the call returns.
    public void Load(string url)
    {
        Url = url;
        Html = null;
        page = null;
        WebCall call = null;
        if (WebCall.Map(url) != url) call = new WebCall(url, null, () => { if (call.Code == 200 && Url == url) page = System.Text.Encoding.UTF8.GetString(call.Data); });
        pageStarting = url;
        waiting.Add(this);
        Console.WriteLine("[WebView] Load " + url);
    }

    public void LoadHTMLString(string htmlString, string baseUrl)
    {
        Url = baseUrl ?? "about:blank";
        Html = htmlString;
        pageStarting = Url;
        waiting.Add(this);
        Console.WriteLine("[WebView] LoadHTMLString (" + htmlString.Length + " chars)");
    }

    /// <summary>
    /// The script is never run here: the handler gets an empty payload a frame later instead of the
    /// script's result.
    /// </summary>
    public void EvaluateJavaScript(string jsString, Action<UniWebViewNativeResultPayload> completionHandler)
    {
        Console.WriteLine("[WebView] EvaluateJavaScript " + jsString);
        evaluated = () => completionHandler?.Invoke(new UniWebViewNativeResultPayload());
        waiting.Add(this);
    }

    void Update()
    {
        if (pageStarting != null)
        {
            string url = pageStarting;
            pageStarting = null;
            OnPageStarted?.Invoke(this, url);
        }
        if (evaluated != null)
        {
            Action action = evaluated;
            evaluated = null;
            action();
        }
    }
}
