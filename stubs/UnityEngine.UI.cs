// Stand-in for Unity's UI package (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems), not
// Unity's: components hold the values set on them; there is no layout engine, no rendering and no input
// module. A click reaches a handler through OnPointerClick, which a button turns into onClick.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    /// <summary>
    /// UnityEvent calls a snapshot of its listener list, so a handler may add or remove listeners
    /// during Invoke; the layout and scroll classes only hold their fields, and their layout
    /// methods have empty bodies.
    /// </summary>
    public delegate void UnityAction();

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (var listener in listeners.ToList())
                listener();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture2D texture;
    }

    public class RectMask2D : MonoBehaviour { }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
    }

    public struct Navigation
    {
        public enum Mode { None }

        public Mode mode;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors;
        public Graphic targetGraphic;
        public Navigation navigation;

        /// <summary>There is no keyboard focus in this host; selecting does nothing.</summary>
        public void Select() { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>
        /// Unity also ignores any pointer button but the left one and checks CanvasGroups above the
        /// button for interaction; this stub looks only at the button's own active, enabled and
        /// interactable state.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
                onClick.Invoke();
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { BottomToTop }

        public Direction direction;
        public RectTransform handleRect;
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Elastic, Clamped }

        public enum ScrollbarVisibility { Permanent, AutoHideAndExpandViewport }

        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType;
        public float scrollSensitivity, verticalScrollbarSpacing;
        public RectTransform viewport, content;
        public Scrollbar verticalScrollbar;
        public ScrollbarVisibility verticalScrollbarVisibility;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }

        public FitMode verticalFit;
    }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout;
        public float minWidth = -1f, minHeight = -1f, preferredWidth = -1f, preferredHeight = -1f, flexibleWidth = -1f, flexibleHeight = -1f;
    }

    public static class LayoutUtility
    {
        /// <summary>
        /// Only a LayoutElement is read, so with its values unset this gives -1 where Unity gives
        /// 0, and layout groups, which Unity also asks, are not consulted.
        /// </summary>
        public static float GetPreferredHeight(RectTransform rect) =>
            rect.TryGetComponent<LayoutElement>(out var element) ? Mathf.Max(element.minHeight, element.preferredHeight) : 0f;
    }

    /// <summary>Holds its settings; nothing here runs a layout pass.</summary>
    public abstract class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;

        protected RectTransform rectTransform => (RectTransform)transform;

        protected List<RectTransform> rectChildren =>
            transform.Cast<Transform>().OfType<RectTransform>()
                .Where(child => child.gameObject.activeInHierarchy && !(child.TryGetComponent<LayoutElement>(out var e) && e.ignoreLayout))
                .ToList();

        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis) { }
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth, childControlHeight, childForceExpandWidth = true, childForceExpandHeight = true;
        public bool childScaleWidth, childScaleHeight, reverseArrangement;

        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft }

        public enum Axis { Horizontal }

        public enum Constraint { Flexible, FixedColumnCount }

        public Vector2 cellSize = new Vector2(100f, 100f);
        public Corner startCorner;
        public Axis startAxis;
        public Constraint constraint;
        public int constraintCount = 2;

        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }
}
