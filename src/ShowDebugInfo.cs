/*
 * Debug-only frame-rate readout, destroyed outside debug builds. It counts frames, and each time
 * at least half a second of real time has passed it writes frames divided by elapsed time to its
 * Text. Like the click toggle script, it adds a Button if there is none and switches the graphic's
 * alpha between 0 and its starting value on each click.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowDebugInfo : MonoBehaviour
{
    string baseInfo = "";
    Text textobj;

    int frameCount;
    float prevTime;
    private float scale = 0;

    private float originalA;

    // Start is called before the first frame update
    void Start()
    {
        if (!Debug.isDebugBuild)
        {
            Destroy(gameObject);
        }
        textobj = GetComponent<Text>();
        frameCount = 0;
        prevTime = 0.0f;

        if (transform.GetComponent<Button>() == null)
        {
            gameObject.AddComponent<Button>();
        }

        if (transform.GetComponent<MaskableGraphic>() != null)
        {
            originalA = transform.GetComponent<MaskableGraphic>().color.a;
        }

        var btn = transform.GetComponent<Button>();
        btn.onClick.AddListener(() =>
        {
            var color = btn.GetComponent<MaskableGraphic>().color;
            color.a = color.a != 0 ? 0 : originalA;
            btn.GetComponent<MaskableGraphic>().color = color;
        });
    }

    // Update is called once per frame
    void Update()
    {
        CulcFPS();
    }

    void CulcFPS()
    {
        // フレームレートを求める
        frameCount ++;
        // Uses real time, so Time.timeScale does not affect the reading.
        float time = Time.realtimeSinceStartup - prevTime;

        // For example, 31 frames over 0.52 seconds gives 59.62, shown with two decimals by "N2".
        if (time >= 0.5f)
        {
            string result = "";

            // 時間を計測する
            float fps = frameCount / time;

            result = result + fps.ToString("N2");

            // テキストを更新する
            textobj.text = result;

            // Both the count and the start time reset, so each reading covers only the latest
            // window.
            frameCount = 0;
            prevTime = Time.realtimeSinceStartup;
        }
    }
}
