/*
 * Runs the first-launch setup flow. It shows the terms text, then chains the name, birthday and
 * confirmation modals, registers the user (and a device if none is stored) with the server, and
 * finally plays the opening scenario or goes home. Entered values live in username, year, month
 * and day. isUserNameOK and isBirthdayOK are recomputed by the Update*Input methods and gate the
 * accept buttons, including the confirmation one. Modals opened with cancelable false move to the
 * next step on accept, while the parameterless variants reopen a step for editing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Modal;

public class TutorialController : MonoBehaviour {
	public ModalController AgreementModal;
	public ModalController InputNameModal;
	public ModalController InputBirthdayModal;
	public ModalController CheckInputModal;
	public InputField inputUserName;
	public InputField inputYear;
	public InputField inputMonth;
	public InputField inputDay;

	public string username;
	public string year;
	public string month;
	public string day;

	private bool isUserNameOK = false;
	private bool isBirthdayOK = false;


	public TextAsset tosText;

	ScenarioSelectController.ResponseScenarioRead result_ResponseScenarioRead;

	// Use this for initialization
	void Start() {
			Repro.Track("初回_【タップ】チュートリアル開始");
			SceneDirector.FadeIn();
			// The child path must match the modal prefab's hierarchy, since Find returns null
			// otherwise.
			var agreement = AgreementModal.transform.Find("Modal/Scroll View/Viewport/Content/Text").GetComponent<Text>();
			agreement.text = tosText.text;

			// Only a fresh setup shows the agreement; any other step skips registration and plays
			// the opening scenario.
			if(TutorialManager.CurrentStep == TutorialManager.SetupBegin) {
				ShowAgreementModal();
			} else {
				TutorialManager.CurrentStep = TutorialManager.Scenario001;
				ShowTutorialScenario();
			}
	}

	// Update is called once per frame
	void Update() {
	}

	public void ShowAgreementModal() {
			// The position, with z forced to 0, is captured before Initialize and written back
			// after it.
			var pos = AgreementModal.transform.localPosition;
			pos.z = 0;
			// The first callback continues to the name step without a cancel button; the second
			// returns to the title.
			AgreementModal.Initialize(null, null, null, ()=>{
				ShowInputNameModal(false);
			}, ()=>{SceneDirector.ShowTitleScene();});
			AgreementModal.transform.localPosition = pos;
	}

	public void ShowInputNameModal() {
			ShowInputNameModal(true);
	}
	public void ShowInputNameModal(bool cancelable) {
			// Prefilling from the stored name lets a reopened modal show the previous entry, which
			// UpdateNameInput then validates.
			inputUserName.text = username;
			InputNameModal.Initialize(null, null, ()=>{
				username = inputUserName.text;
				UpdateCheckModal();
				// On the first pass acceptance moves on to the birthday step; when reopened for
				// editing it only stores the value.
				if(!cancelable) {
					InputNameModal.HideModal();
					ShowBirthdayModal(false);
				}
			});
			UpdateNameInput();
			InputNameModal.transform.Find("Modal/Buttons/Button_Cancel").gameObject.SetActive(cancelable);
			UpdateCheckModal();
	}
	public void UpdateNameInput() {
			isUserNameOK = true;
			string errormessage = "";
			// Length counts UTF-16 code units: 10 passes, 11 disables accept.
			if(inputUserName.text.Length > 10) {
				isUserNameOK = false;
				errormessage = "ユーザ名が制限の長さを超えています。";
			}
			if(inputUserName.text.Length == 0) {
				isUserNameOK = false;
				errormessage = "ユーザ名を入力してください。";
			}
			InputNameModal.transform.Find("Modal/Buttons/Button_Accept").GetComponent<Button>().interactable = isUserNameOK;
			InputNameModal.transform.Find("Modal/ErrorMessage").gameObject.SetActive(!isUserNameOK);
			InputNameModal.transform.Find("Modal/ErrorMessage/Text").GetComponent<Text>().text = errormessage.Trim();
	}

	public void ShowBirthdayModal() {
			ShowBirthdayModal(true);
	}
	public void ShowBirthdayModal(bool cancelable) {
			inputYear.text = year;
			inputMonth.text = month;
			inputDay.text = day;
			InputBirthdayModal.transform.Find("Modal/Buttons/Button_Cancel").gameObject.SetActive(cancelable);
			InputBirthdayModal.Initialize(null, null, ()=>{
				year = inputYear.text;
				month = inputMonth.text;
				day = inputDay.text;
				UpdateCheckModal();
				if(!cancelable) {
					InputBirthdayModal.HideModal();
					ShowCheckModal();
				}
			});
			UpdateBirthdayInput();
	}
	public void UpdateBirthdayInput() {
			string errormessage = "";
			string notIputMessage = "";

			isBirthdayOK = true;
			int val_y = 0;
			int val_m = 0;
			int val_d = 0;
			// A field that fails to parse leaves its value at 0, so CheckYMD also fails and both
			// messages show. For example, year 2000, an empty month and day 5 give m = 0, which
			// returns -2.
			if(!int.TryParse(inputYear.text, out val_y)) {
				notIputMessage = "未入力の項目があります。";
				isBirthdayOK = false;
			}
			if(!int.TryParse(inputMonth.text, out val_m)) {
				notIputMessage = "未入力の項目があります。";
				isBirthdayOK = false;
			}
			if(!int.TryParse(inputDay.text, out val_d)) {
				notIputMessage = "未入力の項目があります。";
				isBirthdayOK = false;
			}

			int ymdCheckResult = CheckYMD(val_y, val_m, val_d);
			if(ymdCheckResult < 0) {
				Debug.Log("ymdCheckResult: " + ymdCheckResult);
				errormessage = "有効な日付を入力して下さい。";
				isBirthdayOK = false;
			}

			// The invalid-date text comes first, and Trim drops the trailing newline when it
			// stands alone.
			var showerrormessage = (errormessage != "" ? errormessage + "\n" : "") + (notIputMessage != "" ? notIputMessage : "");
			InputBirthdayModal.transform.Find("Modal/Buttons/Button_Accept").GetComponent<Button>().interactable = isBirthdayOK;
			InputBirthdayModal.transform.Find("Modal/ErrorMessage").gameObject.SetActive(!isBirthdayOK);
			InputBirthdayModal.transform.Find("Modal/ErrorMessage/Text").GetComponent<Text>().text = showerrormessage.Trim();
	}

	/// <summary>
	/// Returns 0 for a valid date that is not in the future. It returns -1 for a year outside 1900
	/// to the current year, -2 for a month outside 1 to 12, -3 for a day beyond the month's end and
	/// -4 for a future date. The range checks run before the DateTime constructor, so that
	/// constructor never receives out-of-range parts.
	/// </summary>
	int CheckYMD(int y, int m, int d) {
		int[] dayOfMonth = new int[] {31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31};

		if(1900 > y || y > DateTime.Now.Year) {
			return -1;
		}
		if(m < 1 || m > 12) {
			return -2;
		}
		var lastday = dayOfMonth[m-1];
		if(m == 2) {
			// Gregorian leap rule: 2000 allows February 29 and 1900 does not, so 1900-02-29
			// returns -3.
			if((y%4 == 0 && y%100 != 0) || y%400 == 0) {
				lastday = 29;
			}
		}
		if(d < 1 || d > lastday) {
			return -3;
		}
		DateTime day = new DateTime(y, m, d);
		// The constructed date is at midnight, so today's date passes.
		if(DateTime.Now < day) {
			return -4;
		}
		return 0;
	}

	public void ShowCheckModal() {
			CheckInputModal.Initialize("ユーザ情報の入力", "OK", "タイトルへ戻る", ()=>{
				InputEnd();
			}, ()=>{
				var modal = (GameObject.Instantiate (Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject).GetComponent<ModalController>();
				modal.Initialize("ユーザ情報の入力をやめ、タイトル画面に戻りますか？", "はい", "いいえ", ()=>{
					SceneDirector.ShowTitleScene();
				});
			});
			UpdateCheckModal();
	}

	void UpdateCheckModal() {
			CheckInputModal.transform.Find("Modal/Content/UserName/Value").GetComponent<Text>().text = username;
			CheckInputModal.transform.Find("Modal/Content/Birthday/Value").GetComponent<Text>().text = GetBirthdayText();
			CheckInputModal.transform.Find("Modal/Buttons/Button_Accept").GetComponent<Button>().interactable = (isBirthdayOK && isUserNameOK);
	}

	public void InputEnd() {
			if(isBirthdayOK && isUserNameOK) {
				SaveUserToServer();
			} else {
				var modal = (GameObject.Instantiate (Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject).GetComponent<ModalController>();
				var errormessage = "";
				modal.Initialize("入力内容を受け付けませんでした。入力内容を再度確認の上、入力しなしてください。\n\n" + errormessage
					, null
					, null);
			}
	}

	public void SaveUserToServer() {
		StartCoroutine(ISaveUserToServer());
	}

	public IEnumerator ISaveUserToServer() {
		var description = "よろしくお願いします。";
		// The device must be registered before the user, and its ID is stored on success so the
		// final check can see it.
		if(string.IsNullOrEmpty(APIManager.GetDeviceID())) {
			// デバイスIDを作成するAPИをPostして戻り値のjsonを変数に格納
			var col_deviceadd = AddAPI.GetAPI().IPostDeviceAddAPI(()=>{
				SaveUserToServer();
			});
			yield return StartCoroutine (col_deviceadd);

			// Once the nested coroutine finishes, Current holds its last yielded value, which is
			// the parsed response.
			var result_ResponseDeviceAdd = (AddAPI.ResponseDeviceAdd)col_deviceadd.Current;
			if(result_ResponseDeviceAdd.status == (int)APIResponseStatus.Success) {
				AddAPI.SetDeviceID(result_ResponseDeviceAdd.response.d);
			}
		}

		// ユーザを登録するAPИをPostして戻り値のjsonを変数に格納
		var col_useradd = AddAPI.GetAPI().IPostUserAdd(username, description, ()=>{
			SaveUserToServer();
		});
		yield return StartCoroutine (col_useradd);
		var result_ResponseUserAdd = (APIManager.ResponseBase)col_useradd.Current;

		// Finishing requires both a successful user post and a stored device ID; otherwise ShowEnd
		// is not called here.
		if(result_ResponseUserAdd.status == (int)APIResponseStatus.Success && !string.IsNullOrEmpty(APIManager.GetDeviceID())) {
				ShowEnd();
		}

	}

	string GetBirthdayText() {
		// Only all three empty gives the not-entered label; otherwise parts are zero-padded, so
		// 987, 3, 5 becomes 0987/03/05.
		if(year == "" && month == "" && day == "") {
			return "未入力";
		} else {
			return year.PadLeft(4, '0') + "/" + month.PadLeft(2, '0') + "/" + day.PadLeft(2, '0');
		}
	}
	public void ShowEnd() {
			if(TutorialManager.IsPlaying) {
				// SetupEnd is recorded before the prompt. "Yes" plays Scenario001; "skip" jumps to
				// the Gacha step at home.
				TutorialManager.CurrentStep = TutorialManager.SetupEnd;
				TutorialManager.Confirm("チュートリアルが始まります。ストーリーを読みますか？", "はい", "スキップ", () => {
					TutorialManager.CurrentStep = TutorialManager.Scenario001;
					ShowTutorialScenario();
				}, () => {
					TutorialManager.CurrentStep = TutorialManager.Gacha;
					SceneDirector.ShowHomeScene();
				});
			} else {
				SceneDirector.ShowHomeScene();
			}
	}

	public void ShowTutorialScenario() {
			string cd = "gen001";
			StartCoroutine(IShowReadScenario(cd, ()=>{ShowTutorialScenario();}));
	}
	private IEnumerator IShowReadScenario(string cd, UnityAction retryAction) {
			string url = "scenario_read.php";

			var postbody = new Dictionary<string, string>();
			postbody.Add("d", APIManager.GetDeviceID());
			postbody.Add("cd", cd);

			// retryAction reruns ShowTutorialScenario if GetData needs to retry.
			var col = APIManager.GetAPIManager().GetData (url, postbody, null, retryAction, null);
			yield return StartCoroutine (col);
			if(col.Current != null) {
				try {
					result_ResponseScenarioRead = JsonUtility.FromJson<ScenarioSelectController.ResponseScenarioRead>(((string)col.Current));
				} catch {
					APIManager.ShowJsonErrorModal();
					result_ResponseScenarioRead = null;
				}
			} else {
				result_ResponseScenarioRead = null;
			}

			// Only a parsed, successful response plays the story, and its end sets the Gacha step
			// and advances.
			if(result_ResponseScenarioRead != null && result_ResponseScenarioRead.status == (int)APIResponseStatus.Success) {
					var content = result_ResponseScenarioRead.response.content;
					ReadScenario(content, ()=>{
						TutorialManager.CurrentStep = TutorialManager.Gacha;
						TutorialManager.GoNextStep();
					});
			}
	}

	void ReadScenario(string content, UnityAction endAction) {
			Debug.Log(content);
			// The static story fields are set before the scene switch so the story scene finds the
			// text and end callback.
			TenCount.Story.StoryManager._scenarioText = content;
			TenCount.Story.StoryManager._endAction = endAction;

			SceneDirector.ShowAvatarStory();
	}
}
