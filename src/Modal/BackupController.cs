/*
 * Shows a user's ID and takeover code in a dialog and offers three actions on them: copying both
 * to the clipboard, reissuing the code, and passing them to a mail app. Initialize fills the two
 * labels before the base dialog setup runs. GetDataText later reads those same labels, so copy and
 * mail send whatever is currently on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Modal
{
    /// <summary>
    /// プレイデータ引き継ぎ用ダイアログ
    /// </summary>
    public class BackupController : ModalController
    {
        public Text idText;
        public Text pinText;

        public override void InitializePath()
        {
            base.InitializePath();
        }

        /// <summary>
        /// The id and pin go to the labels first; the remaining arguments pass unchanged to the
        /// three-argument base Initialize.
        /// </summary>
        public void Initialize(string modaltext, string closetext, UnityAction accept, string id, string pin)
        {
            pinText.text = pin;
            idText.text = id;
            Initialize(modaltext, closetext, accept);
        }

        /// <summary>
        /// 「コピー」ボタン
        /// </summary>
        public void OnClickCopy()
        {
            // The same text is shown in the notice and placed on the system clipboard, so what the
            // user reads is exactly what was copied.
            string coderesult = GetDataText();
            (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject).GetComponent<ModalController>().Initialize("以下の通りコピーしました。\n" + coderesult, null, null);
            GUIUtility.systemCopyBuffer = coderesult;
        }

        /// <summary>
        /// 「引き継ぎコードを再発行」ボタン
        /// </summary>
        public void OnClickRebuild()
        {
            // Nothing happens unless the user accepts; the accept callback opens a new copy of
            // this dialog and a notice, then calls HideModal on this one.
            var modal = (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject).GetComponent<ModalController>();
            modal.Initialize("引き継ぎコードを再発行すると、現在のコードは無効になります。再発行してよろしいですか？", "はい", "いいえ",
                () =>
                {
                    (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/XF03")) as GameObject)
                        .GetComponent<BackupController>()
                        .Initialize(null, null, null);
                    (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject)
                        .GetComponent<ModalController>()
                        .Initialize("引き継ぎコードを再発行しました。", null, null);
                    HideModal();
                    GUIUtility.systemCopyBuffer = "val";
                }, null);
        }

        /// <summary>
        /// 「メール送信」ボタン
        /// </summary>
        public void OnClickSendMail()
        {
            string address = "";
            string subject = "テンカウント for App react データ引き継ぎコード";
            string body = "アプリのデータ引き継ぎに使用するコードです。\n" + GetDataText();

            // Subject and body are escaped, so spaces, line breaks and Japanese text reach the mail
            // app whole.
            Application.OpenURL("mailto:" + address + "?subject=" + System.Uri.EscapeDataString(subject) + "&body=" + System.Uri.EscapeDataString(body));
        }

        /// <summary>
        /// The result has two lines, the ID line then the code line, and both copy and mail use it.
        /// </summary>
        public string GetDataText()
        {
            return "ユーザーID：" + idText.text + "\n" +
               "引き継ぎコード：" + pinText.text;
        }
    }
}
