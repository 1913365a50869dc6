/*
 * On every enable, snaps the RectTransform to its current scale multiplied component by component
 * by fromScale, then tweens back to that scale after delayTime.
 */
using DG.Tweening;
using UnityEngine;

public class SetScaleOnEnable : MonoBehaviour
{
    [SerializeField] private Vector3 fromScale = new Vector3(0,1,1);
    [SerializeField] private float animTime = 0.5f;
    [SerializeField] private float delayTime = 0.5f;

    private void OnEnable()
    {
        var rect = GetComponent<RectTransform>();
        var scale = rect.transform.localScale;
        // With the default fromScale (0,1,1), a scale of (2,2,1) snaps to (0,2,1), so the element
        // grows back out horizontally.
        rect.transform.DOScale(new Vector3(scale.x * fromScale.x,scale.y * fromScale.y,scale.z * fromScale.z),0f);
        rect.transform.DOScale(scale, animTime).SetDelay(delayTime);
    }
}
