/*
 * Opens a modal holding a web view that shows either a page or an HTML string. IInitialize hides
 * the view, shows the modal, waits for its animation time, sizes the view full screen and loads
 * the content. It then reveals the view when a page starts loading.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Modal
{
    public class WebViewModalController : ModalController
    {
        public UniWebView webView;

        /// <summary>カスタムモーダルを生成する</summary>
        public void Initialize(string description)
        {
            StartCoroutine(IInitialize(description));
        }

        /// <summary>カスタムモーダルを生成する</summary>
        public IEnumerator IInitialize(string description)
        {
            webView = GetComponentInChildren<UniWebView>();
            webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f);

            // The callback hides the web view only while a native listener child exists under it.
            base.Initialize(null, null, null, () =>
            {
                if (webView.GetComponentInChildren<UniWebViewNativeListener>() != null)
                {
                    webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f);
                }
            }, null);

            yield return new WaitForSeconds(time);

            Vector3 localPosition = GetComponent<RectTransform>().localPosition;
            localPosition.z = 0;
            GetComponent<RectTransform>().localPosition = localPosition;

            webView.Frame = new Rect(0, 0, Screen.width, Screen.height);

            webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f);
            // Only an absolute, well-formed URI is loaded as a page; any other text is rendered as
            // HTML.
            if (Uri.IsWellFormedUriString(description, UriKind.Absolute))
            {
                webView.Load(description);
            }
            else
            {
                webView.LoadHTMLString(description, null);
            }

            // Showing the view on page start keeps it hidden until content begins to load.
            webView.OnPageStarted += (webview, url) =>
            {
                webView.Show(true, UniWebViewTransitionEdge.None, 0.4f);
                Debug.Log("OnPageStarted\n" + url);
            };
        }
    }
}
