// Stand-in for the engine's player loop: the host-facing API (frames, reset, scenes, prefabs, application messages, input) and the object registry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>What the host calls: it steps frames, builds scenes and prefabs, feeds input and sends application messages.</summary>
    public static class Engine
    {
        /// <summary>The fixed, unscaled length of one frame in seconds.</summary>
        public const float FrameTime = 1f / 30f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        static bool[] mouseHeld = new bool[3];
        internal static Touch[] touches = new Touch[0];
        internal static Vector3 mousePosition;
        static int defer;
        static string persistentDataPath;

        /// <summary>Builds the objects of a scene by name; called by a scene load, before sceneLoaded. Awake/OnEnable of what it builds run after it returns.</summary>
        public static Action<string> SceneBuilder { get; set; }

        /// <summary>Raised once a frame after the behaviours' Update, before the coroutines resume: the tween stand-ins run on it.</summary>
        public static event Action FrameUpdate;

        /// <summary>Raised by <see cref="Reset"/>, for stand-ins that keep state of their own.</summary>
        public static event Action Resetting;

        /// <summary>
        /// When set, what a scene builds and every clone get blank stand-ins for the null engine references their components
        /// serialize (those the predicate takes), as a scene or prefab would have wired them: a component field gets the
        /// object's own component of that type if it has one, else a blank child named after the field carrying that type
        /// (of an engine type, its first concrete kind); a GameObject or Transform field a blank child; when the name says
        /// prefab, popup or content view, a blank prefab instead. Blanks are wired in turn, to a depth of WireDepth.
        /// A Sprite, Material or other asset gets a blank instance; arrays and lists stay empty. A blank object carries any
        /// component its code asks it for: GetComponent adds it (wired) on first ask.
        /// </summary>
        public static Predicate<FieldInfo> AutoWire { get; set; }

        /// <summary>Debug.isDebugBuild (false: a release build).</summary>
        public static bool DebugBuild { get; set; }

        /// <summary>Application.internetReachability.</summary>
        public static NetworkReachability Reachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Set when the game calls Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Application.persistentDataPath: set here, else from the env var GAME_PERSISTENT_DATA_PATH, else a folder under the temp dir.</summary>
        public static string PersistentDataPath
        {
            get
            {
                if (persistentDataPath == null)
                    persistentDataPath = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(persistentDataPath);
                return persistentDataPath;
            }
            set
            {
                persistentDataPath = value;
                PlayerPrefs.Unload();
            }
        }

        /// <summary>A prefab root: it and what is put under it stay out of the world (no messages, not found) until instantiated.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, true, false);

        /// <summary>Runs frames: time advances by FrameTime each (scaled by Time.timeScale for game time).</summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                Frame();
        }

        /// <summary>Drops every object, routine and pending load silently and puts time, input and caches back to the start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                    c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            operations.Clear();
            keysHeld.Clear();
            keysNow = new HashSet<KeyCode>();
            keysBefore = new HashSet<KeyCode>();
            mouseHeld = new bool[3];
            mouseNow = new bool[3];
            mouseBefore = new bool[3];
            touches = new Touch[0];
            mousePosition = Vector3.zero;
            defer = 0;
            QuitRequested = false;
            Time.Reset();
            SceneManager.Reset();
            Application.Reset();
            PlayerPrefs.Unload();
            Resources.Unload();
            Random.InitState(0);
            Resetting?.Invoke();
        }

        public static void SendApplicationPause(bool paused) => Broadcast("OnApplicationPause", paused);

        public static void SendApplicationFocus(bool focused) => Broadcast("OnApplicationFocus", focused);

        public static void SendApplicationQuit()
        {
            Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        /// <summary>The engine quits: OnApplicationQuit (unless Application.Quit has sent it), then every object is destroyed (OnDisable, OnDestroy).</summary>
        public static void Quit()
        {
            if (!QuitRequested)
                SendApplicationQuit();
            QuitRequested = true;
            foreach (GameObject root in SceneRoots())
                DestroyNow(root);
        }

        /// <summary>Holds a key down (true) or lets it go (false) from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held)
                keysHeld.Add(key);
            else
                keysHeld.Remove(key);
        }

        /// <summary>Moves the mouse and holds or lets go of its left button from the next frame on.</summary>
        public static void SetMouse(Vector3 position, bool leftButton)
        {
            mousePosition = position;
            mouseHeld[0] = leftButton;
        }

        // Input as this frame sees it (latched at the frame's start) and as the frame before saw it.
        static HashSet<KeyCode> keysNow = new HashSet<KeyCode>(), keysBefore = new HashSet<KeyCode>();
        static bool[] mouseNow = new bool[3], mouseBefore = new bool[3];

        internal static bool KeyHeld(KeyCode key) => keysNow.Contains(key);
        internal static bool KeyDown(KeyCode key) => keysNow.Contains(key) && !keysBefore.Contains(key);
        internal static bool KeyUp(KeyCode key) => !keysNow.Contains(key) && keysBefore.Contains(key);
        internal static bool MouseHeld(int b) => mouseNow[b];
        internal static bool MouseDown(int b) => mouseNow[b] && !mouseBefore[b];
        internal static bool MouseUp(int b) => !mouseNow[b] && mouseBefore[b];

        // ---- the frame ----

        static void Frame()
        {
            keysBefore = keysNow;
            keysNow = new HashSet<KeyCode>(keysHeld);
            mouseBefore = mouseNow;
            mouseNow = (bool[])mouseHeld.Clone();

            Time.Advance(FrameTime);
            RunDestroys();
            foreach (AsyncOperation op in operations.ToArray())
            {
                if (!op.isDone && op.step())
                {
                    operations.Remove(op);
                    op.Finish();
                }
            }

            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour b in behaviours.ToArray())
                {
                    if (!b.started && b.enableSent && !b.destroyed)
                    {
                        b.started = true;
                        any = true;
                        Send(b, "Start", null);
                    }
                }
                if (!any)
                    break;
            }

            CallAll("FixedUpdate");
            CallAll("Update");
            FrameUpdate?.Invoke();
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && !(co.wait is WaitForEndOfFrame) && co.Ready())
                    co.Advance();
            CallAll("LateUpdate");
            CallAll("OnGUI");
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && co.wait is WaitForEndOfFrame)
                    co.Advance();
            RunDestroys();

            coroutines.RemoveAll(c => c.done);
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && b.enableSent && !b.destroyed)
                    Send(b, message, null);
        }

        static void Broadcast(string message, object arg)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.awoken && !b.destroyed && b.m_GameObject.IsLive)
                    Send(b, message, arg);
        }

        // ---- messages ----

        static MethodInfo FindMessage(Type type, string name, bool withArg)
        {
            var key = (type, name);
            if (messages.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == (withArg ? 1 : 0))
                    {
                        found = m;
                        break;
                    }
                }
            }
            messages[key] = found;
            return found;
        }

        /// <summary>Calls a message method by name if the object's class (or a base) has one; an IEnumerator result runs as a coroutine.</summary>
        internal static void Send(Object target, string name, object arg)
        {
            MethodInfo m = FindMessage(target.GetType(), name, arg != null);
            if (m == null)
                return;
            try
            {
                object result = m.Invoke(target, arg != null ? new[] { arg } : null);
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                    mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void SendScriptableObjectMessages(ScriptableObject so)
        {
            Send(so, "Awake", null);
            Send(so, "OnEnable", null);
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            go.sceneName = SceneManager.loadingScene ?? SceneManager.activeScene;
            objects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects() => objects.ToArray().Where(o => o.IsLive);

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in LiveObjects())
            {
                if (type.IsInstanceOfType(go))
                    yield return go;
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c))
                        yield return c;
            }
        }

        internal static void KeepOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
                return;
            GameObject root = go.Root;
            root.keepOnLoad = true;
            foreach (GameObject g in Subtree(root))
                g.sceneName = "DontDestroyOnLoad";
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform c in list[i].m_Transform.children)
                    list.Add(c.m_GameObject);
            return list;
        }

        /// <summary>The root objects of the world that a scene load or unload may remove.</summary>
        internal static List<GameObject> SceneRoots() => objects.Where(o => !o.destroyed && !o.isAsset && o.m_Transform.m_Parent == null).ToList();

        /// <summary>Suspends Awake/OnEnable while a scene or a clone is built; they run for all of it once it is done.</summary>
        internal static void Build(Action build)
        {
            defer++;
            try
            {
                build();
            }
            finally
            {
                defer--;
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(RectTransform))
                return MakeRect(go);
            if (typeof(Transform).IsAssignableFrom(type))
                return go.transform;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!req.m_Type0.IsAbstract && !go.components.Any(c => req.m_Type0.IsInstanceOfType(c)))
                    AddComponent(go, req.m_Type0);
            var comp = (Component)Activator.CreateInstance(type, true);
            comp.m_GameObject = go;
            go.components.Add(comp);
            Serializer.FillNulls(comp);
            if (comp is MonoBehaviour mb)
                behaviours.Add(mb);
            if (defer == 0)
                Refresh(comp);
            return comp;
        }

        static RectTransform MakeRect(GameObject go)
        {
            if (go.m_Transform is RectTransform r)
                return r;
            Transform old = go.m_Transform;
            var rect = new RectTransform { m_GameObject = go };
            rect.m_Parent = old.m_Parent;
            rect.m_LocalRotation = old.m_LocalRotation;
            rect.m_LocalScale = old.m_LocalScale;
            if (old.m_Parent != null)
                old.m_Parent.children[old.m_Parent.children.IndexOf(old)] = rect;
            foreach (Transform c in old.children)
            {
                c.m_Parent = rect;
                rect.children.Add(c);
            }
            rect.localPosition = old.m_LocalPosition;
            go.components[0] = rect;
            go.m_Transform = rect;
            old.destroyed = true;
            return rect;
        }

        /// <summary>
        /// Brings the messages of the object (and its children) in line with its state: Awake once live, OnEnable/OnDisable
        /// as it turns on or off; once all have woken, OnApplicationPause(false) to each that just woke, as a starting object gets.
        /// </summary>
        internal static void Refresh(GameObject go, bool subtree)
        {
            if (defer > 0)
                return;
            var woken = new List<MonoBehaviour>();
            foreach (GameObject g in subtree ? Subtree(go) : new List<GameObject> { go })
                foreach (Component c in g.components.ToArray())
                    Refresh(c, woken);
            foreach (MonoBehaviour mb in woken)
                if (!mb.destroyed && mb.m_GameObject.IsLive)
                    Send(mb, "OnApplicationPause", false);
        }

        /// <summary>The same for one component (a new one, or one turned on or off, awakes alone as in the engine).</summary>
        internal static void Refresh(Component c, List<MonoBehaviour> woken = null)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed)
                return;
            GameObject g = mb.m_GameObject;
            bool woke = !mb.awoken && g.IsLive;
            if (woke)
            {
                mb.awoken = true;
                Send(mb, "Awake", null);
            }
            bool on = mb.awoken && mb.enabled && !mb.destroyed && g.IsLive;
            if (on && !mb.enableSent)
            {
                mb.enableSent = true;
                Send(mb, "OnEnable", null);
            }
            else if (!on && mb.enableSent)
            {
                mb.enableSent = false;
                Send(mb, "OnDisable", null);
            }
            if (woke && woken != null)
                woken.Add(mb);
            else if (woke && !mb.destroyed && g.IsLive)
                Send(mb, "OnApplicationPause", false);
            if (!g.IsLive)
                StopRoutines(mb);
        }

        /// <summary>OnTransformChildrenChanged to the enabled behaviours of a transform whose children changed.</summary>
        internal static void ChildrenChanged(Transform t)
        {
            if (t == null)
                return;
            foreach (Component c in t.m_GameObject.components.ToArray())
                if (c is MonoBehaviour mb && mb.enableSent && !mb.destroyed)
                    Send(mb, "OnTransformChildrenChanged", null);
        }

        static void StopRoutines(MonoBehaviour mb)
        {
            foreach (Coroutine co in coroutines)
                if (co.owner == mb)
                    co.Stop();
        }

        // ---- destroy ----

        internal static void DestroyLater(Object obj, float delay)
        {
            if ((object)obj != null)
                pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            foreach (var p in pendingDestroys.ToArray())
            {
                if (p.Value <= Time.time)
                {
                    pendingDestroys.Remove(p);
                    DestroyNow(p.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj))
                return;
            if (obj is GameObject go)
            {
                List<GameObject> tree = Subtree(go);
                go.destroying = true;
                Refresh(go, true);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken)
                            Send(mb, "OnDestroy", null);
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                }
                go.m_Transform.m_Parent?.children.Remove(go.m_Transform);
                ChildrenChanged(go.m_Transform.m_Parent);
            }
            else if (obj is Component comp && !(obj is Transform))
            {
                comp.destroyed = true;
                if (comp is MonoBehaviour mb)
                {
                    if (mb.enableSent)
                    {
                        mb.enableSent = false;
                        Send(mb, "OnDisable", null);
                    }
                    StopRoutines(mb);
                    if (mb.awoken)
                        Send(mb, "OnDestroy", null);
                }
                comp.m_GameObject.components.Remove(comp);
            }
            else if (!(obj is Transform))
            {
                obj.destroyed = true;
            }
        }

        // ---- placeholder wiring ----

        const int WireDepth = 8;

        /// <summary>Runs the host's SceneBuilder and wires what it built.</summary>
        internal static void BuildScene(string scene)
        {
            int first = objects.Count;
            SceneBuilder?.Invoke(scene);
            if (AutoWire != null)
                foreach (GameObject go in objects.Skip(first).Where(o => !o.isAsset && o.m_Transform.m_Parent == null).ToArray())
                    Wire(go, 0);
        }

        static void Wire(GameObject go, int depth)
        {
            foreach (GameObject g in Subtree(go))
                foreach (Component c in g.components.ToArray())
                    foreach (FieldInfo f in Serializer.Fields(c.GetType()))
                        if (typeof(Object).IsAssignableFrom(f.FieldType) && (object)f.GetValue(c) == null && AutoWire(f))
                            f.SetValue(c, Blank(g, f, depth));
        }

        static Object Blank(GameObject owner, FieldInfo field, int depth)
        {
            Type type = field.FieldType;
            // A field named contentView alone is the view's own container; a longer name with it names a prefab.
            bool prefab = new[] { "prefab", "popup", "contentview" }.Any(w => field.Name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)
                && field.Name != "contentView";
            Component own = typeof(Transform).IsAssignableFrom(type) || prefab ? null : owner.components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
            if (own != null)
                return own;
            if (type.IsAbstract && type.Assembly == typeof(Object).Assembly)
                type = type.Assembly.GetTypes().Where(t => !t.IsAbstract && type.IsAssignableFrom(t)).OrderBy(t => t.Name).FirstOrDefault() ?? type;
            if (type.IsAbstract || type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour))
                return null;
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                return typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
            if (depth >= WireDepth)
                return null;
            var go = new GameObject(field.Name, prefab, prefab || type == typeof(RectTransform) || owner.m_Transform is RectTransform) { blank = true };
            if (!prefab)
                go.m_Transform.SetParent(owner.m_Transform, false);
            if (go.m_Transform is RectTransform rt)
                Fill(rt);
            Component comp = type == typeof(GameObject) || typeof(Transform).IsAssignableFrom(type) ? go.m_Transform : AddComponent(go, type);
            Wire(go, depth + 1);
            return type == typeof(GameObject) ? go : comp;
        }

        /// <summary>Stretches the rect over its parent's, as a scene's UI containers are set (blanks and the host's scene children).</summary>
        public static void Fill(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
        }

        /// <summary>What a blank adds when its code asks it for a component it lacks: the component, wired, then awake.</summary>
        internal static Component AddPart(GameObject go, Type type)
        {
            Component comp = null;
            Build(() =>
            {
                comp = AddComponent(go, type);
                if (AutoWire != null)
                    Wire(go, 1);
            });
            Refresh(comp);
            return comp;
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (!Object.Alive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy = Serializer.CloneAsset(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = null;
            Build(() =>
            {
                root = CloneTree(src, map);
                root.m_Name = src.m_Name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component from && !(from is Transform))
                        Serializer.CopyFields(from, (Component)pair.Value, map);
                if (AutoWire != null)
                    Wire(root, 0);
                if (parent != null)
                    root.m_Transform.SetParent(parent, false);
                if (placed)
                {
                    root.m_Transform.position = position;
                    root.m_Transform.rotation = rotation;
                }
                else if (parent == null)
                {
                    root.m_Transform.position = src.m_Transform.position;
                    root.m_Transform.rotation = src.m_Transform.rotation;
                }
            });
            Refresh(root, true);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.m_Name, false, src.m_Transform is RectTransform)
            {
                m_ActiveSelf = src.m_ActiveSelf,
                blank = src.blank,
                tag = src.tag,
                layer = src.layer,
            };
            Transform st = src.m_Transform, dt = dst.m_Transform;
            dt.m_LocalPosition = st.m_LocalPosition;
            dt.m_LocalRotation = st.m_LocalRotation;
            dt.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform sr)
                ((RectTransform)dt).CopyRect(sr);
            map[src] = dst;
            map[st] = dt;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed)
                    continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = dst;
                dst.components.Add(copy);
                if (copy is Behaviour b)
                    b.m_Enabled = ((Behaviour)c).m_Enabled;
                if (copy is MonoBehaviour mb)
                    behaviours.Add(mb);
                map[c] = copy;
            }
            foreach (Transform child in st.children)
            {
                GameObject cc = CloneTree(child.m_GameObject, map);
                cc.m_Transform.m_Parent = dt;
                dt.children.Add(cc.m_Transform);
            }
            return dst;
        }
    }
}
