using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    // The engine stand-in keeps one world per process: every test that runs frames shares this collection.
    [Collection("Engine")]
    public class EngineRuntimeTests
    {
        public class Probe : MonoBehaviour
        {
            public List<string> log = new List<string>();
            void Awake() { log.Add("Awake"); }
            void OnEnable() { log.Add("OnEnable"); }
            void Start() { log.Add("Start"); }
            void Update() { log.Add("Update"); }
            void LateUpdate() { log.Add("LateUpdate"); }
            void OnDisable() { log.Add("OnDisable"); }
            void OnDestroy() { log.Add("OnDestroy"); }
        }

        public class Holder : MonoBehaviour
        {
            public Probe probe;
            public Transform[] slots;
            public Sprite icon;
            public string label;
            [SerializeField] GameObject panel;
            public Transform outside;
            int secret;
            public bool sawProbeInAwake;
            public GameObject Panel { get { return panel; } }
            public int Secret { get { return secret; } set { secret = value; } }
            void Awake() { sawProbeInAwake = probe != null; }
        }

        [Fact]
        public void LifeCycleRunsInOrderAndDestroyedObjectsCompareNull()
        {
            GameObject go = new GameObject("probe");
            Probe p = go.AddComponent<Probe>();
            Assert.Equal(new[] { "Awake", "OnEnable" }, p.log);
            EngineLoop.Frame();
            Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update", "LateUpdate" }, p.log);
            go.SetActive(false);
            EngineLoop.Frame();
            Assert.Equal("OnDisable", p.log[p.log.Count - 1]);
            Object.Destroy(go);
            Assert.True(go != null);
            EngineLoop.Frame();
            Assert.True(go == null && p == null && !p);
            Assert.Equal("OnDestroy", p.log[p.log.Count - 1]);
        }

        IEnumerator Routine(List<string> log)
        {
            log.Add("begin");
            yield return null;
            log.Add("frame");
            yield return Inner(log);
            yield return new WaitForSeconds(0.5f);
            log.Add("waited");
            yield return new WaitForSeconds(10f);
            log.Add("never");
        }
        IEnumerator Inner(List<string> log)
        {
            yield return new WaitForEndOfFrame();
            log.Add("inner");
        }

        [Fact]
        public void CoroutinesWaitAndStopWithTheirObject()
        {
            GameObject go = new GameObject("runner");
            List<string> log = new List<string>();
            go.AddComponent<Probe>().StartCoroutine(Routine(log));
            Assert.Equal(new[] { "begin" }, log);
            EngineLoop.Frame();
            Assert.Equal(new[] { "begin", "frame", "inner" }, log);
            for (int i = 0; i < 10; i++) EngineLoop.Frame();
            Assert.Equal(3, log.Count);
            EngineLoop.RunUntilIdle(10);
            Assert.Equal("waited", log[3]);
            Assert.True(EngineLoop.Pending);
            go.SetActive(false);
            Assert.False(EngineLoop.Pending);
        }

        [Fact]
        public void SceneLoadBuildsTableThenFillsFieldsThenAwakes()
        {
            SceneTable.Add("RtA", "Canvas", typeof(Probe));
            SceneTable.Add("RtA", "Canvas/Header", typeof(Holder));
            SceneTable.Count("RtA", "Holder.slots", 3);
            GameObject kept = new GameObject("kept");
            Object.DontDestroyOnLoad(kept);
            GameObject dropped = new GameObject("dropped");
            string loaded = null;
            SceneManager.sceneLoaded += (s, m) => loaded = s.name;
            SceneManager.LoadScene("RtA");
            EngineLoop.Frame();

            Assert.Equal("RtA", SceneManager.GetActiveScene().name);
            Assert.Equal("RtA", loaded);
            Assert.True(kept != null && dropped == null);
            Holder h = GameObject.Find("Canvas/Header").GetComponent<Holder>();
            Assert.True(h.sawProbeInAwake);
            Assert.Same(GameObject.Find("Canvas").GetComponent<Probe>(), h.probe);
            Assert.Equal(3, h.slots.Length);
            Assert.Same(h.transform, h.slots[2].parent);
            Assert.Equal("", h.label);
            Assert.NotNull(h.icon);
            Assert.Equal("panel", h.Panel.name);
            Assert.Equal("Deep", GameObject.Find("Canvas/Header/New/Deep").name);
            Assert.Null(GameObject.Find("Nowhere/Deep"));
        }

        [Fact]
        public void InstantiateClonesPlaceholderPrefabAndRemapsInsideTheTree()
        {
            GameObject prefab = Resources.Load<GameObject>("Common/Prefabs/RuntimeTestPrefab");
            Holder template = prefab.GetComponent<Holder>();
            Probe probe = prefab.GetComponent<Probe>();
            GameObject other = new GameObject("other");
            template.outside = other.transform;
            template.Secret = 7;
            Assert.Same(prefab, Resources.Load("Common/Prefabs/RuntimeTestPrefab"));
            Assert.False(prefab.activeInHierarchy);

            Holder copy = Object.Instantiate(template, other.transform);
            Assert.Equal("RuntimeTestPrefab(Clone)", copy.name);
            Assert.Same(other.transform, copy.transform.parent);
            Assert.Same(copy.transform.Find("panel").gameObject, copy.Panel);
            Assert.NotSame(template.Panel, copy.Panel);
            Assert.Same(other.transform, copy.outside);
            Assert.Same(template.icon, copy.icon);
            Assert.Equal(0, copy.Secret);
            Assert.Empty(probe.log);
            Assert.Equal(new[] { "Awake", "OnEnable" }, copy.GetComponent<Probe>().log);
            Assert.Contains("Sub", Resources.Load<TextAsset>("Sub").name);
        }
    }
}
