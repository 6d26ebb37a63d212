// Stand-in of the Unity engine (not Unity): the frame loop, scenes and coroutines, plus the few host-side
// calls that Unity's player makes internally (run a frame, register a scene builder, make a prefab).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static List<SceneData> scenes = new List<SceneData>();
        internal static SceneData activeScene, building;
        private static Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        private static List<(string name, LoadSceneMode mode)> _loads = new List<(string, LoadSceneMode)>();
        private static List<SceneData> _unloads = new List<SceneData>();
        private static List<Coroutine> _coroutines = new List<Coroutine>();
        private static Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        public static int Frame { get; private set; }
        public static int ExceptionCount { get; private set; }
        public static bool QuitRequested { get; internal set; }

        internal static SceneData NewObjectScene => building ?? activeScene;

        /// <summary>Every live GameObject of the loaded scenes, in creation order; prefabs are not included.</summary>
        public static IEnumerable<GameObject> Objects =>
            objects.Where(o => !o.destroyed && o.sceneData != null && o.sceneData.loaded).ToList();

        public static void Reset()
        {
            objects.Clear(); destroyQueue.Clear(); scenes.Clear(); _builders.Clear(); _loads.Clear();
            _unloads.Clear(); _coroutines.Clear();
            activeScene = building = null;
            Frame = 0; ExceptionCount = 0; QuitRequested = false;
            Time.time = 0;
            Input.Reset();
            Platform.Reset();
            UIElements.UIRuntime.Reset();
        }

        public static void NameLayer(int layer, string name) => LayerMask.names[layer] = name;

        public static void RegisterScene(string name, Action builder) => _builders[name] = builder;

        public static GameObject CreatePrefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.sceneData = null;
            return prefab;
        }

        public static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            ExceptionCount++;
            Console.Error.WriteLine(e);
        }

        public static void RunFrame()
        {
            Frame++;
            Time.time += Time.deltaTime;
            var loads = _loads.ToList();
            _loads.Clear();
            foreach (var (name, mode) in loads) Load(name, mode);

            foreach (Behaviour b in Behaviours().Where(b => b.onEnabled && !b.started).ToList())
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (Behaviour b in Behaviours().Where(b => b.onEnabled && b.started).ToList())
                if (b.onEnabled) Call(b, "Update");

            foreach (Coroutine c in _coroutines.ToList())
            {
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { _coroutines.Remove(c); continue; }
                if (c.startFrame < Frame && c.Ready()) Step(c);
            }
            UIElements.UIRuntime.Tick();

            // A scene asked to unload goes at the end of the frame, with its objects and their coroutines.
            var unloads = _unloads.ToList();
            _unloads.Clear();
            foreach (SceneData scene in unloads) Unload(scene);
            var destroyed = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (Object o in destroyed) DestroyNow(o);
            Input.EndFrame();
        }

        private static IEnumerable<Behaviour> Behaviours() =>
            Objects.SelectMany(o => o.components).OfType<Behaviour>().Where(b => !b.destroyed);

        private static void Load(string name, LoadSceneMode mode)
        {
            if (!_builders.TryGetValue(name, out Action builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (SceneData s in scenes.ToList()) Unload(s);
            var scene = new SceneData { name = name, loaded = true };
            scenes.Add(scene);
            if (activeScene == null || mode == LoadSceneMode.Single) activeScene = scene;
            building = scene;
            try { builder(); }
            finally { building = null; }
            // Objects built while the scene loads wake only now, in creation order, as after deserialization.
            foreach (GameObject o in objects.Where(o => o.sceneData == scene && o.transform.parent == null).ToList()) Wake(o);
        }

        internal static void RequestLoad(string name, LoadSceneMode mode) => _loads.Add((name, mode));

        internal static void RequestUnload(SceneData scene) => _unloads.Add(scene);

        private static void Unload(SceneData scene)
        {
            foreach (GameObject o in objects.Where(o => o.sceneData == scene && o.transform.parent == null).ToList())
                DestroyNow(o);
            scene.loaded = false;
            scenes.Remove(scene);
            if (activeScene == scene) activeScene = scenes.FirstOrDefault();
        }

        private static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                go.SetActiveQuiet(false);
                Wake(go);
                foreach (Behaviour b in go.GetComponentsInChildren<Behaviour>()) if (b.awoken) Call(b, "OnDestroy");
                MarkDestroyed(go);
                go.transform.SetParentRaw(null);
            }
            else if (o is Component c)
            {
                // Destroying a lone component here calls OnDisable but never OnDestroy. Unity also
                // calls OnDestroy on a destroyed behaviour that had awoken.
                if (c is Behaviour b && b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        // Brings the behaviours of an object and its children in line with their active and enabled state:
        // Awake and OnEnable for those that became active, OnDisable for those that stopped being so.
        internal static void Wake(GameObject go)
        {
            if (go.sceneData == null || go.sceneData == building || !go.sceneData.loaded || go.destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToList())
            {
                if (b.destroyed) continue;
                if (active && !b.awoken) { b.awoken = true; Call(b, "Awake"); }
                bool should = active && b.enabled && !b.destroyed;
                if (should && !b.onEnabled) { b.onEnabled = true; Call(b, "OnEnable"); }
                else if (!should && b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); }
            }
            foreach (Transform child in go.transform.children.ToList()) Wake(child.gameObject);
        }

        internal static void Call(Behaviour b, string method)
        {
            Type type = b.GetType();
            if (!_methods.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t != typeof(Behaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                        BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                _methods[(type, method)] = m;
            }
            if (m == null) return;
            try { m.Invoke(b, null); }
            catch (Exception e) { Report(e); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine, startFrame = Frame };
            _coroutines.Add(c);
            Step(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Report(e); more = false; }
            if (!more) { _coroutines.Remove(c); return; }
            c.wait = c.routine.Current;
            c.startFrame = Frame;
            c.waitStart = Time.time;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int startFrame;
        internal float waitStart;

        internal bool Ready()
        {
            // Only WaitForSeconds and WaitUntil actually wait here. Any other yielded value,
            // including an AsyncOperation or another Coroutine, resumes on the next frame, whereas
            // Unity waits until that operation or coroutine has finished.
            if (wait is WaitForSeconds s) return Time.time >= waitStart + s.seconds - 1e-5f;
            if (wait is WaitUntil u) return u.predicate();
            return true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Each frame here advances by exactly 0.02 seconds, whereas Unity's deltaTime is the
        /// measured length of the previous frame.
        /// </summary>
        public static float deltaTime => 0.02f;
    }
}

namespace UnityEngine.SceneManagement
{
    internal class SceneData
    {
        public string name;
        public bool loaded;
    }

    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal SceneData data;
        internal Scene(SceneData data) => this.data = data;
        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public override bool Equals(object o) => o is Scene s && s.data == data;
        public override int GetHashCode() => data?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            Player.RequestLoad(sceneName, mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData scene = Player.scenes.FirstOrDefault(s => s.name == sceneName);
            if (scene == null) throw new ArgumentException("Scene to unload is invalid");
            Player.RequestUnload(scene);
            // The operation returned here has no isDone, progress or completed members, unlike
            // Unity's. The unload itself happens at the end of the current frame, in RunFrame.
            return new AsyncOperation();
        }

        public static Scene GetSceneByName(string name) => new Scene(Player.scenes.FirstOrDefault(s => s.name == name));
        public static Scene GetActiveScene() => new Scene(Player.activeScene);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) throw new ArgumentException("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active");
            Player.activeScene = scene.data;
            return true;
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction { }
}
