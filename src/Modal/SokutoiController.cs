/*
 * Opens a modal that shows a chat web page full screen and talks to it through URL messages.
 * IInitialize shows the modal, waits for its animation, sizes the web view and loads the page.
 * Links using the native scheme come back as messages whose path selects an action. A startChat or
 * loadJavaScript message sends the device id to the page's startChat function and then reveals the
 * view. Error messages open an error modal.
 */
using System.Collections;
using UnityEngine;

namespace Modal
{
    public class SokutoiController : ModalController
    {
        public UniWebView webView;
        public SokutoiInfo info;

        private string url = "https://c003.a.sokutoi.jp/spa/1/user/index.html";

        /// <summary>カスタムモーダルを生成する</summary>
        public IEnumerator IInitialize()
        {

            // Passes a callback that hides the web view without animation.
            base.Initialize(null, null, null, null, () =>
            {
                webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f);
            });

            // Waits for the modal's animation time before placing the web view.
            yield return new WaitForSeconds(time);

            Vector3 localPosition = GetComponent<RectTransform>().localPosition;
            // Flattens the modal to z = 0 once the animation has had its time.
            localPosition.z = 0;
            GetComponent<RectTransform>().localPosition = localPosition;

            webView.Frame = new Rect(0, 0, Screen.width, Screen.height);

            webView.AddUrlScheme("native");
            webView.Load(url);
            webView.OnPageStarted += (uniWebView, url) =>
            {
                Debug.Log("OnPageStarted: url = " + url);
            };

            // 受信後
            webView.OnMessageReceived += (view, message) =>
            {
                string path = message.Path;
                Debug.Log("OnMessageReceived: path = " + path + "\n" + url);

                switch (path)
                {
                    // Both paths start the chat, so the page may send either one.
                    case "loadJavaScript":
                    case "startChat":
                        ExecuteStartChat();
                        break;
                    case "connectionError":
                        // Both error cases open the same error modal prefab with a different
                        // message, and the web view is left as it is.
                        GameObject connectionErrorModalPrefab = Resources.Load("Common/Prefabs/Modal/Y02a") as GameObject;
                        GameObject connectionErrorModal = Instantiate(connectionErrorModalPrefab);
                        connectionErrorModal.GetComponent<ModalController>().Initialize(
                            "接続エラーが発生しました。ネットワーク状況を確認してもう一度接続を試みてください。", null);
                        break;
                    case "apierror":
                        GameObject apiErrorModalPrefab = Resources.Load("Common/Prefabs/Modal/Y02a") as GameObject;
                        GameObject apiErrorModal = Instantiate(apiErrorModalPrefab);
                        apiErrorModal.GetComponent<ModalController>().Initialize(
                            "エラーが発生しました。", null);
                        break;
                    default:
                        Debug.LogWarning("Unknown scheme");
                        break;
                }
            };
        }

        /// <summary>wevViewで呼び出すjsを実行</summary>
        private void ExecuteStartChat()
        {
            info = new SokutoiInfo();
            info.basicInfo = new BasicInfo();

            info.basicInfo.version = "1";
            info.basicInfo.userId = APIManager.GetDeviceID();
            info.basicInfo.userName = null;

            // The JSON is wrapped in single quotes so the page receives it as one string argument,
            // as in startChat('{...}').
            string param = "'" + JsonUtility.ToJson(info) + "'";
            Debug.Log(param);
            webView.EvaluateJavaScript("startChat(" + param + ");", payload =>
            {
                // The view is shown only once the script has run, so the page stays hidden until
                // the chat has been started.
                webView.Show(true, UniWebViewTransitionEdge.None, 0.4f);
            });
        }

        [System.Serializable]
        public class SokutoiInfo
        {
            public BasicInfo basicInfo;
        }
        [System.Serializable]
        public class BasicInfo
        {
            public string version;
            public string userId;
            public string userName;
        }
    }
}
