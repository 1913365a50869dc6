// Stand-in for DOTween's shortcut extensions (DOFade, DOAnchorPos, DOScale, ...) on the engine's components.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener F(object target, DOGetter<float> g, DOSetter<float> s, float end, float duration)
        {
            return new ValueTween<float>(target, g, s, end, duration, Lerp.Float, (a, b) => a + b);
        }
        static Tweener V2(object target, DOGetter<Vector2> g, DOSetter<Vector2> s, Vector2 end, float duration)
        {
            return new ValueTween<Vector2>(target, g, s, end, duration, Lerp.V2, Lerp.AddV2);
        }
        static Tweener V3(object target, DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 end, float duration)
        {
            return new ValueTween<Vector3>(target, g, s, end, duration, Lerp.V3, Lerp.AddV3);
        }
        static Tweener C(object target, DOGetter<Color> g, DOSetter<Color> s, Color end, float duration)
        {
            return new ValueTween<Color>(target, g, s, end, duration, Lerp.Color, null);
        }
        // A jump: the straight move plus numJumps arcs of height jumpPower along y.
        static T Jump<T>(T a, T b, float t, float jumpPower, int numJumps, System.Func<T, T, float, T> lerp, System.Func<T, float, T> up)
        {
            float f = t * numJumps % 1f;
            return up(lerp(a, b, t), jumpPower * 4 * f * (1 - f));
        }

        // Graphic (Image, RawImage, Text)
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return F(target, () => target.color.a, x => { var c = target.color; c.a = x; target.color = c; }, endValue, duration);
        }
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return C(target, () => target.color, x => target.color = x, endValue, duration);
        }
        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return F(target, () => target.fillAmount, x => target.fillAmount = x, endValue, duration);
        }
        /// <summary>
        /// richTextEnabled, scrambleMode and scrambleChars are ignored here, and the text simply
        /// grows by character count. In DOTween, rich-text tags are kept whole as the text grows
        /// when richTextEnabled is true.
        /// </summary>
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            return new ValueTween<string>(target, () => target.text, x => target.text = x, endValue ?? "", duration, Lerp.Text, null);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return F(target, () => target.alpha, x => target.alpha = x, endValue, duration);
        }
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return F(target, () => target.volume, x => target.volume = x, endValue, duration);
        }
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return F(target, () => target.color.a, x => { var c = target.color; c.a = x; target.color = c; }, endValue, duration);
        }

        // Transform
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return V3(target, () => target.localScale, x => target.localScale = x, endValue, duration);
        }
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }
        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return F(target, () => target.localScale.x, x => { var v = target.localScale; v.x = x; target.localScale = v; }, endValue, duration);
        }
        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return F(target, () => target.localScale.y, x => { var v = target.localScale; v.y = x; target.localScale = v; }, endValue, duration);
        }
        /// <summary>
        /// The snapping argument is ignored by every shortcut in this stub. In DOTween, true rounds
        /// the tweened values to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return V3(target, () => target.position, x => target.position = x, endValue, duration);
        }
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return F(target, () => target.position.x, x => { var v = target.position; v.x = x; target.position = v; }, endValue, duration);
        }
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return F(target, () => target.position.y, x => { var v = target.position; v.y = x; target.position = v; }, endValue, duration);
        }
        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return F(target, () => target.position.z, x => { var v = target.position; v.z = x; target.position = v; }, endValue, duration);
        }
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return F(target, () => target.localPosition.y, x => { var v = target.localPosition; v.y = x; target.localPosition = v; }, endValue, duration);
        }
        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return F(target, () => target.localPosition.z, x => { var v = target.localPosition; v.z = x; target.localPosition = v; }, endValue, duration);
        }
        /// <summary>
        /// Here this returns a single Tweener; DOTween returns a Sequence. Each arc peaks at the
        /// eased midpoint: with 2 jumps, eased t 0.25 gives f 0.5 and a lift of exactly jumpPower.
        /// </summary>
        public static Tweener DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return new ValueTween<Vector3>(target, () => target.localPosition, x => target.localPosition = x, endValue, duration,
                (a, b, t) => Jump(a, b, t, jumpPower, numJumps, Lerp.V3, (v, h) => new Vector3(v.x, v.y + h, v.z)), Lerp.AddV3);
        }
        /// <summary>
        /// Euler angles are lerped axis by axis here, and WorldAxisAdd is treated as a relative
        /// tween. DOTween's Fast mode turns the shortest way, but from 350 to 10 this stub turns
        /// back 340 degrees.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = V3(target, () => target.eulerAngles, x => target.eulerAngles = x, endValue, duration);
            return mode == RotateMode.WorldAxisAdd ? t.SetRelative() : t;
        }
        public static int DOComplete(this Transform target, bool withCallbacks = false)
        {
            var list = TweenManager.Active(target);
            foreach (var t in list) t.Complete();
            return list.Count;
        }

        // RectTransform
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return V2(target, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration);
        }
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return F(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration);
        }
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return F(target, () => target.anchoredPosition.y, x => target.anchoredPosition = new Vector2(target.anchoredPosition.x, x), endValue, duration);
        }
        public static Tweener DOJumpAnchorPos(this RectTransform target, Vector2 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return new ValueTween<Vector2>(target, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration,
                (a, b, t) => Jump(a, b, t, jumpPower, numJumps, Lerp.V2, (v, h) => new Vector2(v.x, v.y + h)), Lerp.AddV2);
        }
        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return V2(target, () => target.anchorMin, x => target.anchorMin = x, endValue, duration);
        }
        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return V2(target, () => target.anchorMax, x => target.anchorMax = x, endValue, duration);
        }
        public static Tweener DOPivotX(this RectTransform target, float endValue, float duration)
        {
            return F(target, () => target.pivot.x, x => target.pivot = new Vector2(x, target.pivot.y), endValue, duration);
        }
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return V2(target, () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration);
        }
    }
}
