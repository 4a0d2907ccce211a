// Stand-in for Unity's player loop: the world of objects, the script life cycle, coroutines, destroys, scene loads, prefabs, time, input, and the player's commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static System.FormattableString;

namespace UnityEngine
{
    /// <summary>
    /// Runs the player loop from static state: lists of objects, scripts, colliders and coroutines,
    /// plus a queue of pending destroys. Each Frame advances time by one fixed step, calls Start on
    /// scripts not yet started, delivers a queued tap or button click, calls Update, steps the
    /// coroutines that are due, then processes destroys, physics and any pending scene load.
    /// Execute turns one text command into one or more frames. Scenes and prefabs are built from
    /// registered factories inside Detached, which collects the new objects in a side list so that
    /// they join the world, and get Awake and OnEnable, only when Commit runs. Refresh keeps each
    /// script's awake and enabled state in line with its object.
    /// </summary>
    public static class Engine
    {
        internal sealed class Script
        {
            internal MethodInfo awake, onEnable, onDisable, start, update, onDestroy, quit, enter, exit;
        }

        /// <summary>
        /// Every frame advances time by exactly this step whatever the real elapsed time, so "wait
        /// 1" runs 30 frames; Unity's frame duration varies with real time.
        /// </summary>
        private const float FrameTime = 1f / 30f;
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<int, Action> scenes = new();
        private static readonly Dictionary<string, Func<GameObject>> factories = new();
        private static readonly Dictionary<string, GameObject> prefabs = new();
        private static readonly Dictionary<string, Object> assets = new();
        private static readonly Dictionary<Type, Script> infos = new();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new();
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Collider> colliders = new();
        private static readonly List<MonoBehaviour> scripts = new();
        private static readonly List<Coroutine> coroutines = new();
        private static readonly List<Object> destroyQueue = new();
        private static List<GameObject> building;
        private static int pendingScene = -1;
        internal static int frame;
        private static bool quit;
        private static bool dirty;
        internal static bool mouseDown;
        internal static readonly HashSet<KeyCode> keys = new();
        private static bool nextMouse;
        private static KeyCode? nextKey;
        private static Vector2? tapAt;
        private static string clickPath;

        public static void RegisterScene(int buildIndex, Action build) => scenes[buildIndex] = build;

        public static void RegisterPrefab(string path, Func<GameObject> build) => factories[path] = build;

        public static void Reset()
        {
            building = null;
            while (objects.Count > 0)
            {
                foreach (GameObject g in objects.ToArray())
                {
                    DestroyNow(g.tr.Root.go);
                }
                ProcessDestroys();
            }
            scripts.Clear();
            colliders.Clear();
            coroutines.Clear();
            prefabs.Clear();
            pendingScene = -1;
            frame = 0;
            quit = false;
            mouseDown = nextMouse = false;
            keys.Clear();
            nextKey = null;
            tapAt = null;
            clickPath = null;
            Time.Reset();
            Physics.Reset();
            PlayerPrefs.Reset();
        }

        public static void Frame()
        {
            frame++;
            Time.Advance(FrameTime);
            mouseDown = nextMouse;
            nextMouse = false;
            if (nextKey.HasValue)
            {
                keys.Add(nextKey.Value);
                nextKey = null;
            }
            Starts();
            if (tapAt.HasValue)
            {
                Vector2 at = tapAt.Value;
                tapAt = null;
                foreach (MonoBehaviour m in scripts.ToArray())
                {
                    if (m.live && m is IPointerDownHandler h)
                    {
                        PointerEventData data = new PointerEventData { pressPosition = at };
                        data.pointerPressRaycast.gameObject = m.go;
                        Try(() => h.OnPointerDown(data));
                    }
                }
            }
            if (clickPath != null)
            {
                GameObject g = Find(clickPath, false);
                Button b = g?.GetComponent<Button>();
                string why = g == null ? "no active object" : b == null ? "no Button" : !b.enabled ? "the Button is disabled" : !b.interactable ? "the Button is not interactable" : null;
                if (why != null)
                {
                    Console.WriteLine("click " + clickPath + ": " + why);
                }
                else
                {
                    Try(() => b.onClick.Invoke());
                }
                clickPath = null;
            }
            for (int i = 0; i < scripts.Count; i++)
            {
                MonoBehaviour m = scripts[i];
                if (m.live && m.started)
                {
                    Call(m, m.Info.update, null);
                }
            }
            int n = coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine co = coroutines[i];
                if (!co.done && co.frame < frame && Time.now + 1e-5 >= co.wake && (co.waitFor == null || co.waitFor.done))
                {
                    Step(co);
                }
            }
            coroutines.RemoveAll(co => co.done);
            ProcessDestroys();
            // Physics steps once per frame, after Update, coroutines and destroys, whereas Unity
            // runs its fixed-step physics before Update.
            Physics.Step();
            if (pendingScene >= 0)
            {
                LoadScene();
            }
            mouseDown = false;
            keys.Clear();
        }

