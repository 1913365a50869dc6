/*
 * Shows a loading overlay from the Load prefab and animates its fill gauge. Show brings the
 * scene's Canvas forward and returns the new controller. Callers then report progress through
 * AddProgress, SetProgressValue or SetProgressValueNormalize, each of which becomes a DOTween
 * fill. Hide finishes the gauge and then destroys the overlay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LoadScreenController : MonoBehaviour {

	public int maxProgress;
	public int currentProgress;

	private CanvasScalerController scaler;

	private Script_SpriteStudio6_Root animRoot;

	private int frame = 0;

	// Use this for initialization
	void Start () {
		// load画像表示
		(transform.Find ("LoadCanvas/mochi_Control")).gameObject.SetActive (true);

		// スプライトスタジオの再生もろもろ
		animRoot = (transform.Find ("LoadCanvas/mochi_Control")).GetComponent<Script_SpriteStudio6_Root>();
	}

	// Update is called once per frame
	void Update () {
	}

	// ロード画面表示
	public static LoadScreenController Show () {
		return Show (0);
	}

	// ロード画面表示
	public static LoadScreenController Show (int maxProgress) {
		// Needs an object named Canvas in the scene; switching it to camera space with sorting
		// order 1 draws it on top.
		Canvas canvas = GameObject.Find ("Canvas").GetComponent<Canvas> ();

		// キャンバスを最前面に持ってくる
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.sortingOrder = 1;

		GameObject gameObject = Instantiate (Resources.Load ("Common/Prefabs/Load")) as GameObject;
		gameObject.name = "Load";
		gameObject.transform.localScale = new Vector3 (1f, 1f, 1f);

		RectTransform rectTransform = gameObject.GetComponent<RectTransform> ();
		rectTransform.offsetMin = Vector2.zero;
		rectTransform.offsetMax = Vector2.zero;

		LoadScreenController loadScreenController = gameObject.GetComponent<LoadScreenController> ();
		// With maxProgress 0, as the parameterless overload passes, IUpdateGauge keeps the gauge
		// background hidden, since it shows it only when maxProgress is above zero.
		loadScreenController.maxProgress = maxProgress;
		loadScreenController.currentProgress = 0;

		return loadScreenController;
	}

	// ロード画面隠す
	public void Hide () {
		(transform.Find ("LoadCanvas/GaugeBack/Gauge")).GetComponent<Image> ().DOFillAmount(1f, 0.05f).OnComplete(() => { Destroy(this.gameObject); });
	}
	
	public void SetMaxProgress (int value) {
		maxProgress = value;
	}
	
	public void AddProgress () {
		currentProgress++;
		// Fill is the fraction of steps done: with maxProgress 4, the third call tweens the gauge
		// to 3/4 = 0.75.
		UpdateGauge ((float)currentProgress / (float)maxProgress);
	}

	public void SetProgressValue (int value) {
		currentProgress = value;
		UpdateGauge ((float)currentProgress / (float)maxProgress);
	}

    // ランダムな割合表示（リザルト上で表示したいカウントが違うため、正規化されたものをそのまま渡す
    public void SetProgressValueNormalize(float normvalue) {
        UpdateGauge(normvalue);
    }
	
	void UpdateGauge (float value) {
		StartCoroutine (IUpdateGauge (value));
	}
	
	IEnumerator IUpdateGauge (float value) {
		(transform.Find ("LoadCanvas/GaugeBack")).gameObject.SetActive (0 < maxProgress);

		// Waits one frame after toggling the gauge background, then tweens the fill to value over
		// 0.5 seconds.
		yield return null;

		(transform.Find ("LoadCanvas/GaugeBack/Gauge")).GetComponent<Image> ().DOFillAmount (value, 0.5f);
    }
}
