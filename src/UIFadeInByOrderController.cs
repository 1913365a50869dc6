/*
 * Each time the object is enabled, reveals its inactive children in hierarchy order, waiting
 * delaytime seconds after each one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class UIFadeInByOrderController : MonoBehaviour {
	public float delaytime = 0.1f;
	public float fadetime = 0.1f;

	bool doFade = false;

	// Use this for initialization
	void OnEnable() {
		StartCoroutine(IStartAnimation());
	}

	// Update is called once per frame
	void Update() {
	}

	IEnumerator IStartAnimation() {

		foreach(Transform child in this.transform) {
			CanvasGroup canvasGroup = null;
			// A CanvasGroup at alpha 0 is added only when doFade is set and the child has none, so
			// the child can fade in over fadetime.
			if(doFade && child.GetComponent<CanvasGroup>() == null) {
				canvasGroup = child.gameObject.AddComponent<CanvasGroup>();
			}
			if(canvasGroup != null) {
				canvasGroup.alpha = 0;
			}
			if(!child.gameObject.activeSelf) {
				child.gameObject.SetActive(true);
				if(doFade && canvasGroup != null) {
					canvasGroup.DOFade(1f, fadetime);
				}
				yield return new WaitForSeconds(delaytime);
			}
		}
	}
}
