/*
 * Slides a UI element into its layout position when enabled, starting one canvas width to the left
 * or right or one canvas height below. OnEnable starts the DoAnimation coroutine, which waits one
 * frame, records the anchored position as the target, moves the element off-screen and tweens it
 * back after a half-second delay. With isOnce set, only the first enable animates.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class SlideInOnEnable : MonoBehaviour
{
    private enum DirectionFrom
    {
        None,
        Right,
        Left,
        Bottom
    }

    private bool isAnimationFinished = false;
    public bool isOnce = false;

    [SerializeField] private DirectionFrom directionFrom;

    private float delaytime = 0.5f;
    private float animtime = 0.5f;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnEnable()
    {
        // isAnimationFinished is set as soon as the coroutine starts, not when the tween ends, so
        // with isOnce even an enable during the first slide is skipped.
        if (isOnce && isAnimationFinished)
        {
            return;
        }

        Initialize();
        StartCoroutine(DoAnimation());
        isAnimationFinished = true;
    }

    private void Initialize()
    {
    }

    IEnumerator DoAnimation()
    {
        yield return null;
        // A GameObject named "Canvas" with a RectTransform must exist; its sizeDelta sets how far
        // off-screen the slide starts.
        var size = GameObject.Find("Canvas").GetComponent<RectTransform>().sizeDelta;
        var rect = GetComponent<RectTransform>();
        var toPos = rect.anchoredPosition;
        if (directionFrom == DirectionFrom.Left)
        {
            rect.anchoredPosition = new Vector2(-size.x, rect.anchoredPosition.y);
            
                
        }
        else if (directionFrom == DirectionFrom.Right)
        {
            rect.anchoredPosition = new Vector2(size.x, rect.anchoredPosition.y);
            
        }
        else if (directionFrom == DirectionFrom.Bottom)
        {
            // With None, the position is left as is, so the tween runs but moves nothing.
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -size.y);
        }
        
        //スライドインさせる
        rect.DOAnchorPos(toPos, animtime).SetDelay(delaytime);
    }
}
