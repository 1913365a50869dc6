/*
 * Shares a fixed text and URL through the SocialConnector plugin, optionally attaching a
 * screenshot. For a screenshot it shows the loading screen, deletes the old image, hides the touch
 * animation and the loader's background and character, waits a frame and captures. It then polls
 * for the file for about three seconds, restores the loader visuals and hides it, and either
 * shares or shows an error modal. GetSocialConnectorController creates the single named instance
 * on demand.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SocialConnectorController : MonoBehaviour
{
    public IEnumerator IShare(bool takeScreenShot = false)
    {
        string shareText = "テンカウント for App react #テンカウント #10countApp";
        string shareUrl = "https://share.example/10count_game/react.html";
        string filename = "shareimage.png";

        if (takeScreenShot)
        {
            LoadScreenController load = LoadScreenController.Show();
            yield return null;

            string imgpath = Application.persistentDataPath + "/" + filename;
            try
            {
                // Removing the previous image keeps the existence check below from finding an old
                // file.
                System.IO.File.Delete(imgpath);
            }
            catch (System.IO.DirectoryNotFoundException e)
            {
                Debug.Log(e.ToString());
            }

            //タッチアニメーションを隠す
            if (GameObject.Find("TouchAnimationCanvas") != null)
            {
                GameObject.Find("TouchAnimationCanvas").gameObject.SetActive(false);
            }

            //スクリーンショットのパス
            Debug.Log(imgpath);

            //背景を隠す
            load.transform.Find("LoadCanvas/Background").GetComponent<UnityEngine.UI.Image>().enabled = false;
            load.transform.Find("LoadCanvas/mochi_Control").gameObject.SetActive(false);

            // Waits one frame so the hidden elements are gone from the rendered frame before
            // capture.
            yield return null;

            // On mobile platforms a relative filename is written under persistentDataPath, which
            // matches imgpath.
            UnityEngine.ScreenCapture.CaptureScreenshot(filename);

            //タッチアニメーションをもとに戻す
            if (GameObject.Find("TouchAnimationCanvas") != null)
            {
                GameObject.Find("TouchAnimationCanvas").gameObject.SetActive(true);
            }
            bool filefound = false;
            float timeout = 3;
            float timer = 0;
            // The capture is written asynchronously, so this checks once per frame and gives up
            // after the accumulated deltaTime passes 3 seconds.
            while (true)
            {
                if (System.IO.File.Exists(imgpath))
                {
                    filefound = true;
                    break;
                }
                if (timeout < timer)
                {
                    filefound = false;
                    break;
                }
                timer += Time.deltaTime;
                yield return null;
            }

            //背景をもとに戻す
            load.transform.Find("LoadCanvas/Background").GetComponent<UnityEngine.UI.Image>().enabled = true;
            load.transform.Find("LoadCanvas/mochi_Control").gameObject.SetActive(true);
            yield return null;
            load.Hide();


            // A missing file and a failed share both end in the same error modal.
            if (filefound)
            {
                try
                {
                    SocialConnector.SocialConnector.Share(shareText, shareUrl, imgpath);
                }
                catch
                {
                    ShowErrorModal();
                }
            }
            else
            {
                ShowErrorModal();
            }
        }
        else
        {
            SocialConnector.SocialConnector.Share(shareText, shareUrl);
        }
    }

    private void ShowErrorModal()
    {
        GameObject Y02a = Resources.Load("Common/Prefabs/Modal/Y02a") as GameObject;
        Instantiate(Y02a).GetComponent<Modal.ModalController>().Initialize("共有画像の撮影に失敗しました。");
    }

    public static SocialConnectorController GetSocialConnectorController()
    {
        if (GameObject.Find("SocialConnector") == null)
        {
            GameObject connector = Instantiate(Resources.Load("Common/Prefabs/Manager/SocialConnector")) as GameObject;
            // Renaming drops the (Clone) suffix so the name lookup below and later calls find this
            // object.
            connector.name = "SocialConnector";
        }
        return GameObject.Find("SocialConnector").GetComponent<SocialConnectorController>();
    }
}
