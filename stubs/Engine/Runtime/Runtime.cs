// Stand-in for Unity's native object runtime: messages by name, activation, destruction, cloning, placeholders and serialized-field filling.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Runtime
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
        static int building;
        static readonly List<Component> pendingFill = new List<Component>();
        static readonly List<GameObject> pendingSync = new List<GameObject>();
        const int MaxFillDepth = 3, MaxNesting = 3;
        internal const int DefaultCount = 12;

        internal static IEnumerable<MonoBehaviour> Live() { return live.ToArray(); }
        internal static IEnumerable<Coroutine> Coroutines() { return live.SelectMany(b => b.m_Coroutines).ToArray(); }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            (Type, string) key = (type, name);
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[key] = m;
        }

        // a type a placeholder may add on demand: a concrete component, not an engine base class that others derive from
        // a Canvas is scene structure: only the table places one (the code tests for it to find the top canvas)
        // a game type that the code tests for (GetComponent<T>() == null or != null) and adds itself is the code's to add
        internal static bool Concrete(Type t)
        {
            bool r;
            if (!concrete.TryGetValue(t, out r))
                concrete[t] = r = typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t != typeof(Canvas) && !(IsEngine(t) && t.Assembly.GetTypes().Any(s => s.BaseType == t)) && !CodeAdds(t.Assembly).Contains(t);
            return r;
        }
        static readonly Dictionary<Type, bool> concrete = new Dictionary<Type, bool>();
        static readonly Dictionary<Assembly, HashSet<Type>> codeAdds = new Dictionary<Assembly, HashSet<Type>>();
        // the T of the assembly's AddComponent<T>() calls and of its GetComponent<T>() calls compared with null (call/callvirt to a MethodSpec token, then ldnull)
        static HashSet<Type> CodeAdds(Assembly a)
        {
            HashSet<Type> added, tested = new HashSet<Type>();
            if (codeAdds.TryGetValue(a, out added)) return added;
            added = codeAdds[a] = new HashSet<Type>();
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            if (a != typeof(Object).Assembly) foreach (Type c in a.GetTypes()) foreach (MethodBase m in c.GetMethods(all).Concat<MethodBase>(c.GetConstructors(all)))
            {
                byte[] il = m.GetMethodBody()?.GetILAsByteArray();
                for (int i = 0; il != null && i + 5 < il.Length; i++)
                    if ((il[i] == 0x28 || il[i] == 0x6F) && il[i + 4] == 0x2B)
                        try
                        {
                            MethodBase g = c.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1));
                            if (g.Name == "AddComponent" || g.Name == "GetComponent" && il[i + 5] == 0x14) (g.Name == "AddComponent" ? added : tested).Add(g.GetGenericArguments()[0]);
                        }
                        catch (Exception) { }
            }
            added.IntersectWith(tested);
            return added;
        }

        internal static void Send(MonoBehaviour b, string message)
        {
            MethodInfo m = FindMethod(b.GetType(), message);
            if (m == null) return;
            Guard(() =>
            {
                IEnumerator r = m.Invoke(b, null) as IEnumerator;
                if (r != null && b.m_GameObject.activeInHierarchy) b.StartCoroutine(r);
            });
        }
        internal static void SendAll(string message)
        {
            foreach (MonoBehaviour b in Live()) if (b.m_On && b.m_Started && !b.m_Destroyed) Send(b, message);
        }
        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in Coroutines()) if (c.Ready(endOfFrame)) c.Step();
        }

        // Awake, OnEnable and OnDisable for every behaviour under go whose state no longer matches its activation.
        internal static void Sync(GameObject go)
        {
            // While any build is open, the Awake/OnEnable pass is queued until the outermost
            // EndBuild, so an object instantiated or added inside a scene build or another clone
            // is awoken later here than in Unity, where Instantiate and AddComponent run Awake
            // before they return.
            if (building > 0) { pendingSync.Add(go); return; }
            if (go.m_Destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (MonoBehaviour b in go.m_Components.OfType<MonoBehaviour>().ToArray())
            {
                if (b.m_Destroyed) continue;
                if (active && !b.m_Awoken) { b.m_Awoken = true; Send(b, "Awake"); active = go.activeInHierarchy; }
                bool on = active && b.m_Enabled && !b.m_Destroyed;
                if (on && !b.m_On) { b.m_On = true; Send(b, "OnEnable"); }
                else if (!on && b.m_On)
                {
                    b.m_On = false;
                    Send(b, "OnDisable");
                    if (!go.activeInHierarchy) b.StopAllCoroutines();
                }
            }
            foreach (Transform c in go.transform.m_Children.ToArray()) Sync(c.gameObject);
        }

        internal static void BeginBuild() { building++; }
        internal static void EndBuild()
        {
            if (--building > 0) return;
            building++;
            for (int i = 0; i < pendingFill.Count; i++) Fill(pendingFill[i]);
            pendingFill.Clear();
            building--;
            GameObject[] sync = pendingSync.Distinct().ToArray();
            pendingSync.Clear();
            foreach (GameObject g in sync) Sync(g);
        }

        internal static void Added(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null) live.Add(b);
            if (building > 0) pendingFill.Add(c); else Fill(c);
            Sync(c.m_GameObject);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.m_Destroyed) return;
            GameObject g = o as GameObject;
            if (g != null)
            {
                Transform[] all = g.GetComponentsInChildren<Transform>(true);
                bool wasActive = g.m_Active;
                g.m_Active = false;
                Sync(g);
                g.m_Active = wasActive;
                foreach (Transform t in all) foreach (Component c in t.gameObject.m_Components.ToArray()) Remove(c);
                foreach (Transform t in all) t.gameObject.m_Destroyed = true;
                if (g.transform.m_Parent != null) g.transform.m_Parent.m_Children.Remove(g.transform); else roots.Remove(g);
                return;
            }
            Component comp = o as Component;
            // Destroying a Transform is silently ignored here; Unity also refuses it, but logs an
            // error telling the caller to destroy the GameObject instead.
            if (comp is Transform) return;
            if (comp != null) { Remove(comp); comp.m_GameObject.m_Components.Remove(comp); }
            o.m_Destroyed = true;
        }
        static void Remove(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                if (b.m_On) { b.m_On = false; Send(b, "OnDisable"); }
                if (b.m_Awoken) Send(b, "OnDestroy");
                b.StopAllCoroutines();
                live.Remove(b);
            }
            c.m_Destroyed = true;
        }

        // ---- Instantiate: deep clone with serialized-field copy and reference remapping inside the tree ----
        internal static Object Clone(Object original, Transform parent, bool worldStays, object[] posRot)
        {
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            if (src == null) { Object copy = original.Copy(); copy.name = original.name + "(Clone)"; return copy; }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            BeginBuild();
            GameObject root = CloneTree(src, map);
            foreach (KeyValuePair<object, object> p in map.ToArray()) if (p.Key is Component) CopyFields(p.Key, p.Value, map, 0);
            root.m_Name = src.m_Name + "(Clone)";
            root.m_Scene = SceneManagement.SceneManager.active;
            roots.Add(root);
            if (parent != null) root.transform.SetParent(parent, worldStays);
            if (posRot != null) { root.transform.position = (Vector3)posRot[0]; root.transform.rotation = (Quaternion)posRot[1]; }
            pendingSync.Add(root);
            EndBuild();
            return (Object)map[original];
        }
        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject g = new GameObject(src.m_Name, (SceneManagement.SceneData)null);
            g.m_Active = src.m_Active;
            g.layer = src.layer;
            g.isPlaceholder = src.isPlaceholder;
            g.m_FillDepth = src.m_FillDepth;
            map[src] = g;
            foreach (Component c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                Component n = c is Transform ? g.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) { g.Attach(n); if (n is MonoBehaviour) live.Add((MonoBehaviour)n); }
                map[c] = n;
            }
            foreach (Transform child in src.transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                Transform t = CloneTree(child.gameObject, map).transform;
                t.m_Parent = g.transform;
                g.transform.m_Children.Add(t);
            }
            return g;
        }

        static readonly object NoCopy = new object();
        internal static bool IsEngine(Type t) { return t.Assembly == typeof(Object).Assembly; }
        static bool Serialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
        }
        // fields Instantiate copies: engine stand-ins keep all their state; game classes only their serialized fields
        static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] r;
            if (fields.TryGetValue(type, out r)) return r;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                if (t != typeof(Component) && t != typeof(MonoBehaviour)) foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsEngine(t) ? !(t == typeof(Transform) && f.FieldType != typeof(Vector3) && f.FieldType != typeof(Quaternion)) : Serialized(f)) list.Add(f);
            return fields[type] = list.ToArray();
        }
        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                object v = CopyValue(f.GetValue(src), map, depth);
                if (v != NoCopy) f.SetValue(dst, v);
            }
        }
        static bool IsSerializable(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsDefined(typeof(SerializableAttribute), false);
        }
        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            Type t = v.GetType();
            object m;
            if (v is Object) return map.TryGetValue(v, out m) ? m : v;
            if (t.IsValueType || v is string) return v;
            if (!IsSerializable(t) || depth > 8) return NoCopy;
            if (v is Array)
            {
                Array a = (Array)v, n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { object e = CopyValue(a.GetValue(i), map, depth + 1); if (e != NoCopy) n.SetValue(e, i); }
                return n;
            }
            if (v is IList)
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) { object c = CopyValue(e, map, depth + 1); n.Add(c == NoCopy ? null : c); }
                return n;
            }
            object inst = New(t);
            if (inst != null) CopyFields(v, inst, map, depth + 1);
            return inst ?? NoCopy;
        }
        static object New(Type t)
        {
            try { return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t); }
            catch (Exception) { return null; }
        }

        // ---- placeholders ----
        internal static GameObject Placeholder(string name, Transform parent)
        {
            GameObject g = new GameObject(name, parent == null ? SceneManagement.SceneManager.active : null);
            g.isPlaceholder = true;
            string path = name;
            for (Transform p = parent; p != null; p = p.m_Parent) path = p.name + "/" + path;
            g.m_Active = !SceneTable.IsInactive(path);
            if (parent != null)
            {
                g.m_FillDepth = parent.gameObject.m_FillDepth;
                g.transform.m_Parent = parent;
                parent.m_Children.Add(g.transform);
            }
            return g;
        }

        // serialized fields still null get what a scene would give them
        static void Fill(Component c)
        {
            // Unity leaves an unassigned serialized reference null; here components on placeholder
            // objects instead get invented values for null fields (and for empty collections that
            // the table gives a count): placeholder child objects, blank assets, filled arrays and
            // lists, and new serializable class instances.
            if (!c.m_GameObject.isPlaceholder || c is Transform) return;
            FillFields(c, c, 0);
        }
        static void FillFields(object target, Component owner, int nesting)
        {
            Type type = target.GetType();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f) && (f.GetValue(target) == null || (f.GetValue(target) as ICollection)?.Count == 0 && SceneTable.CountOf(type.Name + "." + f.Name, -1) > 0))
                    {
                        object v = Make(f.FieldType, f.Name, owner, type.Name + "." + f.Name, nesting, !IsEngine(t));
                        if (v != null) f.SetValue(target, v);
                    }
        }
        static object Make(Type t, string name, Component owner, string countKey, int nesting, bool lookup)
        {
            if (t == typeof(string)) return "";
            if (typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject))
            {
                Component placed = t == typeof(GameObject) || !lookup ? null : SceneManagement.SceneManager.Placed(t);
                // a game component that the table places in another scene is none of this one's; an engine one is the field's own
                if (placed != null || lookup && !IsEngine(t) && SceneTable.Places(t)) return placed;
                if (t.IsAbstract || t.IsInterface || owner.m_GameObject.m_FillDepth >= MaxFillDepth) return null;
                // a child of that name that the table declares (a prefab's content under the field's object) is the field's object
                Transform declared = owner.transform.m_Children.FirstOrDefault(c => c.name == name && !c.m_Destroyed);
                GameObject g = declared != null ? declared.gameObject : Placeholder(name, owner.transform);
                g.m_FillDepth = owner.m_GameObject.m_FillDepth + 1;
                return t == typeof(GameObject) ? g : (object)g.GetComponent(t);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                Object o = t.IsAbstract ? null : New(t) as Object;
                if (o != null) o.name = name;
                return o;
            }
            bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
            if (t.IsArray || list)
            {
                Type e = list ? t.GetGenericArguments()[0] : t.GetElementType();
                int n = SceneTable.CountOf(countKey, nesting > 0 ? 0 : DefaultCount);
                Array a = Array.CreateInstance(e, n);
                if (!e.IsValueType) for (int i = 0; i < n; i++) a.SetValue(Make(e, name + i, owner, countKey, nesting + 1, lookup), i);
                if (!list) return a;
                IList l = (IList)Activator.CreateInstance(t);
                foreach (object x in a) l.Add(x);
                return l;
            }
            if (t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && nesting < MaxNesting)
            {
                object inst = New(t);
                if (inst != null) FillFields(inst, owner, nesting + 1);
                return inst;
            }
            return null;
        }
    }
}
