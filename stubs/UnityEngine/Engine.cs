// Stand-in for the Unity engine: the player loop, scene loading and the host-side calls that
// drive it (register scene builders, load a scene, run frames, feed input).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Host side of the stand-in: what Unity's player does around the scripts.</summary>
    public static class Engine
    {
        internal static bool Building;
        internal static int SceneId;
        internal static int FrameCount;
        static readonly List<GameObject> s_Roots = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<string> s_SceneNames = new List<string>();
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static string s_PendingScene;
        static int s_PendingDelay;
        static float s_FixedAccumulator;
        internal static string ActiveScene = "";

        /// <summary>Where Debug lines and the engine's own lines go.</summary>
        public static Action<string> Log = Console.WriteLine;

        /// <summary>Errors and exceptions logged since the last Reset.</summary>
        public static int ErrorCount;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested;

        /// <summary>Registers the builder of a scene; the order of registration is the build index.</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (!s_SceneNames.Contains(name)) s_SceneNames.Add(name);
            s_Builders[name] = build;
        }

        public static IList<string> SceneNames { get { return s_SceneNames.AsReadOnly(); } }

        /// <summary>The objects at the top of the current scene's hierarchy.</summary>
        public static GameObject[] RootObjects { get { return s_Roots.ToArray(); } }

        /// <summary>Loads a scene at once, as the player does for the first scene.</summary>
        public static void LoadSceneNow(string name)
        {
            if (!s_Builders.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (var go in s_Roots.ToArray()) DestroyNow(go);
            s_Roots.Clear();
            s_DestroyQueue.Clear();
            Coroutines.Clear();
            SceneId++;
            ActiveScene = name;
            Time.timeSinceLevelLoad = 0;
            Log("[scene] " + name);
            Building = true;
            try { build(); }
            finally { Building = false; }
            foreach (var go in s_Roots.ToArray())
                if (go.activeInHierarchy) Activate(go);
        }

        internal static void RequestScene(string name, int delayFrames)
        {
            s_PendingScene = name;
            s_PendingDelay = delayFrames;
        }

        /// <summary>Clears the whole engine state (for tests that start over).</summary>
        public static void Reset()
        {
            foreach (var go in s_Roots.ToArray()) DestroyNow(go);
            s_Roots.Clear();
            s_Behaviours.Clear();
            s_DestroyQueue.Clear();
            Coroutines.Clear();
            s_SceneNames.Clear();
            s_Builders.Clear();
            s_PendingScene = null;
            s_FixedAccumulator = 0;
            ActiveScene = "";
            ErrorCount = 0;
            QuitRequested = false;
            FrameCount = 0;
            Object.ResetIds();
            // Reset seeds Random with a fixed 0, so runs after a reset repeat the same sequence,
            // whereas Unity's player seeds Random differently on each start.
            Random.InitState(0);
            Time.Reset();
            Input.Reset();
            Physics2D.Reset();
            UI.Selectable.ResetAll();
            EventSystems.EventSystem.ResetAll();
        }

        /// <summary>Makes an object a prefab: kept out of the scene until it is instantiated.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.m_IsPrefab = true;
            RemoveRoot(go);
            return go;
        }

        public static void SetKey(KeyCode key, bool down) { Input.SetKey(key, down); }

        public static void SetAxis(string axis, float value) { Input.SetAxis(axis, value); }

        public static void SetMouse(Vector3 position) { Input.mousePosition = position; }

        public static void SetScroll(Vector2 delta) { Input.mouseScrollDelta = delta; }

        /// <summary>Runs frames for the given seconds of real time, at 60 frames a second.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds * 60));
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        /// <summary>Runs one frame of Unity's player loop.</summary>
        public static void Frame()
        {
            FrameCount++;
            Time.BeginFrame();
            Input.BeginFrame();
            foreach (var mb in s_Behaviours.ToArray()) RunStart(mb);
            s_FixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            while (s_FixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Pass("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameDelta;
            Pass("Update");
            Coroutines.Step();
            Animator.StepAll(Time.deltaTime);
            AudioSource.StepAll();
            ParticleSystem.StepAll(Time.deltaTime);
            UI.Graphic.StepFades();
            Pass("LateUpdate");
            Camera.RenderFrame();
            // Queued destroys are carried out here, after Camera.RenderFrame, so an object
            // destroyed this frame is still rendered once. Unity finishes delayed destruction
            // after the Update loop but before rendering.
            ProcessDestroyQueue();
            if (s_PendingScene != null && s_PendingDelay-- <= 0)
            {
                string scene = s_PendingScene;
                s_PendingScene = null;
                LoadSceneNow(scene);
                SceneManagement.SceneManager.CompletePending();
            }
            Input.EndFrame();
        }

        static void RunStart(MonoBehaviour mb)
        {
            if (mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) return;
            mb.m_Started = true;
            // The value that Call returns is dropped here. A Start declared as an IEnumerator
            // therefore gives back an iterator whose body never runs, while Unity starts such a
            // Start as a coroutine.
            Messages.Call(mb, "Start");
        }

        static void Pass(string message)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled) Messages.Call(mb, message);
        }

        /// <summary>Sends a message to every enabled behaviour of the scene.</summary>
        internal static void Broadcast(string message)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.isActiveAndEnabled) Messages.Call(mb, message);
        }

        internal static void RegisterObject(GameObject go)
        {
            s_Roots.Add(go);
        }

        internal static void AddRoot(GameObject go)
        {
            if (!go.m_IsPrefab && !go.m_Destroyed && !s_Roots.Contains(go)) s_Roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) { s_Roots.Remove(go); }

        internal static void ComponentAdded(Component c, bool wake = true)
        {
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
            c.OnAttached();
            if (!wake || Building || !c.gameObject.activeInHierarchy) return;
            c.OnActiveChanged(true);
            if (c is MonoBehaviour m) Wake(m);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Call(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                Messages.Call(mb, "OnEnable");
            }
        }

        /// <summary>Wakes an object that has become active in the hierarchy, and its active children.</summary>
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed) continue;
                c.OnActiveChanged(true);
                if (c is MonoBehaviour mb) Wake(mb);
                if (!go.activeInHierarchy) return;
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Activate(child.gameObject);
        }

        /// <summary>Disables the behaviours of an object that has left the active hierarchy.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                c.OnActiveChanged(false);
                if (c is MonoBehaviour mb)
                {
                    Coroutines.Stop(mb, x => true);
                    if (mb.m_OnEnableCalled)
                    {
                        mb.m_OnEnableCalled = false;
                        Messages.Call(mb, "OnDisable");
                    }
                }
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Deactivate(child.gameObject);
        }

        internal static void EnableBehaviour(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = true;
            Messages.Call(mb, "OnEnable");
        }

        internal static void DisableBehaviour(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            Messages.Call(mb, "OnDisable");
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj.m_DestroyQueued) return;
            if (delay <= 0) obj.m_DestroyQueued = true;
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ProcessDestroyQueue()
        {
            var due = s_DestroyQueue.FindAll(p => p.Value <= Time.time);
            s_DestroyQueue.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due)
                if (!p.Key.m_Destroyed) DestroyNow(p.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                var parent = go.m_Transform.m_Parent;
                if (parent != null) parent.m_Children.Remove(go.m_Transform);
                s_Roots.Remove(go);
            }
            else if (obj is Component c)
            {
                // A Transform is skipped without any message in this stub. Unity also refuses to
                // destroy a Transform, but it logs an error that says to destroy the GameObject
                // instead.
                if (c is Transform) return;
                if (c is MonoBehaviour mb)
                {
                    Coroutines.Stop(mb, x => true);
                    if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Messages.Call(mb, "OnDisable"); }
                    if (mb.m_Awoken) Messages.Call(mb, "OnDestroy");
                    s_Behaviours.Remove(mb);
                }
                c.OnActiveChanged(false);
                c.m_Destroyed = true;
                c.gameObject.m_Components.Remove(c);
            }
            else obj.m_Destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.m_Components)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_Awoken) Messages.Call(mb, "OnDestroy");
                    s_Behaviours.Remove(mb);
                }
                c.m_Destroyed = true;
            }
            foreach (var child in go.m_Transform.m_Children.ToArray()) DestroyTree(child.gameObject);
            go.m_Destroyed = true;
        }
    }

    /// <summary>Finds and calls the messages that the engine sends by name.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            if (s_Cache.TryGetValue((type, name), out var found)) return found;
            MethodInfo m = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (mi.Name == name && mi.GetParameters().Length <= 2) { m = mi; break; }
            s_Cache[(type, name)] = m;
            return m;
        }

        public static object Call(MonoBehaviour mb, string name, object arg = null)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return null;
            return Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
        }

        public static object CallWith(MonoBehaviour mb, string name, params object[] args)
        {
            foreach (var m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.Name == name && m.GetParameters().Length == args.Length) return Invoke(mb, m, args);
            return null;
        }

        static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
