/*
 * Spawns a guard prefab under a named canvas and removes it on demand. Show records the canvas
 * name, which the instance's Start reads later to reparent itself. Start also stores the instance
 * in tutorialGameObject, which Hide destroys.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TutorialGuard : MonoBehaviour {
	static string RootName;
	public static GameObject tutorialGameObject;

	void Start() {
		var rootCanvas = GameObject.Find(TutorialGuard.RootName);
		rootCanvas.GetComponent<Canvas>();
		this.transform.SetParent(rootCanvas.transform);

		this.transform.localScale = new Vector3(1f, 1f, 1f);

		// 横幅いっぱいに広がるようにストレッチする
		RectTransform rect = this.GetComponent<RectTransform>();
		// Zero offsets make the rect fill its anchors.
		rect.offsetMin = new Vector2(0, 0);
		rect.offsetMax = new Vector2(0, 0);

		tutorialGameObject = this.gameObject;
	}

	public static void Show(string rootName = "Canvas") {
		var res = Resources.Load ("Common/Prefabs/TutorialGuard");
		var g = UnityEngine.Object.Instantiate (res) as GameObject;
		var guard = g.GetComponent<TutorialGuard>();

		TutorialGuard.RootName = rootName;
	}
	public static void Hide() {
		UnityEngine.GameObject.Destroy(tutorialGameObject);
	}
}
