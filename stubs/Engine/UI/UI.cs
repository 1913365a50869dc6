// Stand-in for UnityEngine.UI: graphics, selectables and layout components as plain state with their events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public bool raycastTarget = true;
        Material m_Material;
        /// <summary>
        /// With no material set, each graphic builds its own new Material here, while Unity hands
        /// back one shared default material.
        /// </summary>
        public Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform ?? GetComponent<RectTransform>(); } }
        /// <summary>
        /// Does nothing here, while Unity marks the graphic so its mesh is rebuilt.
        /// </summary>
        public virtual void SetVerticesDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public bool preserveAspect;
        float m_FillAmount = 1f;
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public void SetNativeSize()
        {
            // Uses the sprite's pixel size as it is, while Unity divides it by the sprite's pixels
            // per unit against the canvas's reference pixels per unit.
            if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public TextAnchor alignment;
        public int fontSize = 14;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Image image { get { return GetComponent<Image>(); } }
        /// <summary>
        /// Every CanvasGroup up to the root is checked, since this stub has no ignoreParentGroups,
        /// at which Unity stops climbing.
        /// </summary>
        public virtual bool IsInteractable() { return interactable && CanvasGroup.All(transform, g => g.interactable); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button clicks here, while Unity reacts only to the left button.
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        ToggleGroup m_Group;

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.toggles.Remove(this);
                m_Group = value;
                if (m_Group != null) { m_Group.toggles.Add(this); if (m_IsOn) m_Group.NotifyToggleOn(this); }
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
                {
                    if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                    {
                        m_IsOn = true;
                        m_Group.NotifyToggleOn(this);
                    }
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button flips the toggle here, while Unity takes only the left button.
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        internal List<Toggle> toggles = new List<Toggle>();
        internal void NotifyToggleOn(Toggle toggle)
        {
            // Unity throws when the toggle is not in the group; this stub does not check.
            foreach (var t in toggles.ToArray()) if (t != toggle) t.isOn = false;
        }
        internal bool AnyTogglesOn() { return toggles.Exists(t => t.isOn); }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, IntegerNumber }
        public enum LineType { SingleLine, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnValidateInput onValidateInput;
        public int characterLimit;
        public ContentType contentType;
        public LineType lineType;
        [SerializeField] string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set
            {
                // Unlike Unity, whose text setter passes each char through the content type or
                // onValidateInput, this setter only replaces null and cuts to the limit.
                value = value ?? "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }

        // A key press: the limit, the content type and onValidateInput decide whether the char goes in.
        internal void Append(char c)
        {
            if (characterLimit > 0 && m_Text.Length >= characterLimit) return;
            if (contentType == ContentType.IntegerNumber && !(char.IsDigit(c) || (c == '-' && m_Text.Length == 0))) return;
            if (lineType == LineType.SingleLine && (c == '\n' || c == '\r')) return;
            // Runs after the content-type check, while Unity calls onValidateInput instead of the
            // built-in content-type rule when one is set.
            if (onValidateInput != null) c = onValidateInput(m_Text, m_Text.Length, c);
            if (c == '\0') return;
            m_Text += c;
            onValueChanged.Invoke(m_Text);
        }

        internal void EndEdit() { onEndEdit.Invoke(m_Text); }

        /// <summary>
        /// Does nothing here, while Unity rebuilds the shown label at once.
        /// </summary>
        public void ForceLabelUpdate() { }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] float m_Value;
        public float value
        {
            get { return m_Value; }
            // No clamping to a min and max and no whole-number rounding, both of which Unity
            // applies, so any float is kept.
            set { if (m_Value == value) return; m_Value = value; onValueChanged.Invoke(value); }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        Vector2 m_Position = new Vector2(0, 1);
        public Vector2 normalizedPosition
        {
            get { return m_Position; }
            // Kept as a stored value, while Unity derives it from the content and viewport rects
            // and moves the content when it is set.
            set { if (m_Position == value) return; m_Position = value; onValueChanged.Invoke(value); }
        }
        public float horizontalNormalizedPosition { get { return m_Position.x; } set { normalizedPosition = new Vector2(value, m_Position.y); } }
        public float verticalNormalizedPosition { get { return m_Position.y; } set { normalizedPosition = new Vector2(m_Position.x, value); } }
    }

    public class Mask : UIBehaviour { }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth = -1;
        public float preferredHeight = -1;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth = true, childControlHeight = true, childForceExpandWidth = true, childForceExpandHeight = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount }
        public Vector2 cellSize = new Vector2(100, 100);
        public Constraint constraint;
        public int constraintCount = 2;
    }

    public class ContentSizeFitter : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Both calls do nothing here, while Unity recalculates or schedules the layout.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public class VertexHelper
    {
        internal List<UIVertex> verts = new List<UIVertex>();
        public int currentVertCount { get { return verts.Count; } }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { verts[i] = vertex; }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public Graphic graphic { get { return GetComponent<Graphic>(); } }
        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        /// <summary>
        /// Leaves the mesh as it is, while Unity's Shadow adds an offset copy of the vertices in
        /// effectColor.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh) { }
    }

    public class Outline : Shadow { }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    public class RectOffset
    {
        public int top, bottom;
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        // Root canvases draw by sortingOrder, then in hierarchy order.
        public int renderOrder
        {
            get
            {
                var list = new List<Canvas>();
                foreach (var root in EngineLoop.Roots())
                    foreach (var c in root.GetComponents<Component>()) if (c is Canvas canvas) list.Add(canvas);
                list = list.OrderBy(c => c.sortingOrder).ToList();
                return Math.Max(0, list.IndexOf(this));
            }
        }
        public Camera worldCamera { get; set; }
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        // Whether every enabled CanvasGroup on t and its parents allows what f asks.
        internal static bool All(Transform t, Func<CanvasGroup, bool> f)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>()) if (g.enabled && !f(g)) return false;
            return true;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Ignores cam and drops z, while Unity projects the point through a given camera.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return new Vector2(worldPoint.x, worldPoint.y); }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            var r = rect.rect;
            var p = rect.position;
            // Ignores rotation and scale, while Unity tests the point on the rect's own plane.
            return screenPoint.x >= p.x + r.xMin && screenPoint.x <= p.x + r.xMax && screenPoint.y >= p.y + r.yMin && screenPoint.y <= p.y + r.yMax;
        }
    }

    // Anything that shows itself on the console screen (plug-in stand-ins such as a web view implement it).
    public interface IConsoleView
    {
        string ConsoleText { get; }
    }
}
