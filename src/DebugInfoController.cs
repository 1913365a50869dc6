/*
 * Writes safe area, screen size, data folder creation time and device model and name into
 * DebugText on Start. Pressing T clears TutorialManager.IsPlaying. Two button handlers show and
 * override the device ID kept in PlayerPrefs under "DEVICE_ID".
 */
using System.IO;
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugInfoController : MonoBehaviour {

	//デバッグ用
    public Text DebugText;
    private InputField didinput;
    private Text currentDIDText;
	// Use this for initialization
	void Start () {
		DebugText.text = "SafeArea: " + Screen.safeArea + "\n";
        DebugText.text += "Screen: " + Screen.width + ", " + Screen.height + "\n";

		FileInfo Fi = new FileInfo(Application.dataPath);
        // Creation time of the Application.dataPath folder, converted from UTC to local time.
        DebugText.text += "CreationTime: " + TimeZoneInfo.ConvertTimeFromUtc(Fi.CreationTimeUtc, TimeZoneInfo.Local) + "\n";
        DebugText.text += "deviceModel: " + SystemInfo.deviceModel + "\n";
        DebugText.text += "deviceName: " + SystemInfo.deviceName;
	}
	
	// Update is called once per frame
	void Update () {
        if (Input.GetKeyDown(KeyCode.T))
        {
            TutorialManager.IsPlaying = false;
        }
	}


    #region DebugSet
    /// <summary>
    /// Toggles the Contents panel and caches the input and label; DebugSaveDID uses these, so this
    /// must run first.
    /// </summary>
    public void DebugOnClickChangeDID ()
    {
        Transform t = GameObject.Find("DebugInfoCanvas").transform;
        GameObject content = t.Find("Contents").gameObject;
        content.SetActive(!content.activeSelf);

        APIManager.GetDeviceID();

        string deviceID = APIManager.GetDeviceID();
        didinput = t.Find("Contents/DebugDID/InputField").GetComponent<InputField>();
        currentDIDText = t.Find("Contents/DebugDID/CurrentDID").GetComponent<Text>();
        didinput.text = deviceID;
        currentDIDText.text = deviceID;
    }

    public void DebugSaveDID ()
    {
        APIManager.GetDeviceID();
        // Trimmed input that is empty, including whitespace-only input, stores an empty string
        // under DEVICE_ID.
        string did = didinput.text.Trim();
        if (!string.IsNullOrEmpty(did))
        {
            PlayerPrefs.SetString("DEVICE_ID", did);
            PlayerPrefs.Save();
        }
        else
        {
            PlayerPrefs.SetString("DEVICE_ID", "");
        }
        PlayerPrefs.Save();
        // Reads the ID back after saving, so the label shows what GetDeviceID now returns.
        currentDIDText.text = APIManager.GetDeviceID();
    }
    #endregion
}
