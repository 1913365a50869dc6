// Stand-in for Unity's player loop: simulated time, life cycle messages, coroutines, yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public sealed class Time
    {
        public static float deltaTime, unscaledDeltaTime, time, unscaledTime, timeScale = 1f;
        public static int frameCount;
        /// <summary>
        /// Simulated time in this stub, not the real clock time that Unity reports.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
    }

    public static class EngineLoop
    {
        /// <summary>
        /// Each frame advances time by exactly this step, unlike Unity, where deltaTime follows how
        /// long the frame really took.
        /// </summary>
        public static float frameTime = 1f / 30f;
        public static readonly List<Func<bool>> PendingSources = new List<Func<bool>>();
        public static readonly List<Action<float, float>> Tickers = new List<Action<float, float>>();

        public static bool Pending
        {
            get { return Runtime.Live().Any(b => b.m_On && !b.m_Started) || Runtime.Coroutines().Any(c => c.Waiting) || PendingSources.Any(p => p()) || SceneManagement.SceneManager.pending != null; }
        }

        public static IEnumerable<GameObject> Roots()
        {
            return Runtime.roots.Where(g => !g.m_Destroyed && g.m_Scene != SceneManagement.SceneManager.ddol)
                .Concat(Runtime.roots.Where(g => !g.m_Destroyed && g.m_Scene == SceneManagement.SceneManager.ddol)).ToList();
        }

        public static void Frame()
        {
            Time.unscaledDeltaTime = frameTime;
            Time.deltaTime = frameTime * Time.timeScale;
            Time.unscaledTime += frameTime;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            foreach (MonoBehaviour b in Runtime.Live()) if (!b.m_Started && b.m_On) { b.m_Started = true; Runtime.Send(b, "Start"); }
            // Sent once per frame, and skipped while timeScale is 0, rather than on Unity's fixed
            // time step, which can run it several times or not at all in one frame.
            if (Time.timeScale > 0f) Runtime.SendAll("FixedUpdate");
            Runtime.SendAll("Update");
            foreach (Action<float, float> t in Tickers.ToArray()) Runtime.Guard(() => t(Time.deltaTime, Time.unscaledDeltaTime));
            Runtime.Resume(false);
            AsyncOperation.Raise();
            Runtime.SendAll("LateUpdate");
            Runtime.Resume(true);
            foreach (KeyValuePair<Object, float> d in Runtime.destroyQueue.Where(d => d.Value <= Time.time).ToList())
            {
                Runtime.destroyQueue.Remove(d);
                if (d.Key) Runtime.DestroyNow(d.Key);
            }
            SceneManagement.SceneManager.LoadPending();
        }

        public static int RunUntilIdle(int maxFrames)
        {
            int n = 0;
            while (n < maxFrames && Pending)
            {
                if (Runtime.Coroutines().Any(c => c.WaitsOnWeb)) Thread.Sleep(5);
                Frame();
                n++;
            }
            return n;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public class AsyncOperation : YieldInstruction
    {
        static readonly List<AsyncOperation> watched = new List<AsyncOperation>();
        volatile bool m_Done;
        Action<AsyncOperation> m_Completed;
        // may be set from a worker thread; completed is raised on the frame loop
        public bool isDone { get { return m_Done; } set { m_Done = value; } }
        /// <summary>
        /// Only 0 or 1 in this stub; Unity also reports values in between while an operation runs.
        /// </summary>
        public float progress { get { return m_Done ? 1f : 0f; } }
        public event Action<AsyncOperation> completed
        {
            add { if (m_Done) value(this); else { m_Completed += value; watched.Add(this); } }
            remove { m_Completed -= value; }
        }
        internal static void Raise()
        {
            foreach (AsyncOperation op in watched.Where(o => o.m_Done).ToList())
            {
                watched.Remove(op);
                Runtime.Guard(() => { if (op.m_Completed != null) op.m_Completed(op); });
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>();
        internal bool m_Done;
        object m_Wait;
        float m_Until;
        int m_Frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Stack.Add(routine); }

        // resumes on a later frame by itself: time, a web request or operation, a finished nested coroutine, a yielded result value
        internal bool Waiting { get { return !m_Done && m_Wait != null && !(m_Wait is WaitForEndOfFrame) && !(m_Wait is Coroutine && !((Coroutine)m_Wait).m_Done); } }
        internal bool WaitsOnWeb { get { return !m_Done && (m_Wait is WWW || m_Wait is Networking.UnityWebRequestAsyncOperation); } }
        internal bool Ready(bool endOfFrame)
        {
            if (m_Done) return false;
            if (m_Wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || m_Frame == Time.frameCount) return false;
            if (m_Wait is WaitForSeconds) return Time.time >= m_Until;
            if (m_Wait is Coroutine) return ((Coroutine)m_Wait).m_Done;
            if (m_Wait is CustomYieldInstruction) return !((CustomYieldInstruction)m_Wait).keepWaiting;
            if (m_Wait is AsyncOperation) return ((AsyncOperation)m_Wait).isDone;
            return true;
        }
        internal void Stop() { m_Done = true; m_Owner.m_Coroutines.Remove(this); }

        internal void Step()
        {
            while (!m_Done)
            {
                IEnumerator top = m_Stack[m_Stack.Count - 1];
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.RemoveAt(m_Stack.Count - 1);
                    if (m_Stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object y = top.Current;
                m_Wait = y;
                m_Frame = Time.frameCount;
                if (y is WaitForSeconds) m_Until = Time.time + ((WaitForSeconds)y).m_Seconds;
                else if (y is IEnumerator && !(y is CustomYieldInstruction)) { m_Stack.Add((IEnumerator)y); continue; }
                else if (y is Coroutine && ((Coroutine)y).m_Done) continue;
                return;
            }
        }
    }
}
