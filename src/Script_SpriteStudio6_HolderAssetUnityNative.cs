/*
 * Holds an inspector-assigned array of animation clips.
 */
using UnityEngine;

[System.Serializable]
public class Script_SpriteStudio6_HolderAssetUnityNative : MonoBehaviour
{
	/* ----- 設定 ----- */
	public AnimationClip[] TableAnimationClip;
	/* ---------------- */
}
