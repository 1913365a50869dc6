// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Object
    {
        static int nextId;
        internal bool m_Destroyed;
        internal string m_Name = "";
        int m_Id = System.Threading.Interlocked.Increment(ref nextId);

        public string name
        {
            get { Component c = this as Component; return c != null && (object)c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name; }
            set { Component c = this as Component; if (c != null && (object)c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value; }
        }
        public int GetInstanceID() { return m_Id; }
        internal Object Copy() { Object o = (Object)MemberwiseClone(); o.m_Id = System.Threading.Interlocked.Increment(ref nextId); return o; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && m_Destroyed; }
        public override int GetHashCode() { return m_Id; }

        static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
        public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static Object Instantiate(Object original) { return Runtime.Clone(original, null, false, null); }
        public static Object Instantiate(Object original, Transform parent) { return Runtime.Clone(original, parent, false, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Runtime.Clone(original, parent, instantiateInWorldSpace, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Runtime.Clone(original, null, false, new object[] { position, rotation }); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Runtime.Clone(original, parent, false, new object[] { position, rotation }); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Runtime.Clone(original, null, false, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Runtime.Clone(original, parent, false, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Runtime.Clone(original, parent, worldPositionStays, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Runtime.Clone(original, null, false, new object[] { position, rotation }); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Runtime.Clone(original, parent, false, new object[] { position, rotation }); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Runtime.destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Runtime.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_Scene = SceneManagement.SceneManager.ddol;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;
        internal SceneManagement.SceneData m_Scene;   // roots: the scene they belong to; null = asset (prefab template)
        internal int m_FillDepth;
        internal bool m_Table;   // built by the scene table, which names its game components exactly
        public bool isPlaceholder;
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components) : this(name, SceneManagement.SceneManager.active)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, SceneManagement.SceneData scene)
        {
            m_Name = name;
            m_Scene = scene;
            // Every game object gets a RectTransform here, where new GameObject() in Unity gets a
            // plain Transform, so a lookup for RectTransform finds one on every object.
            Attach(new RectTransform());
            if (scene != null) Runtime.roots.Add(this);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public bool activeSelf { get { return m_Active; } }
        public bool activeInHierarchy
        {
            get { Transform p = transform.m_Parent; return m_Active && !m_Destroyed && (p == null ? m_Scene != null : p.gameObject.activeInHierarchy); }
        }
        public SceneManagement.Scene scene { get { return new SceneManagement.Scene(transform.root.gameObject.m_Scene); } }
        public GameObject gameObject { get { return this; } }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            Runtime.Sync(this);
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1 })
                    if (req != null && Find(req) == null && !req.IsAbstract) AddComponent(req);
            // a component with no parameterless constructor is made without one (as Unity does); the engine's part is still set up
            ConstructorInfo ctor = null;
            for (Type e = type; ctor == null; e = e.BaseType) ctor = e.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            Component c = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            ctor.Invoke(c, null);
            Attach(c);
            Runtime.Added(c);
            return c;
        }

        internal Component Find(Type type)
        {
            foreach (Component c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            Component c = Find(type);
            // Unlike Unity, whose GetComponent never adds a component, a placeholder object
            // creates a missing component on demand when Runtime.Concrete accepts the type; on
            // objects built by the scene table this happens only when Runtime.IsEngine accepts it
            // too, as that table names its game components itself.
            if (c == null && isPlaceholder && Runtime.Concrete(type) && !m_Destroyed && !(m_Table && !Runtime.IsEngine(type)))
                c = AddComponent(type);
            return c;
        }
        public T[] GetComponents<T>() { return m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            if (includeInactive || activeInHierarchy || transform.root.gameObject.m_Scene == null) Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.m_Active) return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.m_Children.ToArray()) Collect(child.gameObject, includeInactive, list);
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            List<GameObject> roots = EngineLoop.Roots().ToList();
            IEnumerable<GameObject> all = roots.SelectMany(r => r.GetComponentsInChildren<Transform>().Select(t => t.gameObject));
            if (parts.Length == 1) return all.FirstOrDefault(g => g.name == name);
            GameObject first = roots.FirstOrDefault(g => g.name == parts[0] && g.activeInHierarchy) ?? (name.StartsWith("/") ? null : all.FirstOrDefault(g => g.name == parts[0]));
            if (first == null) return null;
            Transform found = first.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
            return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
        }
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            // Always tries MeshFilter, MeshRenderer and MeshCollider, adding each only if this
            // assembly defines it, while Unity picks the collider by shape, such as a
            // SphereCollider for a sphere or a BoxCollider for a cube.
            foreach (string n in new[] { "MeshFilter", "MeshRenderer", "MeshCollider" })
            {
                Type t = typeof(GameObject).Assembly.GetType("UnityEngine." + n);
                if (t != null) go.AddComponent(t);
            }
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get { return m_Enabled; }
            set { if (m_Enabled == value) return; m_Enabled = value; if (m_GameObject != null) Runtime.Sync(m_GameObject); }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_On, m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine);
            m_Coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in m_Coroutines.ToArray()) if (co.m_Stack.Count > 0 && co.m_Stack[0] == routine) co.Stop();
        }
        public void StopAllCoroutines() { foreach (Coroutine co in m_Coroutines.ToArray()) co.Stop(); }

        public static void print(object message) { Debug.Log(message); }
    }
}
