/*
 * Builds the options menu and runs its four actions: opening settings, returning to the title,
 * showing the backup dialog and taking over data from a code. Initialize wires the buttons found
 * by InitializePath, so InitializePath must run first. The backup and takeover actions are
 * coroutines that wait on server calls and then open result dialogs. Each passes itself as the
 * retry callback, so a retry restarts the whole action.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
namespace Modal
{
    public class OptionTopController : ModalController
    {
        private Button setting;
        private Button gototitle;
        private Button backup;
        private Button datatransfer;

        public override void InitializePath()
        {
            base.InitializePath();
            setting = modalRect.transform.Find("Buttons/Button_Setting").GetComponent<Button>();
            gototitle = modalRect.transform.Find("Buttons/Button_GoToTitle").GetComponent<Button>();
            backup = modalRect.transform.Find("Buttons/Button_Backup").GetComponent<Button>();
            datatransfer = modalRect.transform.Find("Buttons/Button_DataTransfer").GetComponent<Button>();
        }

        public void Initialize()
        {
            Initialize("オプション", "閉じる", null);
            setting.onClick.AddListener(OnClickSetting);
            gototitle.onClick.AddListener(OnClickGoToTitle);
            backup.onClick.AddListener(OnClickDataBackup);
            datatransfer.onClick.AddListener(OnClickDataTransfer);
        }

        public void OnClickSetting()
        {
            var modal = (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/XF02")) as GameObject).GetComponent<SettingController>();
            modal.Initialize();
        }
        public void OnClickGoToTitle()
        {
            var modal = (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject).GetComponent<ModalController>();
            // The scene changes only on accept; cancel passes null, so declining just closes the
            // prompt.
            modal.Initialize("タイトルに戻ります。よろしいですか？", "はい", "いいえ",
                () =>
                {
                    SceneDirector.ShowTitleScene();
                },null, true);
        }
        public void OnClickDataBackup()
        {
            StartCoroutine(IOnClickDataBackup());
        }

        public IEnumerator IOnClickDataBackup()
        {
            // The profile coroutine runs to completion, and its last yielded value is then read
            // from Current; this is how the profile result comes back.
            var col = GetComponent<ProfileController>().IGetUserProfile(() => { OnClickDataBackup(); });
            yield return StartCoroutine(col);
            ProfileController.UserProfile profile = (ProfileController.UserProfile)col.Current;
            // Only a success status opens the backup dialog, filled with the profile's nickname
            // and pin; any other status opens nothing here.
            if(profile.status == (int)APIResponseStatus.Success)
            {
                (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/XF03")) as GameObject)
                   .GetComponent<BackupController>()
                   .Initialize(null, null, null, profile.response.profile.nickname, profile.response.profile.pin);
            }
        }

        public void OnClickDataTransfer()
        {
            var input = GameObject.Instantiate(Resources.Load<GameObject>("Common/Prefabs/Modal/Y03ab")).GetComponent<InputDialog>();
            // The accept callback reads the input field at the moment OK is pressed and starts the
            // takeover with that text.
            input.Initialize("データの引き継ぎ", "アプリ内引き継ぎコードを使い、データを移行します。", "OK", "キャンセル", () =>
            {
                GetUserTakeOver(input.inputfield.text);
            }, null, "", 1);
        }

        public void GetUserTakeOver(string pin)
        {
            StartCoroutine(IGetUserTakeOver(pin));
        }

        public IEnumerator IGetUserTakeOver(string pin)
        {
            string url = "user_take_over.php";
            string d = APIManager.GetDeviceID();
            // When no device ID is stored, one is requested from the server first and saved
            // through AddAPI.SetDeviceID on success, so later calls skip this step.
            if(string.IsNullOrEmpty(d))
            {
                var col = AddAPI.GetAPI().IPostDeviceAddAPI(() => { GetUserTakeOver(pin); });
                yield return StartCoroutine(col);
                if(AddAPI.GetAPI().result != null)
                {
                    if(AddAPI.GetAPI().result.status == (int)APIResponseStatus.Success)
                    {
                        d = AddAPI.GetAPI().result.response.d;
                        AddAPI.SetDeviceID(d);
                    }
                }
            }
            // If the ID is still empty, the request failed or returned a failure status, and the
            // takeover stops before any request is sent.
            if(string.IsNullOrEmpty(d))
            {
                Debug.LogError("Can't get D");
                yield break;
            }

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("d", d);
            data.Add("pin", pin);
            var getcol = APIManager.GetAPIManager().GetData(url, data, null,
                ()=> { GetUserTakeOver(pin); }, null);
            yield return StartCoroutine(getcol);
            UserTakeOver usertakeover;
            // Current holds the last value GetData yielded, read as the raw response string; null
            // leaves usertakeover null.
            string response = (string)getcol.Current;
            if(response != null)
            {
                try
                {
                    // JsonUtility throws on malformed text; the catch shows the shared JSON error
                    // dialog and carries on as if there were no response.
                    usertakeover = JsonUtility.FromJson<UserTakeOver>(response);
                }
                catch
                {
                    APIManager.ShowJsonErrorModal();
                    usertakeover = null;
                }
            }
            else
            {
                usertakeover = null;
            }
            if(usertakeover != null && usertakeover.status == (int)APIResponseStatus.Success)
            {
                ModalController modal = (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject).GetComponent<ModalController>();
                modal.leaveModalWhenClose = true;
                // A result of 1 shows a message whose close callback resets the tutorial state and
                // force-loads scene A; any other result shows a failure message.
                if (usertakeover.response.result == 1)
                {
                    modal.Initialize("ユーザの引き継ぎに成功しました。タイトル画面へ戻ります。", null,
                    () =>
                    {
                        TutorialManager.CurrentStep = TutorialManager.Last;
                        TutorialManager.IsPlaying = false;
                        SceneDirector.LoadScene(new SceneDirector.Scene("A") { forceLoad = true });
                    });
                }
                else
                {
                    modal.Initialize("ユーザの引き継ぎに失敗しました。", null, null);
                }
            }
            // Yielding the parsed object last lets a caller read it from Current, the same way
            // IOnClickDataBackup reads the profile.
            yield return usertakeover;
        }

        /// <summary>
        /// Shape of the takeover reply for JsonUtility: the status comes from the base type, and a
        /// nested response carries the result field that decides the outcome.
        /// </summary>
        [Serializable]
        public class UserTakeOver : APIManager.ResponseBase
        {
            public ResponseUserTakeOver response;
        }
        [Serializable]
        public class ResponseUserTakeOver : APIManager.ResponseBase
        {
            public int result;
        }
    }

}
