/*
 * Debug-only text panel that switches between a short prompt and a device and build report each
 * time OnClick runs. Start destroys the object outside debug builds and then calls OnClick once,
 * so the isShow value set in the inspector picks the opposite starting mode. In prompt mode the
 * parent Image is dimmed to half alpha, and in report mode it is shown at full alpha.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugTextController : MonoBehaviour
{
    Text debugtext;
    [SerializeField] bool isShow;

    /// <summary>
    /// Left-aligns each label in a 30-character column so the values line up. For example, "OS: "
    /// is followed by 26 spaces.
    /// </summary>
    string format = "{0, -30}";

    void Start()
    {
        if (!Debug.isDebugBuild)
        {
            // Destroy takes effect at the end of the frame, so the rest of Start still runs in
            // that frame.
            Destroy(gameObject);
        }
        debugtext = GetComponent<Text>();
        // Raycasts are turned off on the text, so it does not catch pointer input itself.
        debugtext.raycastTarget = false;
        // This flips isShow. With isShow false in the inspector, the report appears first.
        OnClick();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnClick()
    {
        isShow = !isShow;
        var img = transform.parent.GetComponent<Image>();
        var text = transform.GetComponent<Text>();
        if (isShow)
        {
            // CreationTime reports the file-system creation time of the application data path.
            var file = new System.IO.FileInfo(Application.dataPath);
            img.color = new Color(1, 1, 1, 1);
            // The report is appended with +=, so it appears below the text shown before it, such
            // as the prompt.
            debugtext.text += String.Format(format, "UnityVersion: ") + Application.unityVersion + "\n"
                            + String.Format(format, "AppVersion: ") + Application.version + "\n"
                            + String.Format(format, "CreationTime: ") + (file).CreationTime + "\n"
                            + "\n";

            debugtext.text += String.Format(format, "OS: ") + SystemInfo.operatingSystem + "\n"
                            + String.Format(format, "CPU: ") + SystemInfo.processorType + "\n"
                            + String.Format(format, "Memory: ") + SystemInfo.systemMemorySize.ToString() + "\n"
                            + String.Format(format, "Screen: ") + Screen.width + ", " + Screen.height + ")" + "\n"
                            + String.Format(format, "SafeArea: ") + Screen.safeArea + "\n"
                            + "\n";

            debugtext.text += String.Format(format, "Model: ") + SystemInfo.deviceModel + "\n"
                            + String.Format(format, "DeviceType: ") + SystemInfo.deviceType.ToString() + "\n"
                            + "\n"
                            + String.Format(format, "copyTextureSupport: ") + SystemInfo.copyTextureSupport + "\n"
                            + String.Format(format, "graphicsDeviceName: ") + SystemInfo.graphicsDeviceName + "\n"
                            + String.Format(format, "graphicsDeviceVendor: ") + SystemInfo.graphicsDeviceVendor.ToString() + "\n"
                            + String.Format(format, "graphicsDeviceVersion: ") + SystemInfo.graphicsDeviceVersion + "\n"
                            + String.Format(format, "graphicsMemorySize: ") + SystemInfo.graphicsMemorySize + "\n"
                            + String.Format(format, "graphicsMultiThreaded: ") + SystemInfo.graphicsMultiThreaded.ToString() + "\n"
                            + String.Format(format, "graphicsShaderLevel: ") + SystemInfo.graphicsShaderLevel;
        }
        else
        {
            // Assigning the text, rather than appending, clears the previous report.
            debugtext.text = "タップで端末情報を表示 (DebugBuild時のみ表示)";
            img.color = new Color(1, 1, 1, 0.5f);
        }
    }
}
