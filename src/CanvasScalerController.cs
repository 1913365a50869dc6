using UnityEngine;
using UnityEngine.UI;

public class CanvasScalerController : MonoBehaviour
{

    public int targetWidth = 1080;
    public int targetHeight = 1920;
    public bool isEndScaleChange = false;

    /// <summary>
    /// Chooses whether the CanvasScaler matches width or height by comparing the screen's aspect
    /// ratio with the target one.
    /// </summary>
    void Awake(){
        // 基本解像度に対する現在の解像度の比（アスペクト比）
        float targetAspect = (float)targetWidth / targetHeight;
        float currentAspect = (float)Screen.width / Screen.height;
        CanvasScaler canvasScaler = GetComponent<CanvasScaler>();

        // A wider screen than 1080:1920 (such as 0.75 against 0.5625) matches height so content
        // stays on screen vertically.
        if (targetAspect < currentAspect)
        {
            // 基本より横長なので縦幅を基本の解像度に合わす。
            canvasScaler.matchWidthOrHeight = 1f;
        }
        else
        {
            // 基本より縦長なので横幅を基本の解像度に合わす。
            canvasScaler.matchWidthOrHeight = 0f;
        }
        
        // Set last so other scripts can wait for this flag before reading the scaled layout.
        isEndScaleChange = true;
    }


    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
