/*
 * On each click, a UI element switches between invisible and the opacity it had at Start. A Button
 * is added first if the object has none.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeUIVisualizeByClickInOnDebug : MonoBehaviour
{
    private float originalA;

    void Start()
    {
        if (transform.GetComponent<Button>() == null)
        {
            gameObject.AddComponent<Button>();
        }

        if (transform.GetComponent<MaskableGraphic>() != null)
        {
            // If there is no graphic, originalA stays 0, so a hidden element can never come back.
            originalA = transform.GetComponent<MaskableGraphic>().color.a;
        }

        var btn = transform.GetComponent<Button>();
        btn.onClick.AddListener(() =>
        {
            var color = btn.GetComponent<MaskableGraphic>().color;
            // For example, an alpha of 0.8 goes to 0 on one click and back to 0.8 on the next.
            color.a = color.a != 0 ? 0 : originalA;
            btn.GetComponent<MaskableGraphic>().color = color;
        });
    }
}
