/*
 * Plays the opening video at startup and moves to the title scene when the video ends or the
 * screen is tapped. Before playback, Start sets up session recording, allows auto-rotation,
 * applies the saved settings and hooks EndVideo to the video's end.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Video;
using DG.Tweening;

public class OpeningController : MonoBehaviour
{
	private float changetime = 3.000f;

	public VideoPlayer videoPlayer;
	public List<CanvasGroup> Pages;

	public int index;
	float timer;

	// Use this for initialization
	void Start ()
	{
		//common
		Repro.DisableInAppMessageOnActive();
		Repro.Setup("YOUR_REPRO_APP_TOKEN");
		Repro.StartRecording();

		Screen.orientation = ScreenOrientation.AutoRotation;
		this.LoadSettingEnvironment ();

		videoPlayer.loopPointReached += EndVideo;
		videoPlayer.Play ();

		//Adjust tracking
		AdjustController.SendEvent("6t34xp");
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetMouseButtonDown(0))
		{
			EndVideo (videoPlayer);
		}
	}


	void EndVideo(VideoPlayer v)
	{
		// Fades the video's sound out over one second and locks portrait before the title scene
		// loads.
		videoPlayer.GetComponent<AudioSource>().DOFade (0.000f, 1.000f);
		Screen.orientation = ScreenOrientation.Portrait;
		SceneDirector.ShowTitleScene ();
	}
	/// <summary>
	/// 環境設定の読み込み
	/// </summary>
	private void LoadSettingEnvironment(){
		Modal.SettingController.UpdateEnvironment (Modal.SettingController.LoadSetting ());
	}
}
