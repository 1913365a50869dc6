using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sizes an Image or RawImage to its parent or the Canvas while keeping the source aspect ratio. It
/// either covers the target or fits inside it.
/// </summary>
public class SetImageSize : MonoBehaviour
{
    public bool fitRootRect = false;
    public FitMode fitMode = FitMode.EnvelopeTarget;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(ISetSize());
    }

    // Update is called once per frame
    void Update()
    {

    }

    public enum FitMode
    {
        EnvelopeTarget,
        FitInTarget
    }

    public void SetSize()
    {
        StartCoroutine(ISetSize());
    }

    IEnumerator ISetSize()
    {
        // Waits for the end of the frame so layout has given the parent its final rect.
        yield return new WaitForEndOfFrame();

        var targetRect = transform.parent.GetComponent<RectTransform>();
        var rect = transform.GetComponent<RectTransform>();

        if (fitRootRect)
        {
            targetRect = GameObject.Find("Canvas").GetComponent<RectTransform>();
        }

        Vector2 reSize = Vector2.zero;
        bool isSet = false;
        // An Image takes priority over a RawImage. With neither, nothing is resized.
        if (transform.GetComponent<Image>() != null)
        {
            isSet = true;
            var img = transform.GetComponent<Image>();
            img.preserveAspect = true;
            if (img.sprite != null)
            {
                reSize = img.sprite.rect.size;
            }
        }
        else if (transform.GetComponent<RawImage>() != null)
        {
            isSet = true;
            var img = transform.GetComponent<RawImage>();
            if (img.texture != null)
            {
                reSize = new Vector2(img.texture.width, img.texture.height);
            }
        }

        // Anchors are centered before sizing, so sizeDelta becomes the absolute size. An Image
        // without a sprite or a RawImage without a texture has no size to keep and is left as it is.
        if (isSet && reSize.x > 0 && reSize.y > 0)
        {
            rect.sizeDelta = targetRect.sizeDelta;
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = GetSize(targetRect.rect.size, reSize);
        }
    }

    /// <summary>
    /// Scales the parent size to the child's aspect ratio. For example, a 1920x1080 child reduces
    /// to 16:9. Against a 1000x1000 parent, Envelope gives about 1778x1000 and FitIn gives
    /// 1000x562.5.
    /// </summary>
    public Vector2 GetSize(Vector2 parentsize, Vector2 childsize)
    {
        // A zero-sized child gives a GCD of 0, and the result becomes NaN or infinity; ISetSize
        // passes no such child.
        var ratio = new Vector2(childsize.x, childsize.y) / (float)getGCD((int)childsize.x, (int)childsize.y);
        var size = new Vector2();
        size.y = parentsize.y;
        size.x = parentsize.x;
        if (fitMode == FitMode.EnvelopeTarget)
        {
            if (size.x / ratio.x * ratio.y < size.y)
            {
                size.x = size.y / ratio.y * ratio.x;
            }
            else
            {
                size.y = size.x / ratio.x * ratio.y;
            }
        }
        else if (fitMode == FitMode.FitInTarget)
        {
            if (size.x / ratio.x * ratio.y > size.y)
            {
                size.x = size.y / ratio.y * ratio.x;
            }
            else
            {
                size.y = size.x / ratio.x * ratio.y;
            }
        }
        return size;
    }

    static int getGCD(int x, int y)
    {
        if (y == 0)
            return x;
        else
            return getGCD(y, x % y);
    }
}
