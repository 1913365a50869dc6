using UnityEngine;

using Library_SpriteStudio6;
using Library_SpriteStudio6.Data;
using Library_SpriteStudio6.Utility;

/* ----------------------------------------------- */
//! SpriteStudio Ver.6 Root Component as Native
/* ----------------------------------------------- */
[ExecuteInEditMode]
[System.Serializable]
public class Script_SpriteStudio6_RootUnityNative : MonoBehaviour
{
	/* ----- 設定 ----- */
	// 画面描画のZソート値
	public int SortingOrder;

	// アニメーション最大描画パーツ数
	public int CountDrawPartsMax;

	// パーツ描画ソート・オフセット
	public int SortingOffsetPartsDraw;

	// ボーン座標取得用空オブジェクト参照テーブル
	public Transform[] TableTransformBonePoint;
	/* ---------------- */
}
