/*
 * Types out a UI Text on every enable: the stored string is blanked, then retyped linearly after
 * delayTime.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DoTextOnEnable : MonoBehaviour
{
    [SerializeField] private float dtime = 0.1f;
    [SerializeField] private float delayTime = 0.5f;
    private void OnEnable()
    {
        var text = GetComponent<Text>();
        var fullText = text.text;
        text.text = "";
        // Duration scales with length, dtime seconds per character: 20 characters at 0.1 take 2
        // seconds.
        text.DOText(fullText, dtime * fullText.Length).SetDelay(delayTime).SetEase(Ease.Linear);
    }
}
