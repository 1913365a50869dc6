// Stand-in for DOTween (DG.Tweening): tweens, eases, DOTween/DOVirtual statics, run on the engine's simulated time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, WorldAxisAdd }
    public enum ScrambleMode { None }
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }

    public class Tween
    {
        internal object target;
        internal float duration, delay, waited, elapsed;
        internal int loops = 1, done;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, unscaled, playing = true, started, active = true;
        internal TweenCallback onStart, onUpdate, onStepComplete, onComplete;

        internal virtual void Startup() { }
        internal virtual bool NoOp() { return false; }
        internal virtual bool Orphaned() { return false; }
        internal virtual void Apply(float eased) { }

        // Eased position within loop number `loop` at fraction f of it (Yoyo runs the odd loops backwards).
        void Goto(int loop, float f) { Apply(Eases.Evaluate(ease, loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - f : f)); }

        void Begin()
        {
            if (started) return;
            started = true;
            Startup();
            onStart?.Invoke();
        }

        internal void Tick(float dt)
        {
            if (waited < delay) { waited += dt; if (waited < delay) return; dt = waited - delay; }
            Begin();
            elapsed += dt;
            while (active)
            {
                if (elapsed < duration) { Goto(done, elapsed / duration); onUpdate?.Invoke(); return; }
                elapsed -= duration;
                Goto(done++, 1);
                onUpdate?.Invoke();
                onStepComplete?.Invoke();
                if (!active) return;
                if (loops >= 0 && done >= loops) { active = false; onComplete?.Invoke(); return; }
                if (duration <= 0) { elapsed = 0; return; }
            }
        }

        internal void DoComplete()
        {
            if (!active || loops < 0) return;
            Begin();
            Goto(loops - 1, 1);
            active = false;
            onUpdate?.Invoke();
            onStepComplete?.Invoke();
            onComplete?.Invoke();
        }
    }

    public class Tweener : Tween { }

    // A tween of one value read by a getter and written by a setter; the start is read when the tween starts.
    internal sealed class ValueTween<T> : Tweener
    {
        readonly DOGetter<T> get;
        readonly DOSetter<T> set;
        readonly T endValue;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> add;
        T from, to;

        internal ValueTween(object target, DOGetter<T> get, DOSetter<T> set, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            this.target = target; this.get = get; this.set = set; this.endValue = endValue; this.duration = duration; this.lerp = lerp; this.add = add;
            TweenManager.Add(this);
        }

        internal override void Startup()
        {
            from = get();
            to = relative && add != null ? add(from, endValue) : endValue;
        }

        internal override void Apply(float eased) { set(lerp(from, to, eased)); }

        // a tween whose getter and setter belong to a destroyed object: it keeps running but nothing waits for it
        internal override bool Orphaned() { return Destroyed(get.Target) && Destroyed(set.Target); }

        static bool Destroyed(object o) { return o is UnityEngine.Object u && u == null; }

        // a tween that changes nothing (its value already at the end), such as one the code starts again each frame
        internal override bool NoOp() { return delay <= 0 && !relative && loops == 1 && Equals(get(), endValue) && (!started || Equals(from, to)); }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            EngineLoop.Tickers.Add(Update);
            EngineLoop.PendingSources.Add(() => tweens.Exists(t => t.active && t.playing && t.loops >= 0 && !Dead(t) && !t.NoOp() && !t.Orphaned()));
        }

        internal static void Add(Tween t) { tweens.Add(t); }

        static bool Dead(Tween t) { return t.target is UnityEngine.Object o && o == null; }

        static void Update(float dt, float unscaledDt)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active) continue;
                if (Dead(t)) { t.active = false; continue; }
                if (!t.playing) continue;
                try { t.Tick(t.unscaled ? unscaledDt : dt); }
                catch (Exception e) { t.active = false; Debug.LogWarning("DOTween: a tween's target or callback failed and the tween was killed: " + e); }
            }
            tweens.RemoveAll(t => !t.active);
        }

        internal static List<Tween> Active(object target)
        {
            return tweens.FindAll(t => t.active && target != null && Equals(t.target, target));
        }
    }

    internal static class Eases
    {
        const float PI = (float)Math.PI;

        static float In(string family, float t)
        {
            switch (family)
            {
                case "Sine": return 1 - (float)Math.Cos(t * PI / 2);
                case "Quad": return t * t;
                case "Cubic": return t * t * t;
                case "Quart": return t * t * t * t;
                case "Quint": return t * t * t * t * t;
                case "Expo": return t == 0 ? 0 : (float)Math.Pow(2, 10 * t - 10);
                case "Circ": return 1 - (float)Math.Sqrt(1 - t * t);
                case "Back": return 2.70158f * t * t * t - 1.70158f * t * t;
                case "Elastic": return t == 0 || t == 1 ? t : -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * 2 * Math.PI / 3));
                case "Bounce": return 1 - OutBounce(1 - t);
            }
            return t;
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            string name = ease.ToString();
            if (name.StartsWith("InOut")) { string f = name.Substring(5); return t < 0.5f ? In(f, 2 * t) / 2 : 1 - In(f, 2 - 2 * t) / 2; }
            if (name.StartsWith("In")) return In(name.Substring(2), t);
            if (name.StartsWith("Out")) return 1 - In(name.Substring(3), 1 - t);
            return ease == Ease.Unset ? Evaluate(Ease.OutQuad, t) : t;
        }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTween<float>(null, getter, setter, endValue, duration, Lerp.Float, (a, b) => a + b);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new ValueTween<int>(null, getter, setter, endValue, duration, Lerp.Int, (a, b) => a + b);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new ValueTween<Vector2>(null, getter, setter, endValue, duration, Lerp.V2, Lerp.AddV2);
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            return TweenManager.Active(targetOrId).Exists(t => !alsoCheckIfIsPlaying || t.playing);
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            var list = TweenManager.Active(targetOrId);
            foreach (var t in list) t.Kill(complete);
            return list.Count;
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var t = new ValueTween<float>(null, () => 0f, x => { }, 0f, delay, Lerp.Float, null);
            t.onStepComplete = callback;
            t.unscaled = ignoreTimeScale;
            return t;
        }

        public static Tween Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            return new ValueTween<float>(null, () => from, x => onVirtualUpdate(x), to, duration, Lerp.Float, null);
        }
    }

    internal static class Lerp
    {
        internal static float Float(float a, float b, float t) { return t == 1 ? b : a + (b - a) * t; }
        internal static int Int(int a, int b, float t) { return (int)Math.Round(a + (b - a) * (double)t); }
        internal static Vector2 V2(Vector2 a, Vector2 b, float t) { return new Vector2(Float(a.x, b.x, t), Float(a.y, b.y, t)); }
        internal static Vector3 V3(Vector3 a, Vector3 b, float t) { return new Vector3(Float(a.x, b.x, t), Float(a.y, b.y, t), Float(a.z, b.z, t)); }
        internal static Color Color(Color a, Color b, float t) { return new Color(Float(a.r, b.r, t), Float(a.g, b.g, t), Float(a.b, b.b, t), Float(a.a, b.a, t)); }
        internal static string Text(string a, string b, float t)
        {
            int n = Math.Max(0, Math.Min(b.Length, (int)Math.Round(b.Length * t)));
            return b.Substring(0, n) + (a.Length > n ? a.Substring(n) : "");
        }
        internal static Vector2 AddV2(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        internal static Vector3 AddV3(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    }

    // Chain settings and controls; like DOTween's, they do nothing on a null or finished tween.
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null && t.active) t.ease = ease; return t; }
        /// <summary>
        /// Unlike DOTween, which ignores SetDelay and SetLoops on a tween that has already started,
        /// this stub sets them anyway. A delay set mid-run makes the next Tick wait again, because
        /// waited is still below the new delay.
        /// </summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null && t.active) t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t != null && t.active) { t.loops = loops < 0 ? -1 : Math.Max(loops, 1); t.loopType = loopType; }
            return t;
        }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (t != null && t.active) t.relative = isRelative; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null && t.active) t.unscaled = isIndependentUpdate; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.DoComplete();
            t.active = false;
        }
        public static void Complete(this Tween t) { if (t != null) t.DoComplete(); }
        public static T Pause<T>(this T t) where T : Tween { if (t != null) t.playing = false; return t; }
        public static T Play<T>(this T t) where T : Tween { if (t != null) t.playing = true; return t; }
        public static bool IsPlaying(this Tween t) { return t != null && t.active && t.playing; }
    }
}
