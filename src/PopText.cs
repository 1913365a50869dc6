/*
 * Animates the child named Text, then fades it and destroys this object. SetMotion must run before
 * Start, which reads the motion only once. Values other than 0 and 1 start no tween, so the object
 * stays.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PopText : MonoBehaviour
{
    private int _motion = 0;

    public void SetText(string text)
    {
        transform.Find("Text").GetComponent<Text>().text = text;
    }

    void Start()
    {
        var text = transform.Find("Text");
        if (_motion == 0)
        {
            text.transform.DOLocalMoveY(100f, 2f).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                text.GetComponent<Text>().DOFade(0, 0.2f).OnComplete(() => {
                    Destroy(this.gameObject);
                });
            });
        }
        else if (_motion == 1)
        {
            // Move and scale run together for 0.4 s, and only the scale tween's completion starts
            // the fade.
            text.transform.DOLocalMoveY(200f, 0.4f);
            text.transform.DOScale(1.5f, 0.4f).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                text.GetComponent<Text>().DOFade(0, 0.2f).OnComplete(() => {
                    Destroy(this.gameObject);
                });

            });
        }
    }

    public void SetMotion(int motion)
    {
        _motion = motion;
    }
}
