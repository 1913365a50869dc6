/*
 * Debug helper that colors each child image by whether it lies inside a reference rect, and logs
 * the first child's bounds.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetActiveObjectOnElementInsideRect : MonoBehaviour
{
    public RectTransform rectTransform;

    void Start()
    {

    }

    /// <summary>
    /// Every frame, each direct child's Image turns red when its position on the screen falls
    /// inside rectTransform and green otherwise.
    /// </summary>
    void Update()
    {
        foreach (Transform child in transform)
        {
            Image image = child.GetComponent<Image>();
            // Only the first child logs, comparing the local rects with their world-space
            // versions.
            if (child.GetSiblingIndex() == 0)
            {
                Debug.Log(rectTransform.rect + "\n" + child.GetComponent<RectTransform>().rect);
                Debug.Log(GetWorldSapceRect(rectTransform) + "\n" + GetWorldSapceRect(child.GetComponent<RectTransform>()));
            }

            //範囲内なら赤、範囲外なら緑
            if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, child.position))
            {
                image.color = Color.red;
            }
            else
            {
                image.color = Color.green;
            }
        }
    }

    /// <summary>
    /// Moves the rect's center into world space and scales its size by the transform, so a 100 by
    /// 50 rect under scale 2 becomes 200 by 100.
    /// </summary>
    private Rect GetWorldSapceRect(RectTransform rt)
    {
        Rect rect = rt.rect;
        rect.center = rt.TransformPoint(rect.center);
        rect.size = rt.TransformVector(rect.size);
        return rect;
    }
}
