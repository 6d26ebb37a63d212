// The host: plays the part of Unity's player for this project. It sets the project's settings, builds
// the scenes in code (Scenes.cs), runs frames and turns typed commands into input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UIElements;
using VirtualGreenPlanner;

namespace Host
{
    public class App
    {
        /// <summary>
        /// prefsPath picks the PlayerPrefs file. It is set before any scene loads, so
        /// InitializePlayerPrefs and the controllers read and write that file.
        /// </summary>
        public App(string prefsPath = "PlayerPrefs.prefs")
        {
            // This runs before Player.Reset and scene registration. Static state left by an
            // earlier App in the same process is cleared before new scripts start, for example
            // subscribers on static events.
            ReloadScripts();
            Player.Reset();
            // Layers 8 to 10 get names so that LayerMask.GetMask in ScreenPoint and NameToLayer in
            // the city scenes resolve "Terrain" and "Projection".
            Player.NameLayer(8, "Terrain");
            Player.NameLayer(9, "Area");
            Player.NameLayer(10, "Projection");
            QualitySettings.names = new[] { "Low", "Medium", "High" };
            // Level 2 indexes into the names above, so the game starts on "High".
            QualitySettings.SetQualityLevel(2);
            Application.version = "1.0.0";
            PlayerPrefs.path = prefsPath;
            Scenes.Register();
            // Main loads first, as the first scene of the build, and loads Start in its first frame.
            UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
            // Two frames run here. The first runs Main, which asks for Start, and the second lets
            // Start's scripts run before the first command arrives.
            Frames(2);
        }

        /// <summary>
        /// Becomes true after Application.Quit. Frames then stops early, and Program stops reading
        /// commands.
        /// </summary>
        public bool Quit => Player.QuitRequested;

        // Unity starts each run with fresh static fields (a domain reload); so does the host.
        private static void ReloadScripts()
        {
            // Open generic types are skipped because their static fields cannot be set without
            // concrete type arguments.
            foreach (Type type in typeof(MainController).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, null);
                // Running the static constructor again gives fields with initializers their
                // starting values back.
                type.TypeInitializer?.Invoke(null, null);
            }
        }

