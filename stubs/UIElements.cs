// A stand-in of the Unity engine's UI Toolkit, not Unity itself: elements keep their tree, styles
// and callbacks, and dispatch the events the host sends; nothing is laid out or drawn, the host
// sets each element's layout.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in T>(T evt);

    public class EventBase { }
    /// <summary>
    /// Unlike Unity's GeometryChangedEvent, this one carries no old or new rectangle.
    /// </summary>
    public sealed class GeometryChangedEvent : EventBase { }
    public sealed class PointerEnterEvent : EventBase { }
    public sealed class ClickEvent : EventBase { }

    public sealed class ChangeEvent<T> : EventBase
    {
        public T newValue { get; init; }
    }

    public interface IPanel
    {
        VisualElement visualTree { get; }
    }

    sealed class Panel : IPanel
    {
        public Panel(VisualElement root) => visualTree = root;
        public VisualElement visualTree { get; }
    }

    public class VisualElement
    {
        readonly List<VisualElement> children = new();
        readonly List<(Type type, Delegate callback, Action<EventBase> invoke)> callbacks = new();
        readonly List<string> classes = new();
        Rect box = new(float.NaN, float.NaN, float.NaN, float.NaN);
        internal IPanel rootOf;

        public string name { get; set; }
        public PickingMode pickingMode { get; set; }
        public InlineStyle style { get; } = new();
        public List<StyleSheet> styleSheets { get; } = new();
        public VisualElement parent { get; private set; }
        public IPanel panel => parent?.panel ?? rootOf;
        public int childCount => children.Count;
        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (parent?.enabledInHierarchy ?? true);

        /// <summary>NaN until the host, as the layout engine, sets it; setting it sends GeometryChangedEvent.</summary>
        public Rect layout
        {
            get => box;
            // In Unity, layout is read-only and computed by the layout engine. Here the host
            // assigns it, and every assignment sends GeometryChangedEvent, even one that repeats
            // the same rectangle.
            set { box = value; SendEvent(new GeometryChangedEvent()); }
        }

        public Rect contentRect => new(0, 0, box.width - style.paddingLeft.value.value - style.paddingRight.value.value,
            box.height - style.paddingTop.value.value - style.paddingBottom.value.value);

        public void Add(VisualElement child)
        {
            child.RemoveFromHierarchy();
            child.parent = this;
            children.Add(child);
        }

        public void Clear()
        {
            children.ForEach(child => child.parent = null);
            children.Clear();
        }

        public void RemoveFromHierarchy()
        {
            parent?.children.Remove(this);
            parent = null;
        }

        public IEnumerable<VisualElement> Children() => children;
        public void SetEnabled(bool value) => enabledSelf = value;
        public void AddToClassList(string className) => classes.Add(className);

        public void StretchToParentSize()
        {
            style.position = Position.Absolute;
            style.left = style.top = style.right = style.bottom = 0;
        }

        public void RegisterCallback<T>(EventCallback<T> callback) where T : EventBase =>
            callbacks.Add((typeof(T), callback, evt => callback((T)evt)));

        public void UnregisterCallback<T>(EventCallback<T> callback) where T : EventBase =>
            callbacks.RemoveAll(c => c.type == typeof(T) && c.callback.Equals(callback));

        /// <summary>Runs the callbacks registered for the event's type, none while this or a parent is disabled.</summary>
        public void SendEvent(EventBase evt)
        {
            if (!enabledInHierarchy) return;
            // Only this element's own callbacks run. Unlike Unity, the event neither trickles down
            // from the element's parents nor bubbles up to them.
            foreach (var c in callbacks.Where(c => c.type == evt.GetType()).ToList()) c.invoke(evt);
        }

        /// <summary>The first element, this one or below it, of type T and with that name if one is given.</summary>
        public T Q<T>(string name = null) where T : VisualElement =>
            this is T match && (name == null || this.name == name) ? match : children.Select(c => c.Q<T>(name)).FirstOrDefault(e => e != null);
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; }
    }

    public class Label : TextElement
    {
        public Label(string text = "") => this.text = text;
    }

    public class Button : TextElement
    {
        public event Action clicked;

        public Button(Action clickEvent = null)
        {
            clicked += clickEvent;
            RegisterCallback<ClickEvent>(_ => clicked?.Invoke());
        }
    }

    public abstract class BaseField<T> : VisualElement
    {
        T current;
        public string label { get; }
        protected BaseField(string label) => this.label = label;

        /// <summary>A new value sends ChangeEvent; the same value sends nothing.</summary>
        public virtual T value
        {
            get => current;
            set
            {
                if (EqualityComparer<T>.Default.Equals(current, value)) return;
                current = value;
                SendEvent(new ChangeEvent<T> { newValue = value });
            }
        }

        public void RegisterValueChangedCallback(EventCallback<ChangeEvent<T>> callback) => RegisterCallback(callback);
    }

    public class Slider : BaseField<float>
    {
        public float lowValue { get; }
        public float highValue { get; }

        public Slider(string label, float start = 0f, float end = 10f) : base(label)
        {
            lowValue = start;
            highValue = end;
        }

        public override float value { get => base.value; set => base.value = Mathf.Clamp(value, lowValue, highValue); }
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle(string label) : base(label) { }
    }

    public sealed class UIDocument : MonoBehaviour
    {
        public UIDocument() => rootVisualElement.rootOf = new Panel(rootVisualElement);
        public VisualElement rootVisualElement { get; } = new();
        public float sortingOrder { get; set; }
    }

    public class StyleSheet : ScriptableObject { }

    public static class RuntimePanelUtils
    {
        /// <summary>The camera's viewport point scaled to the panel's size, with y pointing down.</summary>
        public static Vector2 CameraTransformWorldToPanel(IPanel panel, Vector3 worldPosition, Camera camera)
        {
            var viewport = camera.WorldToViewportPoint(worldPosition);
            var size = panel.visualTree.layout;
            return new Vector2(viewport.x * size.width, (1f - viewport.y) * size.height);
        }
    }

    /// <summary>An element's inline style: each property keeps what was assigned to it.</summary>
    public sealed class InlineStyle
    {
        public StyleEnum<Position> position;
        public StyleLength left, right, top, bottom, width, maxWidth, height, fontSize;
        public StyleLength paddingLeft, paddingRight, paddingTop, paddingBottom, marginLeft, marginRight, marginTop, marginBottom;
        public StyleFloat borderBottomWidth, opacity, flexShrink;
        public StyleColor backgroundColor, borderBottomColor, color;
        public StyleEnum<DisplayStyle> display;
        public StyleEnum<Justify> justifyContent;
        public StyleEnum<Align> alignItems;
        public StyleEnum<FlexDirection> flexDirection;
        public StyleEnum<WhiteSpace> whiteSpace;
        public StyleEnum<TextAnchor> unityTextAlign;
        public StyleFontDefinition unityFontDefinition;
        public StyleTranslate translate;
        public StyleScale scale;
    }

    public enum PickingMode { Position, Ignore }
    public enum DisplayStyle { Flex, None }
    public enum Position { Relative, Absolute }
    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround }
    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum WhiteSpace { Normal, NoWrap }
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
    public enum LengthUnit { Pixel, Percent }

    public struct Length
    {
        public float value;
        public LengthUnit unit;
        public Length(float value, LengthUnit unit = LengthUnit.Pixel) { this.value = value; this.unit = unit; }
        public static Length Percent(float value) => new(value, LengthUnit.Percent);
        public static implicit operator Length(float value) => new(value);
    }

    public struct StyleLength
    {
        public Length value;
        public StyleKeyword keyword;
        public static implicit operator StyleLength(float value) => new() { value = value };
        public static implicit operator StyleLength(Length value) => new() { value = value };
        public static implicit operator StyleLength(StyleKeyword keyword) => new() { keyword = keyword };
    }

    public struct StyleFloat
    {
        public float value;
        public static implicit operator StyleFloat(float value) => new() { value = value };
    }

    public struct StyleColor
    {
        public Color value;
        public StyleColor(Color value) => this.value = value;
        public static implicit operator StyleColor(Color value) => new(value);
    }

    public struct StyleEnum<T> where T : struct, Enum
    {
        public T value;
        public static implicit operator StyleEnum<T>(T value) => new() { value = value };
    }

    public struct Translate
    {
        public Length x, y;
        public Translate(Length x, Length y) { this.x = x; this.y = y; }
    }

    public struct Scale
    {
        public Vector2 value;
        public Scale(Vector2 scale) => value = scale;
    }

    public struct FontDefinition
    {
        public Font font;
        public static FontDefinition FromFont(Font f) => new() { font = f };
    }

    public struct StyleTranslate
    {
        public Translate value;
        public static implicit operator StyleTranslate(Translate value) => new() { value = value };
    }

    public struct StyleScale
    {
        public Scale value;
        public static implicit operator StyleScale(Scale value) => new() { value = value };
    }

    public struct StyleFontDefinition
    {
        public FontDefinition value;
        public static implicit operator StyleFontDefinition(FontDefinition value) => new() { value = value };
    }
}
