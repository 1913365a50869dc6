using UnityEngine;

/// <summary>
/// Starts Repro analytics once when the object starts; recording must start before Track events are
/// sent.
/// </summary>
public class ReproSetupScript : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
        // Reproアプリケーショントークンを使ってSDKを初期化します
        Repro.Setup("YOUR_REPRO_APP_TOKEN");

        // Reproのトラッキングを開始します
        Repro.StartRecording();

        // 画面遷移を記録します
        Repro.Track("オープニング画面");
    }

    // Update is called once per frame
    void Update ()
    {

	}
}
