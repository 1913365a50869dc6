/*
 * Fades in this object's children in sequence, giving each one a fresh CanvasGroup whose alpha
 * tweens from 0 to 1 after a staggered delay. In a fixed-column GridLayoutGroup, each row fades
 * together.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIFadeInListController : MonoBehaviour
{

    [SerializeField]
    private bool isMoveTopOnEnable;

    private float dtime = 0.2f;
    private float fadetime = 0.2f;


    void Start(){
        DoAnimation();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void DoAnimation(){

        if(isMoveTopOnEnable){
            // This optionally snaps the list back to the top instantly first.
            GetComponent<RectTransform>().DOAnchorPosY(0,0);
        }

        for(int i = 0; i < transform.childCount; i++){
            Transform t = transform.GetChild(i);

            // The old group is destroyed immediately rather than at frame end, so the one added
            // next is the only group on the child.
            if(t.GetComponent<CanvasGroup>() != null)DestroyImmediate(t.GetComponent<CanvasGroup>());
            var canvasgroup = t.gameObject.AddComponent<CanvasGroup>();

            int count;

            if(GetComponent<GridLayoutGroup>() != null && GetComponent<GridLayoutGroup>().constraint == GridLayoutGroup.Constraint.FixedColumnCount ){
                // For example, with 3 columns, children 3 to 5 form row 1 and start at 0.2 + 0.2 =
                // 0.4 s.
                count = i / GetComponent<GridLayoutGroup>().constraintCount;
            }else{
                count = i;
            }

            var offsettime = 0.2f + count*dtime;

            canvasgroup.DOFade(0,0);

            if(GetComponent<GridLayoutGroup>() == null){
                // Outside a grid the child is deactivated until its fade starts; in a grid it
                // stays active but transparent.
                canvasgroup.gameObject.SetActive(false);
            } 

            canvasgroup.DOFade(1,fadetime).SetDelay(offsettime)
            .OnStart
            (()=>{
                // Children named "disable" stay inactive even though their fade still runs.
                if(canvasgroup.name != "disable")canvasgroup.gameObject.SetActive(true);
            });
            
        }
    }
}
