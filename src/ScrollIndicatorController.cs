/*
 * Shows bouncing arrow images at the ends of a ScrollRect and fades out each arrow once the
 * content is scrolled fully toward it. Start looks up child images named IndicatorL/R/U/D for each
 * enabled scroll axis and sets each one bobbing endlessly. It then hooks an axis handler to
 * onValueChanged only when both arrows of that axis exist, and calls the handler once so the
 * arrows start in the right state. Each handler reads normalizedPosition, treats the outer 5
 * percent at either end as the end, and hides both arrows at once when nothing can scroll.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class ScrollIndicatorController : MonoBehaviour
{
    private UnityEngine.UI.ScrollRect scrollRect;

    [SerializeField]
    private Image indicatorL;
    [SerializeField]
    private Image indicatorR;
    [SerializeField]
    private Image indicatorU;
    [SerializeField]
    private Image indicatorD;

    /// <summary>
    /// This is the fraction of the normalized range at each end that counts as being at the end.
    /// </summary>
    private float thresholdVal = 0.05f;

    private RectTransform content;
    private RectTransform viewport;

    /// <summary>
    /// Holds the last horizontal scroll position, serialized so it can be inspected.
    /// </summary>
    [SerializeField]
    private Vector2 value;

    /// <summary>
    /// Fade duration in seconds for the end-state changes.
    /// </summary>
    private float time = 0.3f;

    void Start() {

        // ScrollRectを取得
        scrollRect = this.GetComponent<ScrollRect>();
        viewport = scrollRect.viewport;
        content = scrollRect.content;

        if(scrollRect.horizontal){

            // A child that is found replaces any inspector assignment; if the child is missing,
            // the serialized value stays.
            if(transform.Find("IndicatorR") != null){
                indicatorR = transform.Find("IndicatorR").GetComponent<Image>();
                // Drifts 25 units right of its start over 1 second and back, forever (-1 loops,
                // Yoyo), with sine easing at both ends.
                indicatorR.rectTransform.DOAnchorPosX(25,1).SetRelative().SetLoops(-1,LoopType.Yoyo).SetEase(Ease.InOutSine);
                indicatorR.raycastTarget = false;
            }

            if(transform.Find("IndicatorL") != null){
                indicatorL = transform.Find("IndicatorL").GetComponent<Image>();
                indicatorL.rectTransform.DOAnchorPosX(-25,1).SetRelative().SetLoops(-1,LoopType.Yoyo).SetEase(Ease.InOutSine);
                indicatorL.raycastTarget = false;
            }

        }
        if(scrollRect.vertical){
            if(transform.Find("IndicatorU") != null){
                indicatorU = transform.Find("IndicatorU").GetComponent<Image>();
                indicatorU.rectTransform.DOAnchorPosY(25,1).SetRelative().SetLoops(-1,LoopType.Yoyo).SetEase(Ease.InOutSine);
                indicatorU.raycastTarget = false;
            }

            if(transform.Find("IndicatorD") != null){
                indicatorD = transform.Find("IndicatorD").GetComponent<Image>();
                indicatorD.rectTransform.DOAnchorPosY(-25,1).SetRelative().SetLoops(-1,LoopType.Yoyo).SetEase(Ease.InOutSine);
                indicatorD.raycastTarget = false;
            }

        }

        // Both arrows are required because the handler fades both without null checks.
        if(scrollRect.horizontal && indicatorR != null && indicatorL != null){
            // 値が変更された場合を監視
            OnValueChangedHorizontal(scrollRect.normalizedPosition);
            // Both axis listeners share one event and each reads only its own component of the
            // position.
            scrollRect.onValueChanged.AddListener((val)=>{OnValueChangedHorizontal(val);});
        }

        if(scrollRect.vertical && indicatorU != null && indicatorD != null){
            // 値が変更された場合を監視
            OnValueChangedVertical(scrollRect.normalizedPosition);
            scrollRect.onValueChanged.AddListener((val)=>{OnValueChangedVertical(val);});
        }

    }

    // ScrollRectの値が変更されると呼ばれる
    public void OnValueChangedHorizontal(Vector2 val)
    {
        value = val;

        // When the content is no wider than the viewport there is nothing to scroll, and a
        // zero-duration fade sets alpha immediately.
        if(content.rect.width <= viewport.rect.width){
            indicatorL.DOFade(0,0);
            indicatorR.DOFade(0,0);
            return;
        }

        // For example, val.x 0.03 (at most 0.05, the left end) hides the left arrow, and 0.97 (at
        // least 0.95) hides the right one.
        if(val.x <= thresholdVal){
            indicatorL.DOFade(0,time);
            indicatorR.DOFade(1,time);
        }else if(1 - thresholdVal <= val.x){
            indicatorL.DOFade(1,time);
            indicatorR.DOFade(0,time);
        }else{
            indicatorL.DOFade(1,time);
            indicatorR.DOFade(1,time);
        }
    }

    // ScrollRectの値が変更されると呼ばれる
    public void OnValueChangedVertical(Vector2 val)
    {
        if(content.rect.height <= viewport.rect.height){
            indicatorU.DOFade(0,0);
            indicatorD.DOFade(0,0);
            return;
        }
        
        // A vertical normalized position of 0 is the bottom, so near 0 the down arrow fades out
        // and the up arrow shows.
        if(val.y <= thresholdVal){
            indicatorU.DOFade(1,time);
            indicatorD.DOFade(0,time);
        }else if(1 - thresholdVal <= val.y){
            indicatorU.DOFade(0,time);
            indicatorD.DOFade(1,time);
        }else{
            indicatorU.DOFade(1,time);
            indicatorD.DOFade(1,time);
        }
    }
}
