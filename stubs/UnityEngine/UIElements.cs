// Stand-in of the Unity engine's UI Toolkit (not Unity): elements, queries, styles, events and fields, with
// only the members that the project's scripts call, written from those calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum PickingMode { Position, Ignore }
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        public T value { get; set; }
        public StyleEnum(T v) { value = v; }
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
    }

    public struct StyleFloat
    {
        public float value { get; set; }
        public StyleFloat(float v) { value = v; }
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
    }

    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleFloat flexGrow { get; set; }
    }

    internal class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleFloat flexGrow { get; set; }
    }

    public class StyleSheet : ScriptableObject
    {
        public string text;
    }

    public class VisualElementStyleSheetSet
    {
        private readonly List<StyleSheet> _sheets = new List<StyleSheet>();
        /// <summary>
        /// Sheets are only stored; nothing in this stub applies their rules to any element, while
        /// Unity styles elements from the sheets they carry.
        /// </summary>
        public void Add(StyleSheet styleSheet) => _sheets.Add(styleSheet ?? throw new ArgumentNullException(nameof(styleSheet)));
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        IVisualElementScheduledItem StartingIn(long delayMs);
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);
    }

    public class VisualElement : IVisualElementScheduler
    {
        public class UxmlFactory : UxmlFactory<VisualElement> { }

        private class Callback
        {
            public Type type; public Delegate handler; public TrickleDown phase; public Action<EventBase> run;
        }

        private readonly List<VisualElement> _children = new List<VisualElement>();
        private readonly List<string> _classes = new List<string>();
        private readonly List<Callback> _callbacks = new List<Callback>();
        private readonly InlineStyle _style = new InlineStyle();

        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public string tooltip { get; set; }
        public PickingMode pickingMode { get; set; }
        public IStyle style => _style;
        public VisualElementStyleSheetSet styleSheets { get; } = new VisualElementStyleSheetSet();
        public IVisualElementScheduler schedule => this;
        public Hierarchy hierarchy => new Hierarchy(this);
        public int childCount => _children.Count;

        public struct Hierarchy
        {
            private readonly VisualElement _owner;
            internal Hierarchy(VisualElement owner) { _owner = owner; }
            public void Add(VisualElement child) => _owner.Add(child);
            public void Remove(VisualElement child) => _owner.Remove(child);
            public int childCount => _owner.childCount;
        }

        public void Add(VisualElement child)
        {
            child.parent?._children.Remove(child);
            _children.Add(child);
            child.parent = this;
        }

        public void Remove(VisualElement child)
        {
            if (!_children.Remove(child)) throw new ArgumentException("This VisualElement is not my child");
            child.parent = null;
        }

        public IEnumerable<VisualElement> Children() => _children;

        internal IEnumerable<VisualElement> SelfAndDescendants()
        {
            yield return this;
            foreach (VisualElement c in _children.ToList())
                foreach (VisualElement d in c.SelfAndDescendants()) yield return d;
        }

        public T Q<T>(string name = null, string className = null) where T : VisualElement => Query<T>(name, className).First();
        public UQueryBuilder<T> Query<T>(string name = null, string className = null) where T : VisualElement =>
            new UQueryBuilder<T>(this, name, className);
        public UQueryBuilder<VisualElement> Query(string name = null, string className = null) => Query<VisualElement>(name, className);

        public void AddToClassList(string className) { if (!_classes.Contains(className)) _classes.Add(className); }
        public void RemoveFromClassList(string className) => _classes.Remove(className);
        public bool ClassListContains(string cls) => _classes.Contains(cls);
        public IEnumerable<string> GetClasses() => _classes;

        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action timerUpdateEvent) => UIRuntime.Schedule(this, timerUpdateEvent);

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (_callbacks.Exists(c => c.handler.Equals(callback) && c.phase == useTrickleDown)) return;
            _callbacks.Add(new Callback { type = typeof(TEventType), handler = callback, phase = useTrickleDown, run = e => callback((TEventType)e) });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new() =>
            _callbacks.RemoveAll(c => c.handler.Equals(callback) && c.phase == useTrickleDown);

        // Trickle-down callbacks of the ancestors from the root, the target's callbacks, then (if the event
        // bubbles) the ancestors' bubble callbacks up to the root; StopPropagation ends it after an element.
        public void SendEvent(EventBase e)
        {
            // Callbacks run on any element, whether attached to a panel or not; Unity's SendEvent
            // passes the event to the element's panel and sends nothing when there is none.
            e.target = this;
            var path = new List<VisualElement>();
            for (VisualElement p = parent; p != null; p = p.parent) path.Add(p);
            for (int i = path.Count - 1; i >= 0 && !e.isPropagationStopped; i--) path[i].Run(e, TrickleDown.TrickleDown);
            if (!e.isPropagationStopped) Run(e, null);
            for (int i = 0; e.bubbles && i < path.Count && !e.isPropagationStopped; i++) path[i].Run(e, TrickleDown.NoTrickleDown);
        }

        private void Run(EventBase e, TrickleDown? phase)
        {
            foreach (Callback c in _callbacks.ToArray())
            {
                if (c.type != e.GetType() || (phase.HasValue && c.phase != phase.Value)) continue;
                try { c.run(e); }
                catch (Exception x) { Player.Report(x); }
            }
        }
    }

    public class UQueryBuilder<T> where T : VisualElement
    {
        private readonly VisualElement _root;
        private readonly string _name, _className;

        public UQueryBuilder(VisualElement root, string name, string className) { _root = root; _name = name; _className = className; }

        private IEnumerable<T> Matches() => _root.SelfAndDescendants().OfType<T>()
            .Where(e => (_name == null || e.name == _name) && (_className == null || e.ClassListContains(_className)));

        public List<T> ToList() => Matches().ToList();
        public T First() => Matches().FirstOrDefault();
        public void ForEach(Action<T> funcCall) { foreach (T e in ToList()) funcCall(e); }
    }

    public class TemplateContainer : VisualElement { }

    public class ScrollView : VisualElement
    {
        public Vector2 scrollOffset { get; set; }
    }

    public class TextElement : VisualElement
    {
        public virtual string text { get; set; }
    }

    public class Label : TextElement { }

    public class Button : TextElement
    {
        public event Action clicked;
        public Button() { RegisterCallback<ClickEvent>(e => clicked?.Invoke()); }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement e)) return false;
            e.RegisterCallback(callback);
            return true;
        }
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        protected TValueType m_Value;
        public Label labelElement { get; } = new Label();
        public string label { get => labelElement.text; set => labelElement.text = value; }

        protected BaseField() { Add(labelElement); }

        public virtual TValueType value
        {
            get => m_Value;
            set
            {
                TValueType previous = m_Value;
                SetValueWithoutNotify(value);
                // The change event goes out even when the field is in no panel, whereas Unity's
                // field sends it only while attached to a panel.
                if (!EqualityComparer<TValueType>.Default.Equals(previous, m_Value))
                    SendEvent(new ChangeEvent<TValueType>(previous, m_Value));
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => m_Value = newValue;
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle() { RegisterCallback<ClickEvent>(e => value = !value); }
    }

    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        private TValueType _low, _high;
        public TValueType lowValue { get => _low; set { _low = value; SetValueWithoutNotify(m_Value); } }
        public TValueType highValue { get => _high; set { _high = value; SetValueWithoutNotify(m_Value); } }

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            bool ordered = _low.CompareTo(_high) <= 0;
            TValueType min = ordered ? _low : _high, max = ordered ? _high : _low;
            base.SetValueWithoutNotify(newValue.CompareTo(min) < 0 ? min : newValue.CompareTo(max) > 0 ? max : newValue);
        }
    }

    public class Slider : BaseSlider<float>
    {
        public Slider() { highValue = 10f; }
    }

    public class SliderInt : BaseSlider<int>
    {
        public SliderInt() { highValue = 10; }
    }

    public class DropdownField : BaseField<string>
    {
        public List<string> choices { get; set; } = new List<string>();
        public int index
        {
            get => choices.IndexOf(value);
            set => this.value = value >= 0 && value < choices.Count ? choices[value] : null;
        }
    }

    public abstract class EventBase
    {
        public VisualElement target { get; set; }
        public bool bubbles { get; protected set; }
        public bool isPropagationStopped { get; private set; }
        public void StopPropagation() => isPropagationStopped = true;
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new() { }

    public class ClickEvent : EventBase<ClickEvent>
    {
        public ClickEvent() { bubbles = true; }
    }

    public class WheelEvent : EventBase<WheelEvent>
    {
        public Vector3 delta { get; private set; }
        public WheelEvent() { bubbles = true; }
        public WheelEvent(Vector3 delta) : this() { this.delta = delta; }
    }

    public class MouseEnterEvent : EventBase<MouseEnterEvent> { }

    public class MouseOutEvent : EventBase<MouseOutEvent>
    {
        public MouseOutEvent() { bubbles = true; }
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }
        public ChangeEvent() { bubbles = true; }
        public ChangeEvent(T previousValue, T newValue) : this() { this.previousValue = previousValue; this.newValue = newValue; }
    }

    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        private VisualElement _target;
        public VisualElement target
        {
            get => _target;
            set
            {
                if (_target != null) UnregisterCallbacksFromTarget();
                _target = value;
                if (_target != null) RegisterCallbacksOnTarget();
            }
        }

        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();
    }

    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null) manipulator.target = ele;
        }
    }

    /// <summary>
    /// Empty here: the UXML loader in this stub creates elements by reflection and never uses a
    /// factory, unlike Unity.
    /// </summary>
    public class UxmlFactory<TCreatedType> where TCreatedType : VisualElement, new() { }
}
