/*
 * Tints a tab's Image and its child named Text with either the selected or the normal color. Each
 * time the object is enabled, the tab is reset to the state given by enableOnStart.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TabColorChangeInfo : MonoBehaviour {
    public bool enableOnStart = false;
    public bool changeImageColor = true;
    public Color NormalColor = new Color(174 / 255f, 174 / 255f, 174 / 255f, 1f);
    public Color SelectedColor = new Color(255 / 255f, 151 / 255f, 151 / 255f, 1f);

    void OnEnable()
    {
        UpdateColor(enableOnStart);

    }

    public void UpdateColor(bool isSelected)
    {
        // The Image is optional and is tinted only when changeImageColor is set.
        if (changeImageColor && GetComponent<Image>() != null)
        {
            GetComponent<Image>().color = isSelected == true ? SelectedColor : NormalColor;
        }

        // Find searches only the direct children by name. A missing child or Text component is
        // skipped.
        if (transform.Find("Text") != null && transform.Find("Text").GetComponent<Text>() != null)
        {
            transform.Find("Text").GetComponent<Text>().color = isSelected == true ? SelectedColor : NormalColor;
        }
    }
}
