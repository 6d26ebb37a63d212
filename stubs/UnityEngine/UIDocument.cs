// Stand-in of the Unity engine's UI Toolkit (not Unity): UI documents, UXML loading, the scheduler and the
// event system, with only the members that the project's scripts call, written from those calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : ScriptableObject
    {
        private XElement _root;

        // (host) Reads a .uxml file; the asset takes the file's name.
        public static VisualTreeAsset Load(string path) =>
            new VisualTreeAsset { _root = XDocument.Load(path).Root, name = Path.GetFileNameWithoutExtension(path) };

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer { name = name };
            AddChildren(container, _root);
            return container;
        }

        private static void AddChildren(VisualElement parent, XElement x)
        {
            // Style and Template elements are skipped, so style sheets and templates linked from
            // UXML have no effect here, whereas Unity's loader applies them.
            foreach (XElement child in x.Elements())
                if (child.Name.LocalName != "Style" && child.Name.LocalName != "Template") parent.Add(Build(child));
        }

        private static VisualElement Build(XElement x)
        {
            string ns = x.Name.NamespaceName, typeName = ns == "" ? x.Name.LocalName : ns + "." + x.Name.LocalName;
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("Unknown UXML element type " + typeName);
            var e = (VisualElement)Activator.CreateInstance(type);
            foreach (XAttribute a in x.Attributes().Where(a => !a.IsNamespaceDeclaration).OrderBy(a => a.Name.LocalName == "value"))
            {
                string key = a.Name.LocalName, v = a.Value;
                if (key == "class")
                    foreach (string c in v.Split(' ', StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c);
                else if (key == "style")
                {
                    // Only the display declaration of an inline style is read and every other
                    // declaration is dropped, while Unity applies all inline style properties it
                    // supports.
                    foreach (string decl in v.Split(';'))
                    {
                        string[] kv = decl.Split(':');
                        if (kv.Length == 2 && kv[0].Trim() == "display")
                            e.style.display = (DisplayStyle)Enum.Parse(typeof(DisplayStyle), kv[1].Trim(), true);
                    }
                }
                else
                {
                    // Other attributes set the property of the same name: low-value sets lowValue.
                    string prop = string.Concat(key.Split('-').Select((s, i) => i == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1)));
                    PropertyInfo p = type.GetProperty(prop, BindingFlags.Public | BindingFlags.Instance);
                    if (p == null || !p.CanWrite) continue;
                    p.SetValue(e, p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, v, true)
                        : Convert.ChangeType(v, p.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            AddChildren(e, x);
            return e;
        }
    }

    public class UIDocument : MonoBehaviour
    {
        private VisualElement _root;

        public VisualTreeAsset visualTreeAsset { get; set; }

        // Built on first read while the document is enabled on an active object, so the scripts beside it
        // see it in their OnEnable whatever the component order; dropped on disable.
        public VisualElement rootVisualElement
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return null;
                if (_root == null && visualTreeAsset != null) _root = visualTreeAsset.Instantiate();
                return _root;
            }
        }

        private void OnDisable() => _root = null;

        internal override void Cloned() => _root = null;
    }

    internal static class UIRuntime
    {
        private class Item : IVisualElementScheduledItem
        {
            public VisualElement element { get; set; }
            public Action action;
            public long start, delay;
            public IVisualElementScheduledItem StartingIn(long delayMs) { delay = delayMs; return this; }
        }

        private static readonly List<Item> _items = new List<Item>();

        private static long Now => (long)Math.Round(Time.time * 1000.0);

        internal static IVisualElementScheduledItem Schedule(VisualElement e, Action action)
        {
            var item = new Item { element = e, action = action, start = Now };
            _items.Add(item);
            return item;
        }

        internal static void Tick()
        {
            long now = Now;
            var due = _items.Where(i => now >= i.start + i.delay).ToList();
            _items.RemoveAll(due.Contains);
            foreach (Item i in due)
            {
                try { i.action(); }
                catch (Exception e) { Player.Report(e); }
            }
        }

        internal static void Reset()
        {
            _items.Clear();
            EventSystem.pointerOverUI = false;
            EventSystem.current = null;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        // (host) Whether the pointer is over a UI element.
        public static bool pointerOverUI;

        /// <summary>
        /// Returns the flag the host sets rather than testing the pointer against the UI, as
        /// Unity's EventSystem does.
        /// </summary>
        public bool IsPointerOverGameObject() => pointerOverUI;

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == this) current = null;
        }
    }
}
