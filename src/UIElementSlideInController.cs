/*
 * Hides a set of RectTransforms and then slides them in from the right one after another. The set
 * is either the inspector array or, when isAllChildSlideIn is set, every child. Before sliding, a
 * VerticalLayoutGroup on this object is replaced by manual top-anchored stacking, and a
 * ContentSizeFitter by a computed height. Awake triggers the sequence, and StartSlideOutAnimation
 * sends the same items off to the left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIElementSlideInController : MonoBehaviour
{

    [SerializeField]
    private bool isAllChildSlideIn;
    [SerializeField]
    private RectTransform[] Objects;

    private VerticalLayoutGroup verticalLayoutGroup;
    // Start is called before the first frame update
    void Start()
    {
    }

    public void Awake()
    {
        StartSlideInAnimation();    
    }


    public void StartSlideInAnimation()
    {
        verticalLayoutGroup = GetComponent<VerticalLayoutGroup>();
        //子要素全て格納
        if(isAllChildSlideIn){
            // This overwrites the inspector array with all current children in sibling order.
            Objects = new RectTransform[transform.childCount];
            for(int i=0;i<transform.childCount;i++){
                Objects[i] = transform.GetChild(i).GetComponent<RectTransform>();
            }
        }

        //ポジション格納
        for(int i=0;i<Objects.Length;i++){
            Objects[i].gameObject.SetActive(false);
            if(verticalLayoutGroup != null){
                // The layout group is switched off so it cannot override the manual positions set
                // below.
                verticalLayoutGroup.enabled = false;
                RectTransform rectTransform =Objects[i].GetComponent<RectTransform>();
                rectTransform.pivot = new Vector2(0.5f,1.0f);
                rectTransform.anchorMin = new Vector2(0.5f,1.0f);
                rectTransform.anchorMax = new Vector2(0.5f,1.0f);
                // For example, with padding.top 10, height 100 and spacing 20, the items land at y
                // = -10, -130 and -250. Each item's own height is multiplied by its index, so it
                // matches the layout only when all items share one height.
                rectTransform.anchoredPosition = new Vector2(0,-(verticalLayoutGroup.padding.top + (rectTransform.sizeDelta.y + verticalLayoutGroup.spacing)*i));
            }
        }

        //高さをフィットさせる
        if(GetComponent<ContentSizeFitter>() != null){
            GetComponent<ContentSizeFitter>().enabled = false;
            RectTransform rectTransform =Objects[Objects.Length-1].GetComponent<RectTransform>();
            // The height is the distance to the last item's bottom plus bottom padding: for
            // example, -250, 100 and 10 give 360.
            float height =  Mathf.Abs(rectTransform.anchoredPosition.y) + Mathf.Abs(rectTransform.sizeDelta.y) +Mathf.Abs(verticalLayoutGroup.padding.bottom);
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x , height );
        }
            
        StartCoroutine(DoSlideInAnimation());
    }

    public void StartSlideOutAnimation()
    {
        // The slide distance is the width of the object named "Canvas".
        float screenwidth = GameObject.Find("Canvas").GetComponent<RectTransform>().sizeDelta.x;
        for(int i=0;i<Objects.Length;i++){
            float dtime = i*0.2f;

            // Item i starts i * 0.2 s later, so the items leave in order.
            Objects[i].DOAnchorPosX(-screenwidth,0.2f).SetDelay(dtime);
        }
    }

    private IEnumerator DoSlideInAnimation()
    {
        // This waits one frame after the items are deactivated.
        yield return null;
        float screenwidth = GameObject.Find("Canvas").GetComponent<RectTransform>().sizeDelta.x;

        for(int i=0;i<Objects.Length;i++){
            if(Objects[i] == null)continue;

            // A zero-duration tween jumps the item one canvas width to the right before it becomes
            // visible.
            Objects[i].DOAnchorPosX(screenwidth,0);
            Objects[i].gameObject.SetActive(true);

            // The first item starts at 0.5 s and each later one 0.2 s after the previous; item 2
            // starts at 0.9 s.
            float dtime = 0.5f + i*0.2f;

            Objects[i].DOAnchorPosX(0,0.2f).SetDelay(dtime);
        }
    }
}
