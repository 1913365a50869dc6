// Stand-in for Unity's Resources: files under the build output's Resources/ folder, else placeholder prefabs or blank assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A path with no matching file still gives an object here: a placeholder GameObject built from
    /// the scene table for GameObject, Component or plain Object requests, or a blank new instance
    /// of any other concrete type, where Unity's Resources.Load returns null.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] texts = { ".txt", ".json", ".bytes", ".csv", ".xml" }, images = { ".png", ".jpg" };

        static readonly string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        static string FileFor(string path, Type type)
        {
            string dir = Path.Combine(folder, Path.GetDirectoryName(path) ?? ""), leaf = Path.GetFileName(path);
            return Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == leaf && FromFile(f, type, true) != null) : null;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            Object o;
            bool prefabType = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            string key = (prefabType ? "" : type.FullName) + ":" + path;
            if (!cache.TryGetValue(key, out o) || !o)
            {
                string file = FileFor(path, type);
                if (file != null) return cache[type.FullName + ":" + path] = FromFile(file, type, false);
                if (prefabType)
                {
                    GameObject g = new GameObject(Path.GetFileName(path), (SceneManagement.SceneData)null) { isPlaceholder = true };
                    Runtime.BeginBuild();
                    foreach (KeyValuePair<string, Type[]> e in SceneTable.Entries(path) ?? new List<KeyValuePair<string, Type[]>>())
                    {
                        GameObject t = e.Key == "" ? g : g.transform.Find(e.Key).gameObject;
                        foreach (Type c in e.Value) if (t.Find(c) == null) t.AddComponent(c);
                    }
                    SceneTable.Setup(path, g);
                    Runtime.EndBuild();
                    o = g;
                }
                else if (!type.IsAbstract)
                {
                    o = (Object)Activator.CreateInstance(type, true);
                    o.name = Path.GetFileName(path);
                }
                cache[key] = o;
            }
            GameObject prefab = o as GameObject;
            return prefab != null && typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : o;
        }

        // a folder gives its files; a missing one gives blank assets for the indices that callers use
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(folder, path);
            if (Directory.Exists(dir)) return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(f => FromFile(f, typeof(T), false) as T).Where(a => a != null).ToArray();
            if (FileFor(path, typeof(T)) != null) return new[] { Load<T>(path) };
            // A path that is neither a folder nor a file gives DefaultCount (12) blank new assets
            // here, where Unity's Resources.LoadAll returns an empty array.
            return Enumerable.Range(0, Runtime.DefaultCount).Select(i => (T)Activator.CreateInstance(typeof(T), true)).ToArray();
        }

        // text -> TextAsset, image -> Texture2D or Sprite; null when the file's kind does not give the asked type
        static Object FromFile(string file, Type type, bool probe)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Object o = null;
            if (texts.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset))) o = probe ? new Object() : new TextAsset(File.ReadAllText(file));
            else if (images.Contains(ext) && (type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite)))
            {
                if (probe) return new Object();
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file));
                o = type == typeof(Sprite) ? (Object)Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
                tex.name = Path.GetFileNameWithoutExtension(file);
            }
            if (o != null) o.name = Path.GetFileNameWithoutExtension(file);
            return o;
        }
    }
}
