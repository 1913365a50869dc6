/*
 * Draws touch feedback as children of this object. Each new touch spawns an effect prefab that
 * spins, grows and fades, and every 0.08 seconds while any finger is down, small DragSprite images
 * burst outward from each finger. Touch positions are used as anchoredPosition from a bottom-left
 * anchor. Every effect is animated with DOTween and destroys itself when its outer fade completes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TouchAnimationController : MonoBehaviour
{
    /// <summary>
    /// The prefab needs an Image on its root and a child named "Shabon" carrying an Image.
    /// </summary>
    public GameObject prefab_Effect;

    List<TouchEvent> touchevents = new List<TouchEvent>();

    /// <summary>
    /// Seconds between drag bursts.
    /// </summary>
    private float dragTime = 0.08f;
    private float dragTimer;

    [SerializeField]
    private Sprite TouchSprite;
    [SerializeField]
    private Sprite DragSprite;

    /// <summary>
    /// Tap and drag effects both last half a second.
    /// </summary>
    private float TapEffectTime = 0.5f;
    private float DragEffectTime = 0.5f;

    private class TouchEvent
    {
        public int fingerID;
        public float time;
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        //タッチエフェクト
        foreach (var t in Input.touches)
        {
            // Only the Began phase is handled, so a held finger does not spawn another tap effect.
            if (t.phase == TouchPhase.Began)
            {
                CreateTouchEffect(t.position);
            }
        }

        //ドラッグエフェクト
        if (1 <= Input.touchCount)
        {
            // At 60 fps (about 0.0167 s per frame) the timer passes 0.08 on the fifth frame.
            dragTimer += Time.deltaTime;

            if (dragTime <= dragTimer)
            {
                //指の数の分ループ
                foreach (var t in Input.touches)
                {
                    // This spawns five particles per finger per burst, each with its own random
                    // rotation and direction.
                    CreateDragEffect(t.position);
                    CreateDragEffect(t.position);
                    CreateDragEffect(t.position);
                    CreateDragEffect(t.position);
                    CreateDragEffect(t.position);
                }
                // Resetting to zero discards any overshoot past the interval.
                dragTimer = 0;
            }
        }
        else
        {
            // With no fingers down the timer restarts, so a new drag waits a full interval before
            // its first burst.
            dragTimer = 0;
        }
    }

    private void CreateTouchEffect(Vector2 position)
    {
        var imageobj = Instantiate(prefab_Effect);

        //生成オブジェクトの親設定
        imageobj.transform.SetParent(this.transform);
        // The effect starts at 3x scale and grows to 4.5x as it fades.
        imageobj.transform.localScale = Vector3.one * 3;
        imageobj.transform.rotation = Quaternion.Euler(0, 0, Random.Range(0f, 360f));
        var image = imageobj.GetComponent<Image>();
        image.raycastTarget = false;

        //画像のアンカーを左下に
        image.rectTransform.anchorMin = new Vector2(0, 0);
        image.rectTransform.anchorMax = new Vector2(0, 0);

        //大きく表示して消す
        image.transform.DOScale(imageobj.transform.localScale * 1.5f, TapEffectTime).SetUpdate(true);
        // The object is destroyed only when this fade completes. SetUpdate(true) runs the tween on
        // unscaled time, so it plays even when timeScale is 0.
        image.DOFade(0, TapEffectTime).OnComplete(() => Destroy(imageobj)).SetUpdate(true).SetEase(Ease.OutQuad).SetUpdate(true);


        // Find returns null without a "Shabon" child, and GetComponent then throws.
        var shabon = imageobj.transform.Find("Shabon").GetComponent<Image>();
        shabon.transform.rotation = Quaternion.Euler(0, 0, Random.Range(0f, 360f));
        // InQuad easing keeps the inner image visible longer before it drops, while the outer fade
        // uses OutQuad.
        shabon.DOFade(0, TapEffectTime).SetEase(Ease.InQuad);

        //タッチした場所から出す
        image.rectTransform.anchoredPosition = position;

    }

    /// <summary>
    /// Each particle is built from scratch as a bare Image carrying DragSprite instead of coming
    /// from a prefab.
    /// </summary>
    private void CreateDragEffect(Vector2 position)
    {
        //生成画像準備
        var imageobj = new GameObject("DragImage");

        //生成オブジェクトの親設定
        imageobj.transform.SetParent(this.transform);
        imageobj.transform.localScale = Vector3.one;
        imageobj.transform.rotation = Quaternion.Euler(0, 0, Random.Range(0f, 360f));
        var image = imageobj.AddComponent<Image>();
        image.raycastTarget = false;
        //画像のアンカーを左下に
        image.rectTransform.anchorMin = new Vector2(0, 0);
        image.rectTransform.anchorMax = new Vector2(0, 0);
        image.sprite = DragSprite;

        //大きく表示して消す
        image.transform.DOScale(imageobj.transform.localScale * 0.5f, DragEffectTime).SetUpdate(true);
        image.DOFade(0, DragEffectTime).OnComplete(() => Destroy(imageobj)).SetUpdate(true).SetEase(Ease.OutQuad).SetUpdate(true);

        //タッチした場所から出す
        image.rectTransform.anchoredPosition = position;

        //生成場所からランダムな方向に飛ばす
        Vector2 vec = Vector3.Normalize(new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)));
        // SetRelative makes the move an offset from the touch point, not an absolute position.
        image.rectTransform.DOAnchorPos(vec * 100, DragEffectTime).SetRelative(true);
    }
}
