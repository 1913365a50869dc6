/*
 * Holds a character's ID and tween handles. At Start it finds the two speech-balloon sprites and
 * the Center child, hides both balloons at once and records their starting world Y.
 */
using UnityEngine;
using DG.Tweening;

public class MiniGameCharacterController : MonoBehaviour {

	public int ID;
	public Tween hukidashiSilenceTween;
	public Tween hukidashiCautionTween;
	public Tween TweenCharacterMove;
	public Tween TweenCharacterFade;
	public Tween TweenFaceChange;
	public Tween TweenActChange;
	private SpriteRenderer hukidashiSilence;
	private SpriteRenderer hukidashiCaution;
	private float hukidashiSilenceY;
	private float hukidashiCautionY;

	public Transform center;
	
	void Start () {
		hukidashiSilence = (transform.Find ("hukidashiSilence")).GetComponent<SpriteRenderer>();
		hukidashiCaution = (transform.Find ("hukidashiCaution")).GetComponent<SpriteRenderer> ();
		center = transform.Find ("Center");
		// A zero-duration fade sets alpha to 0 immediately, so both balloons start invisible.
		hukidashiSilence.DOFade (0f, 0f);
		hukidashiCaution.DOFade (0f, 0f);
		hukidashiSilenceY = hukidashiSilence.transform.position.y;
		hukidashiCautionY = hukidashiCaution.transform.position.y;
	}
	
	// Update is called once per frame
	void Update () {

	}

	void GameUpdate () {
	}
}
