/*
 * Plays frame-by-frame sprite animations on this object's Image. Time accumulates until it reaches
 * the current animation's speed, which acts as seconds per frame. Past the last sprite, playback
 * wraps to loop_start_index, and registered actions fire when their index is shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;

using DG.Tweening;
using Modal;

public class UGUIImageAnimController : MonoBehaviour {
	[Serializable]
	public class AnimationImage {
		public string name;
		public List<Sprite> sprites;
		public int loop_start_index = 0;
		public Vector2 position = new Vector2();
		public float speed = 1f;
	}

	public int id;
	public AnimationImage currentAnim;
	public List<AnimationImage> anims;

	public List<AnimationAction> action = new List<AnimationAction>();

	public class AnimationAction {
		public int index;
		public UnityAction action;
		public AnimationAction(int index, UnityAction action) {
			this.index = index;
			this.action = action;
		}
	}

	private float timer = 0;
	private int animindex = 0;

	// Use this for initialization
	void Start() {
		if(0 < anims.Count) {
			ChangeAnimation(anims[0].name);
		}
	}

	// Update is called once per frame
	void Update() {
		if(currentAnim != null) {
			UpdateAnimation();
		}
	}

	void UpdateAnimation() {
		timer += Time.deltaTime;
		// With speed 0.5 and 0.2 s frames, the sprite changes on the third frame, and the leftover
		// 0.1 s is dropped when timer resets.
		if(currentAnim.speed <= timer) {
			ShowNextAnimation();
		}
	}

	void ShowNextAnimation() {
		animindex++;
		// With four sprites and loop_start_index 2, the order is 0,1,2,3,2,3.
		if(currentAnim.sprites.Count <= animindex) {
			animindex = currentAnim.loop_start_index;
		}

		foreach(AnimationAction animationAction in action) {
			if(animationAction.index == animindex && animationAction.action != null) {
				animationAction.action();
			}
		}

		ShowAnimation(animindex);
	}
	void ShowAnimation(int index) {
		var image = this.GetComponent<Image>();
		image.sprite = currentAnim.sprites[index];
		image.SetNativeSize();
		timer = 0;
	}

	/// <summary>
	/// An unknown name keeps the current animation. Frame 0 is shown directly, so index-0 actions
	/// fire only after a wrap.
	/// </summary>
	public void ChangeAnimation(string name) {
		foreach(var anim in anims) {
			if(anim.name.Equals(name)){
				currentAnim = anim;
				timer = 0;
				animindex = 0;
				ShowAnimation(animindex);
				return;
			}
		}
	}
}
