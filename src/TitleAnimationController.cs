/*
 * Fades the object in on every enable: a CanvasGroup is added if absent, alpha snaps to 0, then
 * rises to 1 over one second after half a second.
 */
using DG.Tweening;
using UnityEngine;

public class TitleAnimationController : MonoBehaviour
{
    private void OnEnable()
    {
        if (GetComponent<CanvasGroup>() == null)
        {
            gameObject.AddComponent<CanvasGroup>();
        }
        var canvasgroup = GetComponent<CanvasGroup>();

        canvasgroup.DOFade(0, 0);

        canvasgroup.DOFade(1, 1).SetDelay(0.5f);
    }
}