        /// <summary>Runs one command and returns what it printed.</summary>
        public string Do(string command)
        {
            // Console output is captured for this one command and restored in finally, even when
            // an exception escapes.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            // Splitting on single spaces means two spaces in a row give an empty token. An empty
            // or blank line gives [""], which Run ignores.
            try { Run(command.Trim().Split(' ')); }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidOperationException)
            {
                // Parse failures, unknown commands or key names, missing elements and a missing
                // camera are reported as text in the output instead of ending the host.
                Console.WriteLine("error: " + e.Message);
            }
            finally { Console.SetOut(console); }
            // The captured text goes to the real console and is also returned to the caller.
            console.Write(output.ToString());
            return output.ToString();
        }

        private void Run(string[] c)
        {
            // Everything after the command word is rejoined with single spaces, so element names
            // containing spaces can be given: "show A B/C" gives "A B/C".
            string rest = string.Join(" ", c.Skip(1));
            switch (c[0])
            {
                case "frames": Frames(int.Parse(c[1])); break;
                case "click": OverUI(Find(rest), new ClickEvent()); break;
                case "hover": OverUI(Find(rest), new MouseEnterEvent()); break;
                case "leave": OverUI(Find(rest), new MouseOutEvent()); break;
                // For wheel and set, the last token is the value and the tokens before it form the
                // path. "set Panel/Volume 0.5" finds "Panel/Volume" and sets 0.5.
                case "wheel": OverUI(Find(string.Join(" ", c.Skip(1).SkipLast(1))), new WheelEvent(new Vector3(0, Float(c.Last()), 0))); break;
                case "set": SetValue(Find(string.Join(" ", c.Skip(1).SkipLast(1))), c.Last()); break;
                case "key": Key(c[1], 1); break;
                case "hold": Key(c[1], int.Parse(c[2])); break;
                // mouse takes screen pixels; at takes ground x and z and turns them into pixels
                // through ScreenPoint.
                case "mouse": Input.SetMousePosition(new Vector3(Float(c[1]), Float(c[2]), 0)); Frames(1); break;
                case "at": Input.SetMousePosition(ScreenPoint(Float(c[1]), Float(c[2]))); Frames(1); break;
                // Each button change is followed by one frame. A click takes "press 0" then
                // "release 0", and scripts see the button held for one frame.
                case "press": Input.SetMouseButton(int.Parse(c[1]), true); Frames(1); break;
                case "release": Input.SetMouseButton(int.Parse(c[1]), false); Frames(1); break;
                case "scroll": Input.Scroll(Float(c[1])); Frames(1); break;
                case "show": Console.WriteLine(Describe(Find(rest))); break;
                case "ui": foreach (VisualElement root in Roots()) Print(root, 0); break;
                case "objects": foreach (GameObject o in Player.Objects) Console.WriteLine(Describe(o)); break;
                // Sorted by key so the listing is stable; values use invariant culture so floats
                // print with a dot.
                case "prefs": foreach (var kv in PlayerPrefs.All.OrderBy(kv => kv.Key)) Console.WriteLine(kv.Key + " = " + Convert.ToString(kv.Value, CultureInfo.InvariantCulture)); break;
                case "quit": Application.Quit(); break;
                case "": break;
                default: throw new ArgumentException("unknown command " + c[0]);
            }
        }

        /// <summary>
        /// Invariant culture keeps "0.5" meaning one half whatever the machine's locale is.
        /// </summary>
        private static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        public void Frames(int n)
        {
            // Stops as soon as Quit turns true, so any frames left in a batch are dropped.
            for (int i = 0; i < n && !Quit; i++) Player.RunFrame();
        }

        private void Key(string name, int frames)
        {
            // Enum.Parse is case-sensitive here: "W" works, while "w" throws an ArgumentException
            // that Do reports.
            var key = (KeyCode)Enum.Parse(typeof(KeyCode), name);
            Input.SetKey(key, true);
            Frames(frames);
            Input.SetKey(key, false);
            // The extra frame lets scripts see the key released before the next command. "key W"
            // thus takes two frames and "hold W 10" takes eleven.
            Frames(1);
        }

        // UI input puts the pointer over the UI for that frame.
        private void OverUI(VisualElement element, EventBase evt)
        {
            // Scripts that ask whether the pointer is over UI see true during the frame that
            // handles the event, so the input does not also act on the world. The flag is cleared
            // afterwards.
            EventSystem.pointerOverUI = true;
            element.SendEvent(evt);
            Frames(1);
            EventSystem.pointerOverUI = false;
        }

        private void SetValue(VisualElement element, string value)
        {
            EventSystem.pointerOverUI = true;
            if (element is Toggle toggle) toggle.value = bool.Parse(value);
            else if (element is SliderInt sliderInt) sliderInt.value = int.Parse(value);
            else if (element is Slider slider) slider.value = Float(value);
            else if (element is DropdownField dropdown) dropdown.value = value;
            else throw new ArgumentException(element.name + " takes no value");
            Frames(1);
            EventSystem.pointerOverUI = false;
        }

        // The screen point where the aerial camera sees the ground at (x, z).
        private static Vector3 ScreenPoint(float x, float z)
        {
            Camera camera = Camera.main;
            if (camera == null) throw new InvalidOperationException("no aerial camera");
            // A ray from height 1000 straight down for 2000 units, against the Terrain layer only,
            // finds the ground height. Where no terrain is hit, the height is taken as 0.
            float y = Physics.Raycast(new Vector3(x, 1000, z), Vector3.down, out RaycastHit hit, 2000, LayerMask.GetMask("Terrain")) ? hit.point.y : 0;
            Vector3 p = camera.WorldToScreenPoint(new Vector3(x, y, z));
            // The depth from WorldToScreenPoint is dropped because the mouse position has only x
            // and y.
            return new Vector3(p.x, p.y, 0);
        }

        /// <summary>
        /// Only active and enabled UIDocuments count, so menus built inactive cannot be found until
        /// the game turns them on.
        /// </summary>
        public static IEnumerable<VisualElement> Roots() => Player.Objects
            .Select(o => o.GetComponent<UIDocument>()).Where(d => d != null && d.isActiveAndEnabled)
            .Select(d => d.rootVisualElement).Where(r => r != null);

        /// <summary>Finds an element by names separated by "/", each under the one before; a step may
        /// also match a label's or button's text. Visible elements win over hidden ones.</summary>
        public static VisualElement Find(string path)
        {
            IEnumerable<VisualElement> found = Roots();
            // Each step searches all descendants of the previous matches, not only direct
            // children: "Menu/Button" finds any element named Button anywhere under any Menu.
            foreach (string step in path.Split('/'))
                found = found.SelectMany(e => e.Query<VisualElement>().ToList())
                    .Where(e => e.name == step || (e is TextElement t && t.text == step)).Distinct().ToList();
            // The first visible match in tree order wins, else the first hidden one. With no match
            // at all, an ArgumentException is thrown.
            VisualElement result = found.FirstOrDefault(Visible) ?? found.FirstOrDefault();
            return result ?? throw new ArgumentException("no element " + path);
        }

        /// <summary>
        /// Walks up through the parents. Only the inline display style is read, so an element
        /// hidden through a style sheet class counts as visible.
        /// </summary>
        private static bool Visible(VisualElement e) =>
            e == null || (e.style.display.value != DisplayStyle.None && Visible(e.parent));

        public static string Describe(VisualElement e)
        {
            // Labels and buttons show their text, the value controls their value, a dropdown its
            // value and choices, and a scroll view its offset. Other elements show no value.
            string value = e is TextElement t ? t.text : e is Toggle tg ? tg.value.ToString()
                : e is SliderInt si ? si.value.ToString() : e is Slider s ? s.value.ToString(CultureInfo.InvariantCulture)
                : e is DropdownField d ? d.value + " of " + string.Join(",", d.choices) : e is ScrollView sv ? sv.scrollOffset.ToString() : null;
            // The line reads: type, name, quoted value, classes in brackets, then "hidden" when
            // the inline display is None.
            return e.GetType().Name + " " + e.name + (value != null ? " \"" + value + "\"" : "") +
                " [" + string.Join(" ", e.GetClasses()) + "]" + (e.style.display.value == DisplayStyle.None ? " hidden" : "");
        }

        private static void Print(VisualElement e, int depth)
        {
            Console.WriteLine(new string(' ', depth * 2) + Describe(e));
            foreach (VisualElement child in e.Children()) Print(child, depth + 1);
        }

        public static string Describe(GameObject o)
        {
            string path = o.name;
            // Each parent's name is prefixed, so a camera under Planner prints as
            // "Planner/AerialCamera".
            for (Transform t = o.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
            // Scene name and path come first, then "(inactive)" when the object or a parent is
            // off, then tag, layer number and world position.
            return o.scene.name + ":" + path + (o.activeInHierarchy ? "" : " (inactive)") + " tag=" + o.tag +
                " layer=" + o.layer + " position=" + o.transform.position;
        }
    }
}
