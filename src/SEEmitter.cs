/*
 * Plays its SEType through the shared controller whenever its UI object is clicked. SetClip keeps
 * at most one emitter per GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SEEmitter : MonoBehaviour, IPointerClickHandler {

    public SEController.SEType SEType;
	// Use this for initialization
	void Start () {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        SEController.GetController().PlaySE(SEType);
    }

    /// <summary>
    /// この関数とかが呼ばれると、他のSEEmitterを削除してこのclipに設定し直す。（singleton化
    /// </summary>
    /// <param name="setype"></param>
    public void SetClip(SEController.SEType setype)
    {
        foreach (SEEmitter SE in transform.GetComponents<SEEmitter>()) {
            if (SE == this) {
                continue;
            }
            // Destroy removes the other emitters at the end of the frame, not at once.
            Destroy(SE);
        }
        SEType = setype;
    }
}