        // Start, once, for the scripts made before this pass.
        private static void Starts()
        {
            int n = scripts.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour m = scripts[i];
                if (m.live && !m.started)
                {
                    m.started = true;
                    Call(m, m.Info.start, null);
                }
            }
        }

        public static bool Execute(string line)
        {
            line = line.Trim();
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string rest = w.Length > 1 ? line.Substring(w[0].Length).Trim() : null;
            float x = 0f, y = 0f;
            if (w.Length == 0 || line.StartsWith("#"))
            {
                return !quit;
            }
            if (w[0] == "wait" && w.Length == 2 && Number(w[1], out x))
            {
                for (int i = Math.Max(1, (int)Math.Round(x / FrameTime)); i > 0 && !quit; i--)
                {
                    Frame();
                }
            }
            else if (w[0] == "tap" && w.Length == 3 && Number(w[1], out x) && Number(w[2], out y))
            {
                tapAt = new Vector2(x, y);
                nextMouse = true;
                Frame();
            }
            else if (w[0] == "click" && rest != null)
            {
                clickPath = rest;
                nextMouse = true;
                Frame();
            }
            else if (w[0] == "key" && w.Length == 2 && Enum.TryParse(w[1], true, out KeyCode key))
            {
                nextKey = key;
                Frame();
            }
            else if (w[0] == "show")
            {
                Frame();
                Show(rest);
            }
            else if (line == "quit")
            {
                Application.Quit();
            }
            else
            {
                Console.WriteLine("Unknown command: " + line);
            }
            return !quit;
        }

        public static void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (!Execute(line))
                {
                    return;
                }
            }
            Application.Quit();
        }

        private static bool Number(string s, out float value) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        private static void Show(string path)
        {
            GameObject g = path == null ? null : Find(path, true);
            if (path != null && g == null)
            {
                Console.WriteLine("show " + path + ": no such object");
                return;
            }
            foreach (GameObject root in g == null ? objects.FindAll(o => o.tr.parentTr is null && !o.destroyed) : new List<GameObject> { g })
            {
                Print(root.tr, 0);
            }
        }

        private static void Print(Transform t, int depth)
        {
            StringBuilder s = new StringBuilder().Append(' ', depth * 2).Append(t.go.name).Append(t.go.active ? " active " : " inactive ").Append(t.position);
            foreach (Component c in t.go.components)
            {
                s.Append(c switch
                {
                    Text x => $" Text \"{x.text?.Replace("\n", "\\n")}\"",
                    Image x => Invariant($" Image(sprite={Name(x.sprite)}, color={x.color}, fill={x.fillAmount:F2}, enabled={x.enabled})"),
                    Button x => $" Button(interactable={x.interactable}, enabled={x.enabled})",
                    AudioSource x => Invariant($" AudioSource(clip={Name(x.clip)}, playing={x.isPlaying}, loop={x.loop}, volume={x.volume:F2})"),
                    SpriteRenderer x => $" SpriteRenderer(sprite={Name(x.sprite)}, enabled={x.enabled})",
                    _ => ""
                });
            }
            Console.WriteLine(s);
            foreach (Transform c in t.children)
            {
                Print(c, depth + 1);
            }
        }

        private static string Name(Object o) => o == null ? "None" : o.name;

        // Objects and components joining the world.
        internal static void Created(GameObject g)
        {
            if (building != null)
            {
                building.Add(g);
            }
            else
            {
                g.inWorld = true;
                objects.Add(g);
            }
        }

        internal static void Added(Component c)
        {
            if (c.go.inWorld)
            {
                Register(c);
                if (c is MonoBehaviour m)
                {
                    Refresh(m);
                }
            }
        }

        private static void Register(Component c)
        {
            if (c is MonoBehaviour m)
            {
                scripts.Add(m);
            }
            else if (c is Collider col)
            {
                colliders.Add(col);
            }
        }

        private static List<GameObject> Detached(Func<GameObject> build, out GameObject root)
        {
            List<GameObject> outer = building;
            List<GameObject> made = building = new List<GameObject>();
            try
            {
                root = build();
            }
            finally
            {
                building = outer;
            }
            return made;
        }

        private static void Commit(List<GameObject> made)
        {
            if (building != null)
            {
                building.AddRange(made);
                return;
            }
            foreach (GameObject g in made)
            {
                g.inWorld = true;
                objects.Add(g);
                g.components.ForEach(Register);
            }
            foreach (GameObject g in made)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour m)
                    {
                        Refresh(m);
                    }
                }
            }
        }

        internal static GameObject Instantiate(GameObject original, Transform parent)
        {
            // Only objects built by a prefab factory can be cloned here, while Unity's Instantiate
            // copies any object or component.
            if (original.prefabPath == null)
            {
                throw new NotSupportedException("Only prefabs loaded from Resources can be instantiated here.");
            }
            List<GameObject> made = Detached(factories[original.prefabPath], out GameObject root);
            root.name = original.name + "(Clone)";
            if (parent != null)
            {
                root.tr.SetParent(parent, false);
            }
            Commit(made);
            return root;
        }

        internal static Object Load(Type type, string path)
        {
            if (type == typeof(GameObject))
            {
                if (!prefabs.TryGetValue(path, out GameObject p) && factories.TryGetValue(path, out Func<GameObject> f))
                {
                    Detached(f, out p);
                    p.prefabPath = path;
                    prefabs[path] = p;
                }
                return p;
            }
            string key = type.Name + ":" + path;
            if (!assets.TryGetValue(key, out Object asset))
            {
                // A path with no asset behind it still yields a new blank object named after the
                // last path segment, where Unity's Resources.Load returns null.
                asset = assets[key] = (Object)Activator.CreateInstance(type, true);
                asset.name = path.Substring(path.LastIndexOf('/') + 1);
            }
            return asset;
        }

        internal static GameObject Find(string path, bool inactiveToo)
        {
            bool rootOnly = path.StartsWith("/");
            string[] parts = path.TrimStart('/').Split('/');
            foreach (GameObject g in objects)
            {
                if (!g.destroyed && g.name == parts[0] && (!rootOnly || g.tr.parentTr is null) && (inactiveToo || g.activeInHierarchy))
                {
                    Transform t = g.tr;
                    for (int i = 1; i < parts.Length && t != null; i++)
                    {
                        t = t.Child(parts[i], inactiveToo);
                    }
                    if (t != null)
                    {
                        return t.go;
                    }
                }
            }
            return null;
        }

        // The life cycle.
        internal static Script Info(Type t)
        {
            if (!infos.TryGetValue(t, out Script s))
            {
                infos[t] = s = new Script
                {
                    awake = Method(t, "Awake", 0, 0),
                    onEnable = Method(t, "OnEnable", 0, 0),
                    onDisable = Method(t, "OnDisable", 0, 0),
                    start = Method(t, "Start", 0, 0),
                    update = Method(t, "Update", 0, 0),
                    onDestroy = Method(t, "OnDestroy", 0, 0),
                    quit = Method(t, "OnApplicationQuit", 0, 0),
                    enter = Method(t, "OnTriggerEnter", 1, 1),
                    exit = Method(t, "OnTriggerExit", 1, 1)
                };
            }
            return s;
        }

        internal static MethodInfo Method(Type t, string name, int minArgs, int maxArgs)
        {
            for (; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Declared))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name == name && n >= minArgs && n <= maxArgs)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        internal static void Call(MonoBehaviour m, MethodInfo method, object[] args)
        {
            if (method != null)
            {
                try
                {
                    method.Invoke(m, BindingFlags.DoNotWrapExceptions, null, args, null);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Brings a script's Awake/OnEnable/OnDisable state in line with its object's activity and its own enabled flag.
        internal static void Refresh(MonoBehaviour m)
        {
            GameObject g = m.go;
            bool on = g.inWorld && !m.destroyed && g.activeInHierarchy;
            if (on && !m.awoken)
            {
                m.awoken = true;
                Call(m, m.Info.awake, null);
                on = !m.destroyed && g.activeInHierarchy;
            }
            bool want = on && m.enabled;
            if (want != m.live)
            {
                m.live = want;
                Call(m, want ? m.Info.onEnable : m.Info.onDisable, null);
            }
            if (!on)
            {
                StopCoroutines(m, null);
            }
        }

        internal static void Refresh(GameObject g)
        {
            if (g.inWorld)
            {
                Subtree(g, out _).ForEach(Refresh);
            }
        }

        private static List<MonoBehaviour> Subtree(GameObject g, out List<GameObject> all)
        {
            all = new();
            g.tr.Collect(all);
            return all.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        internal static void SendMessage(GameObject g, string name, object value)
        {
            bool found = false;
            foreach (Component c in g.components.ToArray())
            {
                if (c is MonoBehaviour m)
                {
                    if (!messages.TryGetValue((m.GetType(), name), out MethodInfo method))
                    {
                        messages[(m.GetType(), name)] = method = Method(m.GetType(), name, 0, 1);
                    }
                    if (method != null)
                    {
                        found = true;
                        Call(m, method, method.GetParameters().Length == 0 ? null : new[] { value });
                    }
                }
            }
            if (!found)
            {
                Debug.LogError("SendMessage " + name + " has no receiver!");
            }
        }

        internal static void SendTrigger(Collider to, Collider other, bool enter)
        {
            if (to.go.inWorld && to.go.activeInHierarchy)
            {
                object[] args = { other };
                foreach (Component c in to.go.components.ToArray())
                {
                    if (c is MonoBehaviour m)
                    {
                        Call(m, enter ? m.Info.enter : m.Info.exit, args);
                    }
                }
            }
        }

        internal static void Quit()
        {
            foreach (MonoBehaviour m in scripts.ToArray())
            {
                if (m.awoken && !m.destroyed)
                {
                    Call(m, m.Info.quit, null);
                }
            }
            quit = true;
        }

        internal static Camera MainCamera()
        {
            foreach (GameObject g in objects)
            {
                Camera c = !g.destroyed && g.tag == "MainCamera" && g.activeInHierarchy ? g.GetComponent<Camera>() : null;
                if (c != null && c.enabled)
                {
                    return c;
                }
            }
            return null;
        }

        // Coroutines.
        internal static Coroutine StartCoroutine(MonoBehaviour m, IEnumerator routine, string method)
        {
            if (!m.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + m.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = m, method = method };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour m, string method)
        {
            foreach (Coroutine co in coroutines)
            {
                if (ReferenceEquals(co.owner, m) && (method == null || co.method == method))
                {
                    co.done = true;
                }
            }
        }

        private static void Step(Coroutine co)
        {
            co.frame = frame;
            while (!co.done)
            {
                IEnumerator e = co.stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    co.done = co.stack.Count == 0;
                    continue;
                }
                co.wake = e.Current is WaitForSeconds wait ? Time.now + wait.seconds : 0;
                co.waitFor = e.Current as Coroutine;
                if (e.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                return;
            }
        }

        // Destroys and scene loads, at the end of the frame.
        internal static void QueueDestroy(Object o)
        {
            if (!(o is null))
            {
                destroyQueue.Add(o);
            }
        }

        private static void ProcessDestroys()
        {
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                DestroyNow(destroyQueue[i]);
            }
            destroyQueue.Clear();
            if (dirty)
            {
                dirty = false;
                objects.RemoveAll(o => o.destroyed);
                scripts.RemoveAll(o => o.destroyed);
                colliders.RemoveAll(o => o.destroyed);
            }
        }

        private static void DestroyNow(Object o)
        {
            // Destroying a Transform is silently ignored here, while Unity logs an error for it.
            if (o.destroyed || o is Transform)
            {
                return;
            }
            dirty = true;
            if (o is GameObject g)
            {
                List<MonoBehaviour> list = Subtree(g, out List<GameObject> all);
                list.ForEach(Disable);
                list.ForEach(m => Call(m, m.awoken ? m.Info.onDestroy : null, null));
                g.tr.parentTr?.children.Remove(g.tr);
                g.tr.parentTr = null;
                foreach (GameObject x in all)
                {
                    x.destroyed = true;
                    x.components.ForEach(c => c.destroyed = true);
                }
                list.ForEach(m => StopCoroutines(m, null));
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour m)
                {
                    Disable(m);
                    Call(m, m.awoken ? m.Info.onDestroy : null, null);
                    StopCoroutines(m, null);
                }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            o.destroyed = true;
        }

        private static void Disable(MonoBehaviour m)
        {
            if (m.live)
            {
                m.live = false;
                Call(m, m.Info.onDisable, null);
            }
        }

        internal static void RequestScene(int buildIndex)
        {
            if (scenes.ContainsKey(buildIndex))
            {
                pendingScene = buildIndex;
            }
            else
            {
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been registered.");
            }
        }

        private static void LoadScene()
        {
            int index = pendingScene;
            pendingScene = -1;
            foreach (GameObject g in objects.ToArray())
            {
                if (g.tr.parentTr is null && !g.ddol)
                {
                    DestroyNow(g);
                }
            }
            ProcessDestroys();
            List<GameObject> made = null;
            try
            {
                made = Detached(() =>
                {
                    scenes[index]();
                    return null;
                }, out GameObject _);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (made != null)
            {
                Commit(made);
                Starts();
            }
        }
    }

    public static class Time
    {
        internal static double now;
        private static double unscaledNow;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time => (float)now;
        public static float unscaledTime => (float)unscaledNow;
        /// <summary>
        /// This is simulated time that grows only by the fixed frame steps, not the real wall-clock
        /// time Unity reports.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledNow;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            now += deltaTime;
            unscaledNow += dt;
        }

        internal static void Reset()
        {
            now = unscaledNow = 0;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class Input
    {
        /// <summary>
        /// Only the left button (0) ever reads as pressed; Unity also reports other mouse buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && Engine.mouseDown;

        public static bool GetKeyDown(KeyCode key) => Engine.keys.Contains(key);
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Home = 278, End,
        Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => (T)Engine.Load(typeof(T), path);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);
    }
}
