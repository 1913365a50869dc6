// Stand-in for Unity's rendering, physics 2D and audio components: Camera, Renderer (isVisible against the
// cameras' view), SpriteRenderer, SpriteMask, colliders, Physics2D.Raycast (point test), LayerMask,
// ParticleSystem (inert) and AudioSource (plays for its clip's length in simulated time).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class Scene3D
    {
        internal static IEnumerable<T> All<T>() { return EngineLoop.Roots().SelectMany(r => r.GetComponentsInChildren<T>()); }

        // World-space box of a unit shape (size) placed at the transform, rotation ignored.
        internal static Bounds World(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 s = t.lossyScale;
            Vector3 c = Vector3.Scale(s, center), z = Vector3.Scale(s, size);
            return new Bounds(t.position + c, new Vector3(Math.Abs(z.x), Math.Abs(z.y), Math.Abs(z.z)));
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public bool orthographic;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public int scaledPixelWidth { get { return (int)(Screen.width * rect.width); } }
        public int scaledPixelHeight { get { return (int)(Screen.height * rect.height); } }

        // The first active camera named "Main Camera", else the first active one; one is made when there is none.
        public static Camera main
        {
            get
            {
                Camera[] all = Scene3D.All<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
                return all.FirstOrDefault(c => c.name == "Main Camera") ?? all.FirstOrDefault() ?? new GameObject("Main Camera").AddComponent<Camera>();
            }
        }

        // Looking along +z without rotation: does the box overlap the view at its depth?
        internal bool Sees(Bounds b)
        {
            Vector3 p = transform.position;
            float half = orthographicSize;
            if (!orthographic)
            {
                float depth = b.max.z - p.z;
                if (depth < nearClipPlane) return false;
                half = depth * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            }
            float halfW = half * scaledPixelWidth / Math.Max(1, scaledPixelHeight);
            return b.max.x > p.x - halfW && b.min.x < p.x + halfW && b.max.y > p.y - half && b.min.y < p.y + half;
        }
    }

    public class Renderer : Component
    {
        Material m_Material;
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }
        public virtual Bounds bounds { get { return Scene3D.World(transform, Vector3.zero, Vector3.one); } }
        public bool isVisible
        {
            get { return enabled && gameObject.activeInHierarchy && Scene3D.All<Camera>().Any(c => c.isActiveAndEnabled && c.Sees(bounds)); }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; }
        public override Bounds bounds
        {
            get { return sprite == null ? new Bounds(transform.position, Vector3.zero) : Scene3D.World(transform, sprite.bounds.center, sprite.bounds.size); }
        }
    }

    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class ParticleSystem : Component { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshCollider : Collider { }

    public class Collider2D : Behaviour
    {
        // The shape's world box: the sprite's rectangle on a sprite object, else a unit square.
        internal virtual Bounds Shape()
        {
            SpriteRenderer sr = gameObject.GetComponents<SpriteRenderer>().FirstOrDefault();
            return sr != null && sr.sprite != null ? sr.bounds : Scene3D.World(transform, Vector3.zero, Vector3.one);
        }
        internal virtual bool Contains(Vector2 p) { Bounds b = Shape(); return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y; }
    }

    public class PolygonCollider2D : Collider2D { }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override bool Contains(Vector2 p)
        {
            Vector3 s = transform.lossyScale;
            return ((Vector2)transform.position - p).magnitude <= radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        // A ray along z from origin (a zero 2D direction, as the game casts it): the nearest collider
        // on a layer in layerMask whose shape holds the point.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Collider2D hit = Scene3D.All<Collider2D>().Where(c => c.isActiveAndEnabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Contains(origin))
                .OrderBy(c => c.transform.position.z).FirstOrDefault();
            return new RaycastHit2D { collider = hit };
        }
    }

    [Serializable]
    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }

        // Built-in layers, then the project's own layers numbered from 8 in the order the code names them.
        public static int NameToLayer(string layerName)
        {
            int i = names.IndexOf(layerName);
            if (i < 0 && names.Count < 32 && !string.IsNullOrEmpty(layerName)) { names.Add(layerName); i = names.Count - 1; }
            return i;
        }
    }

    public class AudioSource : Behaviour
    {
        float m_Start = float.NegativeInfinity, m_Offset;
        float m_Length;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        float Elapsed { get { return Time.unscaledTime - m_Start + m_Offset; } }
        public bool isPlaying { get { return m_Length > 0f && (loop || Elapsed < m_Length); } }
        public float time
        {
            get { return isPlaying && clip != null && clip.length > 0f ? Elapsed % clip.length : m_Offset; }
            set { m_Offset = value; if (isPlaying) m_Start = Time.unscaledTime; }
        }

        public void Play()
        {
            m_Offset = isPlaying ? 0f : m_Offset;
            m_Start = Time.unscaledTime;
            m_Length = clip != null ? clip.length : 0f;
            Console.WriteLine("[Audio] Play " + (clip != null ? clip.name : "(none)") + (loop ? " (loop)" : ""));
        }
        public void PlayOneShot(AudioClip c)
        {
            Console.WriteLine("[Audio] PlayOneShot " + (c != null ? c.name : "(none)"));
        }
        public void Stop() { m_Length = 0f; m_Offset = 0f; }
    }
}
