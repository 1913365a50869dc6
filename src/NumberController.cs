/*
 * Shows an integer as a row of sprite images laid out by a HorizontalLayoutGroup, rolling the
 * displayed value toward a new target with a DOTween tween. The first SetNumber call runs
 * Initialize, which replaces the children with generated digit images, loads the sprite set from
 * Resources and sizes the container; later calls reuse those images. value holds the number
 * currently drawn and target the goal, and each tween update redraws the images from value.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class NumberController : MonoBehaviour
{
    public int[] randomrange = new int [2];

    [SerializeField]
    private bool doAnimation = false;
    [SerializeField]
    private string path;
    public int target = 0;
    public int value = 0;
    [SerializeField]
    private bool showComma = false;
    public Sprite[] numberimg = new Sprite[10];
    private GameObject originalObject;
    private Vector2 originalSize;
    private Vector2 maxSize;
    private bool initialized = false;
    public float speed = 0;
    private Tween rollTween;

    private void Start()
    {
        // A zero value leaves the component uninitialized until SetNumber is called.
        if(value != 0)
        {
            SetNumber(value);
        }
    }

    private void Initialize()
    {
        initialized = true;

        // The first existing child serves only as a size template; its size is given to every
        // digit image.
        originalObject = transform.GetChild(0).gameObject;
        originalSize = originalObject.GetComponent<RectTransform>().sizeDelta;

        GetComponent<HorizontalLayoutGroup>().enabled = true;

        foreach (Transform child in transform)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }
        // Destroy is deferred to the end of the frame, so DetachChildren is what makes childCount
        // drop to zero at once before new digits are made.
        transform.DetachChildren();

        if (!string.IsNullOrEmpty(path))
        {
            // Number/ is prefixed unless path already starts with it; sprites are expected in the
            // order 1 to 9, then 0, then an optional group separator at index 10.
            numberimg = Resources.LoadAll<Sprite>((path.StartsWith(@"Number/") ? "" : "Number/") + path);

            foreach (var sp in numberimg)
            {
                // maxSize tracks the widest and tallest sprite; its width later fixes every digit
                // slot and its height sets the container height.
                if (maxSize.x <= sp.rect.width) maxSize.x = sp.rect.width;
                if (maxSize.y <= sp.rect.height) maxSize.y = sp.rect.height;
            }

            var containerRect = transform.GetComponent<RectTransform>();
            containerRect.sizeDelta = new Vector2(transform.GetComponent<RectTransform>().sizeDelta.x, maxSize.y);
            // For a vertically stretched rect, zeroing the offsets replaces the height set above,
            // so the container fills its parent's height instead.
            if (containerRect.anchorMin.y == 0 && containerRect.anchorMax.y == 1)
            {
                containerRect.offsetMin = new Vector2(containerRect.offsetMin.x, 0);
                containerRect.offsetMax = new Vector2(containerRect.offsetMax.x, 0);
            }
        }

        var hlg = GetComponent<HorizontalLayoutGroup>();
        hlg.childControlWidth = true;
        hlg.childControlHeight = true;
        hlg.childForceExpandWidth = false;
        hlg.childForceExpandHeight = false;

        if (UnityEngine.Debug.isDebugBuild)
        {
            // In debug builds a nonzero randomrange[1] replaces value as the first number shown.
            if (randomrange[1] != 0)
            {
                SetNumber(randomrange[1]);
                return;
            }
        }

        SetNumber(value);
    }

    private void Update()
    {
    }

    public void SetNumber(int target)
    {
        SetNumber(target, null);
    }

    public void SetNumber(int target, UnityAction action)
    {
        if (!initialized)
        {
            Initialize();
        }

        this.target = target;

        int digit;
        if (showComma)
        {
            // digit counts characters of the formatted target, so with the group separator 12345
            // becomes "12,345" and counts 6.
            digit = this.target.ToString("N0").Length;
        }
        else
        {
            digit = this.target.ToString().Length;
        }

        float delta = Mathf.Abs(value - target);
        float animationtime = 0;

        if (speed != 0)
        {
            // speed is seconds per unit of difference: speed 0.01 rolling 0 to 250 takes 2.5 s;
            // with speed 0 the roll takes 1 s when doAnimation is set and the gap exceeds 1,
            // otherwise it jumps at once.
            animationtime = speed * delta;
        }
        else
        {
            animationtime = doAnimation && 1 < delta ? 1 : 0;
        }
        


        // Starting from no children, this leaves at least nine digit objects, and one for each
        // character of the target.
        for (var i = 0; i < Mathf.Max(10, digit + 1); i++)
        {
            // SetNumber only adds children, never removes them; surplus ones are hidden during the
            // roll.
            if (transform.childCount < i)
            {
                CreateNumberObject();
            }
        }

        SEController.GetController();

        // SetUpdate(true) keeps the roll going while Time.timeScale is 0. A roll still running from
        // an earlier call is stopped, so the newest target is the one left on display.
        rollTween.Kill();
        // The tween steps value as an int toward target, and each update redraws the images from
        // it.
        rollTween = DOTween.To(() => value, x => value = x, this.target, animationtime)
            .SetEase(Ease.Linear)
            .SetUpdate(true)
            .OnUpdate(() => {
                var text = "";
                if (showComma)
                {
                    text = value.ToString("N0");
                }
                else
                {
                    text = value.ToString();
                }

                // Images past the current text length are hidden and renamed, so a shrinking
                // number leaves no stale digits.
                for (var i = 0; i < this.transform.childCount; i++)
                {
                    var child = this.transform.GetChild(i).gameObject;
                    if (i < text.Length)
                    {
                        child.SetActive(true);
                    }
                    else
                    {
                        child.SetActive(false);
                        child.name = "(" + i + ")";
                    }
                }

                for (var i = 0; i < text.Length; i++)
                {
                    if (i < this.transform.childCount)
                    {
                        var image = this.transform.GetChild(i).GetComponent<Image>();
                        int n;
                        if (int.TryParse(text[i]+"", out n))
                        {
                            // An image stays visible only within the target's character count,
                            // plus the next position when it shows 0; e.g. target 5 while value is
                            // 1000 shows "10".
                            image.enabled = i < digit || (i == digit && n == 0);
                            var spriteIndex = n - 1;
                            // Digit 0 maps to sprite 9 and digit n to sprite n-1, e.g. 7 uses
                            // numberimg[6].
                            if (spriteIndex < 0) spriteIndex = 9;

                            image.sprite = numberimg[spriteIndex];
                            image.rectTransform.sizeDelta = this.originalSize;

                            image.name = $"{n} ({i})";
                        }
                        // カンマ有り表示はカンマまで表示する
                        else if (10 < numberimg.Length)
                        {
                            // The separator keeps its native width, so its LayoutElement is turned
                            // off to free it from the fixed digit width.
                            image.sprite = numberimg[10];
                            image.SetNativeSize();

                            image.GetComponent<LayoutElement>().enabled = false;

                            image.name = $", ({i})";
                        }
                    }
                }
            })
            .OnComplete(() => {
                // action runs once the roll finishes; a roll killed by a newer SetNumber does not
                // call it.
                if (action != null) action();
            });

        // Makes the layout group place the children now rather than on the next layout pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    private void CreateNumberObject()
    {
        var digit = new GameObject();

        var image = digit.AddComponent<Image>();
        image.preserveAspect = true;
        // A bottom-center pivot lines the digits up along their base.
        image.rectTransform.pivot = new Vector2(.5f, 0f);

        digit.transform.SetParent(this.transform);
        // SetParent keeps the world transform, so scale and depth are reset to sit flat in the
        // container.
        digit.transform.localScale = new Vector3(1, 1, 1);

        Vector3 position = digit.GetComponent<RectTransform>().transform.localPosition;
        position.z = 0;
        digit.GetComponent<RectTransform>().transform.localPosition = position;

        // 桁数可変なランキング用の調整
        if (!string.IsNullOrEmpty(this.path))
        {
            // With childControlWidth on, this preferred width gives every digit the width of the
            // widest sprite.
            var le = digit.AddComponent<LayoutElement>();
            le.preferredWidth = maxSize.x;
        }
    }

}
