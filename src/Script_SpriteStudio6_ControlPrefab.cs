/*
 * Instantiates the prefab assigned in PrefabAnimation when this object starts, and gives the
 * spawned root component a reference back to this object. Because of ExecuteInEditMode, this also
 * happens in the editor.
 */
using UnityEngine;

using Library_SpriteStudio6;

/* ----------------------------------------------- */
//! SpriteStudio Ver.6 Asset Control Prefab Component
/* ----------------------------------------------- */
[ExecuteInEditMode]
[System.Serializable]
public class Script_SpriteStudio6_ControlPrefab : MonoBehaviour
{
	/* ----- 設定 ----- */
	public Object PrefabAnimation;
	/* ---------------- */

	/* ***** スタートアップ ***** */
	void Start()
	{
		if(null != PrefabAnimation)
		{
			// The GameObject cast throws InvalidCastException if PrefabAnimation holds some other
			// kind of asset.
			GameObject objInstance = Library_SpriteStudio6.Utility.Asset.PrefabInstantiate((GameObject)PrefabAnimation, null, gameObject, false);
			if(null != objInstance)
			{
				Script_SpriteStudio6_Root scriptRoot = objInstance.GetComponent<Script_SpriteStudio6_Root>();
				if(null != scriptRoot)
				{
					// Links the instance back to this controller object. This is skipped when the
					// prefab has no root component.
					scriptRoot.InstanceGameObjectControl = gameObject;
				}
			}
		}
	}
}
