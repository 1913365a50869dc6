// Stand-in for the device's screen and touch input: a console that shows the UI and sends taps, text and calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class ConsoleRunner
    {
        public static int settleFrames = 600, waitFrames = 3600;
        // what the start adds to show for a game component that draws something of its own (e.g. a puzzle cell's colour)
        public static Func<Component, string> describe;
        // what the start sets for a screen that plays on its own clock (something is always pending there): a command
        // settles only until it is true, then runs stepSeconds of frames
        public static Func<bool> playing;
        public static float stepSeconds = 0.5f;

        public static void Run(TextReader input, TextWriter output)
        {
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                Execute(line, output);
                output.Flush();
            }
        }

        public static void Execute(string commandLine, TextWriter output)
        {
            string line = commandLine.Trim();
            if (line == "" || line.StartsWith("#")) return;
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            try
            {
                switch (cmd)
                {
                    case "show": Show(output); return;
                    case "wait": Wait(rest); return;
                    case "quit": return;
                    case "click": Click(rest, output); break;
                    case "call": Call(rest, output); break;
                    case "type": Type(rest, output); break;
                    case "tap": Tap(rest, output); break;
                    case "drag": Drag(rest, output); break;
                    case "key": Key(rest, output); break;
                    default: output.WriteLine("error: unknown command '" + cmd + "' (show, click, call, type, tap, drag, key, wait, quit)"); return;
                }
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Debug.LogException(e);
                output.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
            }
            EngineLoop.Frame();
            for (int n = 0; n < settleFrames && !Playing() && EngineLoop.RunUntilIdle(1) > 0; n++) { }
            if (Playing()) for (int i = 0; i < stepSeconds / EngineLoop.frameTime; i++) EngineLoop.Frame();
        }

        static bool Playing() { return playing != null && playing(); }

        static void Wait(string rest)
        {
            int frames = (int)Math.Ceiling((rest == "" ? 1f : float.Parse(rest, CultureInfo.InvariantCulture)) / EngineLoop.frameTime);
            for (int i = 0; i < frames; i++) EngineLoop.Frame();
            if (rest == "") EngineLoop.RunUntilIdle(waitFrames);
        }

        // ---- the screen ----

        static List<Transform> Children(Transform t) { return t.Cast<Transform>().ToList(); }
        static List<Transform> RootTransforms() { return EngineLoop.Roots().Select(g => g.transform).ToList(); }

        static void Show(TextWriter o)
        {
            o.WriteLine("== " + SceneManager.GetActiveScene().name);
            Walk(RootTransforms(), "", o);
        }

        static void Walk(List<Transform> level, string prefix, TextWriter o)
        {
            var seen = new Dictionary<string, int>();
            foreach (Transform t in level)
            {
                int k;
                seen.TryGetValue(t.name, out k);
                seen[t.name] = k + 1;
                if (!t.gameObject.activeSelf || t.GetComponents<CanvasGroup>().Any(g => g.enabled && g.alpha <= 0f)) continue;
                string path = prefix + t.name + (k > 0 ? "#" + k : "");
                string what = Describe(t.gameObject);
                if (what != "") o.WriteLine(path + " " + what);
                Walk(Children(t), path + "/", o);
            }
        }

        // rich-text tags are shown as the player sees them: without the tags
        static string Quote(string s) { return "\"" + Regex.Replace(s, "</?(color|b|i|size)(=[^>]*)?>", "").Replace("\n", "\\n") + "\""; }

        static string Describe(GameObject go)
        {
            var parts = new List<string>();
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is IConsoleView)
                {
                    string s = ((IConsoleView)c).ConsoleText;
                    if (!string.IsNullOrEmpty(s) && (!(c is Behaviour) || ((Behaviour)c).enabled)) parts.Add("[" + s + "]");
                }
                else if (c is Text)
                {
                    if (((Text)c).enabled && ((Text)c).text != "") parts.Add(Quote(((Text)c).text));
                }
                else if (c is Selectable)
                {
                    var s = (Selectable)c;
                    string off = s.enabled && s.IsInteractable() ? "" : " disabled";
                    if (c is Button) parts.Add("[button" + off + "]");
                    else if (c is Toggle) parts.Add("[toggle " + (((Toggle)c).isOn ? "on" : "off") + off + "]");
                    else if (c is Slider) parts.Add("[slider " + ((Slider)c).value.ToString("0.###", CultureInfo.InvariantCulture) + off + "]");
                    else if (c is InputField) parts.Add("[input " + Quote(((InputField)c).text) + off + "]");
                }
                else if (describe != null)
                {
                    string s = describe(c);
                    if (!string.IsNullOrEmpty(s)) parts.Add("[" + s + "]");
                }
            }
            return string.Join(" ", parts);
        }

        // ---- paths: names from the roots down, "#n" picks the n-th of same-named siblings ----

        static GameObject Resolve(string path)
        {
            List<Transform> level = RootTransforms();
            Transform found = null;
            foreach (string seg in path.Trim().Trim('/').Split('/'))
            {
                string name = seg;
                int idx = 0, h = seg.LastIndexOf('#');
                if (h > 0 && int.TryParse(seg.Substring(h + 1), out idx)) name = seg.Substring(0, h); else idx = 0;
                found = level.Where(t => t.name == name).Skip(idx).FirstOrDefault();
                if (found == null) return null;
                level = Children(found);
            }
            return found == null ? null : found.gameObject;
        }

        static GameObject Target(string path, TextWriter o)
        {
            GameObject go = path == "" ? null : Resolve(path);
            if (go == null) o.WriteLine("error: no object at '" + path + "'");
            else if (!go.activeInHierarchy) { o.WriteLine("error: '" + path + "' is not active"); go = null; }
            else if (!CanvasGroup.All(go.transform, g => g.blocksRaycasts)) { o.WriteLine("error: a CanvasGroup blocks input to '" + path + "'"); go = null; }
            return go;
        }

        static IEnumerable<GameObject> AllObjects()
        {
            var stack = new Stack<Transform>(Enumerable.Reverse(RootTransforms()));
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                yield return t.gameObject;
                foreach (Transform c in Enumerable.Reverse(Children(t))) stack.Push(c);
            }
        }

        // Words split on spaces; "double quotes" keep spaces inside a word.
        static List<string> Words(string s)
        {
            var list = new List<string>();
            var cur = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char ch in s)
            {
                if (ch == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(ch) && !quoted) { if (any) list.Add(cur.ToString()); cur.Clear(); any = false; }
                else { cur.Append(ch); any = true; }
            }
            if (any) list.Add(cur.ToString());
            return list;
        }

        // ---- pointer ----

        static PointerEventData Data(GameObject go)
        {
            var d = new PointerEventData(EventSystem.current);
            // The pointer's position is taken from the named object's transform position, and no
            // raycast is made. Unity's input module finds the object under a screen point, while
            // here the object is named by path and the point follows from it.
            if (go != null) d.position = go.transform.position;
            return d;
        }

        static void Send<T>(GameObject go, PointerEventData d, ExecuteEvents.EventFunction<T> f) where T : IEventSystemHandler
        {
            if (go != null) ExecuteEvents.Execute(go, d, f);
        }

        // Exit the objects the pointer leaves and enter the ones it comes to, up to their common parent.
        static void Hover(GameObject from, GameObject to, PointerEventData d)
        {
            var toChain = new List<Transform>();
            for (Transform t = to != null ? to.transform : null; t != null; t = t.parent) toChain.Add(t);
            Transform common = null;
            for (Transform t = from != null ? from.transform : null; t != null; t = t.parent)
            {
                if (toChain.Contains(t)) { common = t; break; }
                Send<IPointerExitHandler>(t.gameObject, d, (x, e) => x.OnPointerExit((PointerEventData)e));
            }
            foreach (Transform t in toChain)
            {
                if (t == common) break;
                Send<IPointerEnterHandler>(t.gameObject, d, (x, e) => x.OnPointerEnter((PointerEventData)e));
            }
        }

        static void Click(string path, TextWriter o)
        {
            GameObject go = Target(path, o);
            if (go == null) return;
            var sel = go.GetComponents<Selectable>().FirstOrDefault();
            if (sel != null && !(sel.enabled && sel.IsInteractable())) o.WriteLine("error: '" + path + "' is not interactable");
            EventSystem.pointerTarget = go;
            PointerEventData d = Data(go);
            GameObject press = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(go, d, (x, e) => x.OnPointerDown((PointerEventData)e));
            ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(press ?? go, d, (x, e) => x.OnPointerUp((PointerEventData)e));
            // The click goes to the target's hierarchy without checking that the pointer is
            // released over the object that was pressed. Unity's input module sends a click only
            // after that check.
            if (ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(go, d, (x, e) => x.OnPointerClick((PointerEventData)e)) == null && sel == null)
                o.WriteLine("error: nothing at '" + path + "' takes a click");
            EventSystem.pointerTarget = null;
        }

        static void Tap(string rest, TextWriter o)
        {
            var w = Words(rest);
            float x, y;
            GameObject go = null;
            if (w.Count == 2 && float.TryParse(w[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                Pointer(new Vector2(x, y), TouchPhase.Began);
                EngineLoop.Frame();
                Pointer(new Vector2(x, y), TouchPhase.Ended);
                EngineLoop.Frame();
                PointerOff();
                return;
            }
            if ((go = Target(rest, o)) == null) return;
            EventSystem.pointerTarget = go;
            PointerEventData d = Data(go);
            Pointer(d.position, TouchPhase.Began);
            Hover(null, go, d);
            GameObject press = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(go, d, (h, e) => h.OnPointerDown((PointerEventData)e));
            EngineLoop.Frame();
            Pointer(d.position, TouchPhase.Ended);
            ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(press ?? go, d, (h, e) => h.OnPointerUp((PointerEventData)e));
            ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(go, d, (h, e) => h.OnPointerClick((PointerEventData)e));
            Hover(go, null, d);
            EngineLoop.Frame();
            PointerOff();
            EventSystem.pointerTarget = null;
        }

        static void Drag(string rest, TextWriter o)
        {
            var path = Words(rest);
            float v;
            if (path.Count >= 4 && path.Count % 2 == 0 && path.All(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)))
            {
                // screen points X Y X Y ...: the finger goes down on the first, moves through the others and lifts on the last
                var at = Vector2.zero;
                for (int i = 0; i < path.Count; i += 2)
                {
                    at = new Vector2(float.Parse(path[i], CultureInfo.InvariantCulture), float.Parse(path[i + 1], CultureInfo.InvariantCulture));
                    Pointer(at, i == 0 ? TouchPhase.Began : TouchPhase.Moved);
                    EngineLoop.Frame();
                }
                Pointer(at, TouchPhase.Ended);
                EngineLoop.Frame();
                PointerOff();
                return;
            }
            var objs = new List<GameObject>();
            foreach (string p in path) { GameObject g = Target(p, o); if (g == null) return; objs.Add(g); }
            if (objs.Count == 0) { o.WriteLine("error: drag PATH1 PATH2 ..."); return; }
            GameObject first = objs[0], last = first;
            PointerEventData d = Data(first);
            EventSystem.pointerTarget = first;
            Pointer(d.position, TouchPhase.Began);
            Hover(null, first, d);
            // Unity's input module sends OnInitializePotentialDrag on the press, and OnBeginDrag
            // only once the pointer has moved past the drag threshold. Here
            // OnInitializePotentialDrag is never sent, and OnBeginDrag follows one frame after the
            // press however short the path is.
            GameObject press = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(first, d, (h, e) => h.OnPointerDown((PointerEventData)e));
            EngineLoop.Frame();
            GameObject drag = ExecuteEvents.GetEventHandler<IDragHandler>(first);
            Send<IBeginDragHandler>(ExecuteEvents.GetEventHandler<IBeginDragHandler>(first), d, (h, e) => h.OnBeginDrag((PointerEventData)e));
            foreach (GameObject g in objs.Skip(1))
            {
                Vector2 pos = g.transform.position;
                d.position = pos;
                EventSystem.pointerTarget = g;
                Pointer(pos, TouchPhase.Moved);
                Hover(last, g, d);
                Send<IDragHandler>(drag, d, (h, e) => h.OnDrag((PointerEventData)e));
                EngineLoop.Frame();
                last = g;
            }
            Pointer(d.position, TouchPhase.Ended);
            ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(press ?? first, d, (h, e) => h.OnPointerUp((PointerEventData)e));
            Send<IEndDragHandler>(ExecuteEvents.GetEventHandler<IEndDragHandler>(first), d, (h, e) => h.OnEndDrag((PointerEventData)e));
            // Unity withholds the click once a drag has begun. Here the click is sent only when
            // the path ends on the object it started on, so a one-object drag gets both
            // OnBeginDrag and a click.
            if (last == first) ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(first, d, (h, e) => h.OnPointerClick((PointerEventData)e));
            Hover(last, null, d);
            EngineLoop.Frame();
            PointerOff();
            EventSystem.pointerTarget = null;
        }

        static void Pointer(Vector2 pos, TouchPhase phase) { Input.SetPointer(pos, phase); }
        static void PointerOff() { Input.ClearPointer(); }

        static void Key(string rest, TextWriter o)
        {
            KeyCode key;
            if (!Enum.TryParse(rest, true, out key)) { o.WriteLine("error: no key '" + rest + "'"); return; }
            Input.SetKeyDown(key);
            EngineLoop.Frame();
            Input.SetKeyDown(KeyCode.None);
        }

        // ---- text ----

        static void Type(string rest, TextWriter o)
        {
            var w = Words(rest);
            if (w.Count == 0) { o.WriteLine("error: type PATH TEXT"); return; }
            string path = w[0];
            string text = rest.TrimStart();
            text = text.StartsWith("\"") ? text.Substring(text.IndexOf('"', 1) + 1) : text.Substring(path.Length);
            text = text.Trim();
            if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\"")) text = text.Substring(1, text.Length - 2);
            GameObject go = Target(path, o);
            if (go == null) return;
            InputField f = go.GetComponents<InputField>().FirstOrDefault();
            if (f == null) { o.WriteLine("error: no input field at '" + path + "'"); return; }
            if (!(f.enabled && f.IsInteractable())) { o.WriteLine("error: '" + path + "' is not interactable"); return; }
            f.text = "";
            foreach (char c in text) f.Append(c);
            f.EndEdit();
        }

        // ---- call Component.Method [args], or call PATH/Component.Method [args] ----

        static bool IsType(Type t, string name)
        {
            for (; t != null; t = t.BaseType) if (t.Name == name || t.FullName == name) return true;
            return false;
        }

        static void Call(string rest, TextWriter o)
        {
            var w = Words(rest);
            if (w.Count == 0 || w[0].LastIndexOf('.') <= 0) { o.WriteLine("error: call Component.Method [args]"); return; }
            string target = w[0], method = target.Substring(target.LastIndexOf('.') + 1);
            string typeName = target.Substring(0, target.LastIndexOf('.'));
            IEnumerable<GameObject> scope = AllObjects();
            int slash = typeName.LastIndexOf('/');
            if (slash >= 0)
            {
                GameObject go = Resolve(typeName.Substring(0, slash));
                if (go == null) { o.WriteLine("error: no object at '" + typeName.Substring(0, slash) + "'"); return; }
                scope = new[] { go };
                typeName = typeName.Substring(slash + 1);
            }
            var comps = scope.SelectMany(g => g.GetComponents<Component>()).Where(c => IsType(c.GetType(), typeName)).ToList();
            Component comp = comps.FirstOrDefault(c => c.gameObject.activeInHierarchy) ?? comps.FirstOrDefault();
            if (comp == null) { o.WriteLine("error: no component " + typeName + " in the loaded scenes"); return; }
            var args = w.Skip(1).ToList();
            var methods = new List<MethodInfo>();
            for (Type t = comp.GetType(); t != null; t = t.BaseType)
                methods.AddRange(t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly).Where(m => m.Name == method));
            foreach (MethodInfo m in methods)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (args.Count > ps.Length || args.Count < ps.Count(p => !p.IsOptional)) continue;
                object[] values = new object[ps.Length];
                try
                {
                    for (int i = 0; i < ps.Length; i++) values[i] = i < args.Count ? Convert(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
                }
                catch (Exception) { continue; }
                object result = m.Invoke(m.IsStatic ? null : comp, values);
                if (result is IEnumerator && comp is MonoBehaviour) ((MonoBehaviour)comp).StartCoroutine((IEnumerator)result);
                else if (m.ReturnType != typeof(void)) o.WriteLine("-> " + (result ?? "null"));
                return;
            }
            o.WriteLine("error: no method " + comp.GetType().Name + "." + method + " that takes " + args.Count + " argument(s) like those");
        }

        static object Convert(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (s == "null" && !t.IsValueType) return null;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(bool)) return s == "1" || (s != "0" && bool.Parse(s));
            if (t.IsPrimitive) return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            if (t == typeof(GameObject)) return Resolve(s) ?? throw new FormatException();
            if (typeof(Component).IsAssignableFrom(t)) return Resolve(s).GetComponents<Component>().First(c => t.IsInstanceOfType(c));
            throw new FormatException();
        }
    }
}
