/*
 * Handles the title-screen debug buttons, and each one loads a modal prefab from Resources and
 * fills it with text. One shows the app version, base URL, device ID and a timestamp. One lets a
 * tutorial step be typed in and marks the tutorial as playing. One force-ends the tutorial after
 * confirmation, but only once a device ID exists.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using Modal;
using System.IO;

public class TitleDebugButton : MonoBehaviour
{
    public void OnClickShowInfo()
    {
        ParameterCheckDialog dialog = (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02bcs")) as GameObject).GetComponent<ParameterCheckDialog>();
        var text = "";
        text += "AppVersion\n" + Application.version + "\n\n";
        text += "BaseURL\n" + APIManager.GetBaseURL() + "\n\n";
        text += "DeviceID\n" + APIManager.GetDeviceID() + "\n\n";

        // ファイルのタイムスタンプを取得
        DateTime timestamp = new FileInfo(Application.dataPath).CreationTime;
        // ToString with no format uses the current culture's date and time pattern.
        string jpTimestamp = timestamp.ToString();
        text += "Build\n" + jpTimestamp + "\n\n";

        dialog.Initialize("デバッグ情報", text, null, null);
    }

    public void OnClickChangeTutorial()
    {
        var dialog = (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y03ab")) as GameObject).GetComponent<InputDialog>();
        var text = "";
        text += "チュートリアル中: " + TutorialManager.IsPlaying + "\n";
        text += "ステップ番号: " + TutorialManager.CurrentStep + "\n";
        text += "\nチュートリアルのステップを変更します(整数)";
        dialog.Initialize("チュートリアル", text, "変更する", "変更しない", () =>
        {
            try
            {
                // int.Parse throws on empty, non-numeric or overflowing input. In that case the
                // catch shows the failure modal, and neither the step nor IsPlaying is changed.
                TutorialManager.CurrentStep = int.Parse(dialog.inputfield.text);
                TutorialManager.IsPlaying = true;
                (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject).GetComponent<ModalController>().Initialize("チュートリアルステップの変更に成功しました。", null, null);
            }
            catch
            {
                (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject).GetComponent<ModalController>().Initialize("何らかの原因でチュートリアルステップを変更できませんでした。", null, null);
            }
        }, null, TutorialManager.CurrentStep + "", -1, -1, -1);
        // Set after Initialize, this restricts typing to integers.
        dialog.inputfield.contentType = InputField.ContentType.IntegerNumber;
    }

    public void OnClickEndTutorial()
    {
        // Without a device ID, a notice is shown and no confirmation is offered.
        if (string.IsNullOrEmpty(APIManager.GetDeviceID()))
        {
            (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject).GetComponent<ModalController>().Initialize("ユーザ登録必須のため、ユーザ登録後に選択して下さい。", null, null);
            return;
        }

        (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y01a")) as GameObject).GetComponent<ModalController>().Initialize("強制的にチュートリアルを終了します。", "終了する", "終了しない", () =>
        {
            // Only the playing flag is cleared, and CurrentStep keeps its value.
            TutorialManager.IsPlaying = false;
            (GameObject.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject).GetComponent<ModalController>().Initialize("チュートリアルを強制的に飛ばしました。", null, null);
        }, null);
    }
}
