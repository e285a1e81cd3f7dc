// Stand-in for UnityEngine.UI: Graphic, MaskableGraphic, Image, VertexHelper, mesh effects (BaseMeshEffect,
// Shadow, Outline) and the Selectable controls (Button, Toggle, Slider, Scrollbar) plus ScrollRect:
// stored values and real listener calls, no rendering.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    internal static class UiParts
    {
        /// <summary>A placeholder control (design: placeholders stand in for scene data) gets the part its prefab would hold.</summary>
        internal static T Part<T>(Component owner, ref T part, string name) where T : Component
            => Part<T, T>(owner, ref part, name);

        internal static T Part<T, TAdded>(Component owner, ref T part, string name) where T : Component where TAdded : T
        {
            if (part == null && owner.gameObject != null && owner.gameObject.isPlaceholder)
            {
                var go = new GameObject(name) { isPlaceholder = true };
                go.transform.SetParent(owner.transform, false);
                part = go.GetComponent<T>() ?? go.AddComponent<TAdded>();
            }
            return part;
        }
    }

    public abstract class Graphic : UIBehaviour
    {
        private Color graphicColor = Color.white;

        public virtual Color color
        {
            get => graphicColor;
            set
            {
                if (graphicColor == value) return;
                graphicColor = value;
                SetVerticesDirty();
            }
        }

        public bool raycastTarget { get; set; } = true;

        public virtual Material material { get; set; }

        public virtual Material materialForRendering => material;

        public RectTransform rectTransform => transform as RectTransform;

        public Canvas canvas => GetComponentInParent<Canvas>();

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var renderer = GetComponent<CanvasRenderer>();
                return renderer != null ? renderer : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        /// <summary>Nothing is drawn, so there is no mesh or material to rebuild.</summary>
        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// The rect is returned as it is, unlike Unity, which rounds it to whole pixels when the
        /// canvas is pixel perfect.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform.rect;

        /// <summary>
        /// The mesh is only cleared, unlike Unity's default, which fills the pixel-adjusted rect
        /// with four vertices and two triangles in the graphic's colour.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public bool preserveAspect { get; set; }
    }

    /// <summary>Real vertex and index lists, as the mesh code of a Graphic builds them.</summary>
    public class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        /// <summary>
        /// The uv0 argument is ignored, so the stored vertex keeps its default uv0, unlike Unity,
        /// which stores it.
        /// </summary>
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
            => vertices.Add(new UIVertex { position = position, color = color });

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = vertices[i];

        public void SetUIVertex(UIVertex vertex, int i) => vertices[i] = vertex;

        /// <summary>One vertex per triangle corner, in index order.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var index in indices) stream.Add(vertices[index]);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            foreach (var vertex in verts)
            {
                indices.Add(vertices.Count);
                vertices.Add(vertex);
            }
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);

        /// <summary>The shadow copies only matter for drawing, which does not happen here.</summary>
        public override void ModifyMesh(VertexHelper vh)
        {
        }
    }

    public class Outline : Shadow
    {
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float fadeDuration;

        internal static ColorBlock Default => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            fadeDuration = 0.1f
        };
    }

    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.Default;
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public Graphic targetGraphic { get; set; }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        internal bool Clickable(PointerEventData eventData)
            => eventData.button == PointerEventData.InputButton.Left && IsActive() && interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Clickable(eventData)) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on;

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        /// <summary>Setting a new value raises onValueChanged.</summary>
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => on = value;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Clickable(eventData)) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        private float min, max = 1f, current;
        private bool whole;
        private RectTransform fill;

        public RectTransform fillRect => UiParts.Part(this, ref fill, "Fill");

        /// <summary>
        /// This is a setter only, unlike Unity's Slider, which can also read the value back.
        /// </summary>
        public float minValue
        {
            set
            {
                min = value;
                Set(current);
            }
        }

        public float maxValue
        {
            set
            {
                max = value;
                Set(current);
            }
        }

        public bool wholeNumbers
        {
            set
            {
                whole = value;
                Set(current);
            }
        }

        /// <summary>Clamped to minValue..maxValue (rounded with wholeNumbers).</summary>
        public float value
        {
            get => current;
            set => Set(value);
        }

        /// <summary>
        /// Nothing is raised here, because this Slider has no onValueChanged, unlike Unity's, which
        /// fires whenever the value changes.
        /// </summary>
        private void Set(float input)
        {
            current = Mathf.Clamp(input, min, max);
            if (whole) current = Mathf.Round(current);
        }
    }

    /// <summary>Nothing drags it here, so its onValueChanged is never raised.</summary>
    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float>
        {
        }

        public ScrollEvent onValueChanged { get; } = new ScrollEvent();

        /// <summary>
        /// The value is dropped and the scrollbar has no value property, unlike Unity, which stores
        /// the value and moves the handle.
        /// </summary>
        public void SetValueWithoutNotify(float input)
        {
        }
    }

    /// <summary>
    /// Keeps the normalized positions as stored values (raising onValueChanged on a change); a drag
    /// moves the content by the pointer's movement along the enabled axes.
    /// </summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private RectTransform contentRect, viewportRect;
        private Vector2 position = new Vector2(0f, 1f);
        private Vector2 dragStartPointer, dragStartContent;
        private bool dragging;

        public RectTransform content => UiParts.Part(this, ref contentRect, "Content");

        public RectTransform viewport => UiParts.Part(this, ref viewportRect, "Viewport");

        public Scrollbar verticalScrollbar { get; set; }
        /// <summary>
        /// This is fixed to true, unlike Unity, where horizontal scrolling can be switched off.
        /// </summary>
        public bool horizontal { get; } = true;
        public bool vertical { get; set; } = true;
        public bool inertia { get; } = true;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; } = new ScrollRectEvent();

        public float verticalNormalizedPosition
        {
            get => position.y;
            set
            {
                if (position.y == value) return;
                // Only the stored number changes, unlike Unity, which moves the content to match
                // and raises onValueChanged from its late update.
                position = new Vector2(position.x, value);
                onValueChanged.Invoke(position);
            }
        }

        public void StopMovement() => velocity = Vector2.zero;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            dragStartPointer = eventData.position;
            dragStartContent = content.anchoredPosition;
            velocity = Vector2.zero;
            dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            var delta = eventData.position - dragStartPointer;
            if (!horizontal) delta.x = 0f;
            if (!vertical) delta.y = 0f;
            // The move is not clamped and has no elasticity, and it leaves the normalized position
            // and onValueChanged untouched, unlike Unity's drag.
            content.anchoredPosition = dragStartContent + delta;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) dragging = false;
        }

        protected override void OnDisable()
        {
            dragging = false;
            velocity = Vector2.zero;
            base.OnDisable();
        }
    }
}
