/*
 * Runs a chat screen. On start it fades in, finds two row templates under the scroll content,
 * clones each once with sample text, then hides the templates. Sending posts the typed text as an
 * outgoing row and clears the field. Reporting opens a form modal whose confirm callback logs the
 * entry and then shows a second notice modal.
 */
using Modal;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendMessageController : MonoBehaviour
{
	[SerializeField] RectTransform content;
	[SerializeField] InputField inputfield;

	GameObject elemL;
	GameObject elemR;

	void Start ()
	{
		SceneDirector.FadeIn ();

		// AddMessage clones these templates, so they must be found before any call to it.
		elemL = content.Find ("Element_L").gameObject;
		elemR = content.Find ("Element_R").gameObject;
		AddMessage (true, System.DateTime.Now, "送信したメッセージ送信したメッセージ送信したメッセージ送信したメッセージ送信したメッセージ送信したメッセージ送信したメッセージ送信したメッセージ送信したメッセージ送信したメッセージ送信したメッセージ送信したメッセージ送信したメッセージ送信したメッセージ");
		AddMessage (false, System.DateTime.Now, "受信したメッセージ受信したメッセージ受信したメッセージ受信したメッセージ受信したメッセージ受信したメッセージ受信したメッセージ受信したメッセージ受信したメッセージ受信したメッセージ受信したメッセージ受信したメッセージ受信したメッセージ受信したメッセージ");

		// Hiding the templates here leaves the clones visible, because AddMessage activates each
		// clone.
		elemL.gameObject.SetActive (false);
		elemR.gameObject.SetActive (false);
	}

	void Update ()
	{
	}

	void AddMessage (bool isMe, System.DateTime datetime, string message)
	{
		var clone = Instantiate (isMe ? elemL : elemR);
		clone.SetActive (true);
		clone.transform.SetParent (content);
		// SetParent keeps world scale by default, so scale is reset to 1 to keep rows at template
		// size.
		clone.transform.localScale = new Vector3 (1f, 1f, 1f);
		clone.transform.Find ("Date").GetComponent<Text> ().text = datetime.ToString ("MM月dd日");
		clone.transform.Find ("Time").GetComponent<Text> ().text = datetime.ToString ("HH:mm");
		clone.transform.Find ("MessageMask/Message/Text").GetComponent<Text> ().text = message;
	}

	public void OnClickSendMessage ()
	{
		// Whitespace-only text still passes this check.
		if (!string.IsNullOrEmpty (inputfield.text)) {
			AddMessage (true, System.DateTime.Now, inputfield.text);
			inputfield.text = "";

			JumpNewMessage ();
		}
	}

	void JumpNewMessage ()
	{
	}

	public void OnClickBack ()
	{
		SceneDirector.ShowFriendScene ();
	}

	public void OnClickReport ()
	{
		var modal = Instantiate (Resources.Load ("Common/Prefabs/Modal/Y03d") as GameObject).GetComponent<ReportModal> ();
		modal.Initialize (
			"このユーザを通報します。通報理由についてご記入下さい。",
			"通報理由",
			new List<string> () {
				"通報カテゴリ1",
				"通報カテゴリ2",
				"通報カテゴリ3",
				"通報カテゴリ4"
			},
"送信", "キャンセル",
() => {
	// The callback captures modal so it can read the chosen category and typed reason after
	// confirm.
	Debug.Log ("通報処理: category=" + modal.GetSelectedCategoryName () + "\n" + modal.inputfield.text);

	var modal2 = Instantiate (Resources.Load ("Common/Prefabs/Modal/Y02a") as GameObject).GetComponent<ModalController> ();
	modal2.Initialize ("通報を行いました。ありがとうございます。\n※通報した結果に関するお問い合わせにはお答えできませんのでご了承下さい。",
		"OK", null);
},
null);
	}
}
