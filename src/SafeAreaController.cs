/*
 * Moves this UI element inward so it avoids the notch and rounded-corner areas that
 * Screen.safeArea excludes. Awake starts a coroutine that waits one frame, measures the pixel gap
 * between each screen edge and the safe area, and applies it according to the element's vertical
 * anchors. A second helper builds a translucent red Image strip for one screen edge under the
 * object at "Canvas/SafeAreaMask".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//iPhoneXなど上下に黒い帯があるデバイスに対応
public class SafeAreaController : MonoBehaviour
{
    void Awake(){
        StartCoroutine(SetPosition());
    }

    // Update is called once per frame
    void Update()
    {   
    }

    /// <summary>
    /// Yielding null first defers the adjustment until the frame after Awake.
    /// </summary>
    IEnumerator SetPosition(){
            yield return null;


        RectTransform rectTransform = this.GetComponent<RectTransform>();

        // The insets are in screen pixels; for example, a height of 2436 with safeArea.yMax 2392
        // gives screentop 44, and yMin 34 gives screenbottom 34.
        Rect safeAreaRect = Screen.safeArea;
        float screenbottom = safeAreaRect.yMin;
        float screentop = Screen.height - safeAreaRect.yMax;     
        float screenleft = safeAreaRect.xMin;
        float screenright = Screen.width - safeAreaRect.xMax;     

        // 下
        if(rectTransform.anchorMin.y == 0 && rectTransform.anchorMax.y == 0) {
            // A bottom-anchored element moves up by the bottom inset, a top-anchored one down by
            // the top inset; a repeat call would add the offset twice.
            rectTransform.anchoredPosition += new Vector2(0,screenbottom);
        } else if(rectTransform.anchorMin.y == 1 && rectTransform.anchorMax.y == 1){
            // 上
            rectTransform.anchoredPosition += new Vector2(0,-screentop);
        } else if(rectTransform.anchorMin.y == 0 && rectTransform.anchorMax.y == 1){
            // A vertically stretched element has both edges pulled in: offsetMin raises the bottom
            // and moves the left edge right, and the negated offsetMax lowers the top and moves
            // the right edge left. Elements with any other vertical anchoring are left unchanged.
            rectTransform.offsetMin += new Vector2(screenleft,screenbottom);
            rectTransform.offsetMax += new Vector2(-screenright,-screentop);       
        }

    }

    /// <summary>
    /// The anchors choose which screen edge the strip hugs, and size sets its thickness along the
    /// axis that crosses that edge.
    /// </summary>
    void CreateSafeAreaMaskObject(Vector2 anchorMin,Vector2 anchorMax, float size){
        var mask = new GameObject();

        var image = mask.AddComponent<Image>();

        // Red at 25 percent alpha, so the content underneath stays visible.
        image.color = new Color(1,0,0,0.25f);

        // GameObject.Find returns null if no object exists at this path, and this line then
        // throws.
        image.transform.SetParent(GameObject.Find("Canvas/SafeAreaMask").transform);
        image.transform.localScale = new Vector3(1,1,1);

        image.rectTransform.anchorMin = anchorMin;
        image.rectTransform.anchorMax = anchorMax;
        // Zero offsets make the strip span exactly its anchors, so an edge-anchored strip starts
        // with zero thickness until sizeDelta is added below.
        image.rectTransform.offsetMin = new Vector2(0,0);
        image.rectTransform.offsetMax = new Vector2(0,0);

        //生成したのがどの辺か
        if(anchorMin.y == 0 && anchorMax.y == 0){
            //生成したのが下辺
            image.name = "Bottom";
            // A bottom pivot keeps the strip's lower edge on the screen edge, so the added height
            // grows it upward.
            image.rectTransform.pivot = new Vector2(0.5f,0);
            image.rectTransform.sizeDelta += new Vector2(0,size);
        }else if(anchorMin.y == 1 && anchorMax.y == 1){
            //生成したのが上辺
            image.name = "Top";
            image.rectTransform.pivot = new Vector2(0.5f,1);
            image.rectTransform.sizeDelta += new Vector2(0,size);
        }else if(anchorMin.x == 0 && anchorMax.x == 0){
            //生成したのが左辺
            image.name = "Left";
            image.rectTransform.pivot = new Vector2(0.5f,0);
            image.rectTransform.sizeDelta += new Vector2(size,0);
        }else if(anchorMin.x == 1 && anchorMax.x == 1){
            //生成したのが右辺
            image.name = "Right";
            image.rectTransform.pivot = new Vector2(0.5f,1);
            image.rectTransform.sizeDelta += new Vector2(size,0);
        }else{
            // Anchors that match no single edge produce no strip, and the object is destroyed.
            Destroy(image.gameObject);
        }
    }
}
