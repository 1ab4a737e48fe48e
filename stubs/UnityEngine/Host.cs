// Stand-in for the engine: the host side (frame loop, reset, prefabs, resources), messages by name, and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // The part of the engine that a host program (the example or a test) drives.
    public static class Host
    {
        internal static bool s_InFrame;
        internal static readonly List<GameObject> s_Roots = new List<GameObject>();
        internal static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        static readonly List<KeyValuePair<Object, double>> s_Destroys = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, int> s_Orders = new Dictionary<Type, int>();

        // Raised by Reset so that the other stand-ins clear their static state.
        public static event Action OnReset;

        // One frame: Time, Input, Start, Update, coroutines, Invoke timers, LateUpdate, end-of-frame coroutines, destroys.
        public static void Frame(float dt = 1f / 60f)
        {
            s_InFrame = true;
            try
            {
                Time.Advance(dt);
                Input.FrameUpdate();
                // The frame runs no physics step, so FixedUpdate is never sent; Unity calls
                // FixedUpdate before Update at Time.fixedDeltaTime intervals.
                foreach (Behaviour b in Snapshot())
                {
                    if (!b.m_Started && IsRunning(b))
                    {
                        b.m_Started = true;
                        Send(b, "Start");
                    }
                }
                foreach (Behaviour b in Snapshot())
                    if (b.m_Started && IsRunning(b))
                        Send(b, "Update");
                CoroutineRunner.Resume(false);
                CoroutineRunner.RunInvokes();
                foreach (Behaviour b in Snapshot())
                    if (b.m_Started && IsRunning(b))
                        Send(b, "LateUpdate");
                CoroutineRunner.Resume(true);
                RunDestroys();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        public static void Frames(int n, float dt = 1f / 60f)
        {
            for (int i = 0; i < n; i++)
                Frame(dt);
        }

        public static void RunFor(float seconds, float dt = 1f / 60f) => Frames((int)Math.Ceiling(seconds / dt - 1e-3), dt);

        // Destroys every scene object and prefab, clears Resources, Input, Time and the log, then raises OnReset.
        public static void Reset()
        {
            s_InFrame = false;
            foreach (GameObject root in s_Roots.ToArray())
                if (!root.m_IsAsset)
                    root.DestroyNow();
            foreach (GameObject root in s_Roots.ToArray())
                root.DestroyNow();
            s_Roots.Clear();
            s_Behaviours.Clear();
            s_Destroys.Clear();
            CoroutineRunner.Clear();
            Resources.s_Assets.Clear();
            Input.ResetAll();
            Time.ResetAll();
            Random.InitState(0);
            Screen.width = 1920;
            Screen.height = 1080;
            Application.platform = RuntimePlatform.LinuxPlayer;
            GUI.backgroundColor = Color.white;
            Debug.Messages.Clear();
            OnReset?.Invoke();
        }

        // A prefab asset: it and everything parented under it stay out of the frame loop until instantiated.
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var go = new GameObject(name, Array.IndexOf(components, typeof(RectTransform)) >= 0, true);
            foreach (Type t in components)
                go.AddComponent(t);
            return go;
        }

        public static void AddResource(string path, Object asset) => Resources.s_Assets[path] = asset;

        internal static void ScheduleDestroy(Object obj, float delay) => s_Destroys.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + delay));

        static void RunDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = s_Destroys.FindAll(d => d.Value <= Time.s_Time + CoroutineRunner.Epsilon);
                if (due.Count == 0)
                    return;
                s_Destroys.RemoveAll(d => d.Value <= Time.s_Time + CoroutineRunner.Epsilon);
                foreach (var d in due)
                    if (!Object.IsNull(d.Key))
                        d.Key.DestroyNow();
            }
        }

        static bool IsRunning(Behaviour b) => !b.m_Destroyed && b.m_OnEnabled && b.gameObject.IsLive;

        // The live behaviours in execution order, then creation order.
        static List<Behaviour> Snapshot()
        {
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            var list = new List<Behaviour>(s_Behaviours);
            list.Sort((a, b) =>
            {
                int c = Order(a.GetType()).CompareTo(Order(b.GetType()));
                // Ties fall back to creation order, which is a fixed rule here; Unity guarantees
                // no order among scripts with equal execution order.
                return c != 0 ? c : a.m_Seq.CompareTo(b.m_Seq);
            });
            return list;
        }

        static int Order(Type t)
        {
            if (!s_Orders.TryGetValue(t, out int order))
            {
                var attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true);
                s_Orders[t] = order = attr != null ? attr.order : 0;
            }
            return order;
        }

        internal static void UpdateLifeTree(GameObject go)
        {
            var objects = new List<GameObject>();
            AddPreOrder(go, objects, false);
            foreach (GameObject g in objects)
                foreach (Component c in g.m_Components.ToArray())
                    c.UpdateLife();
        }

        internal static void AddPreOrder(GameObject go, List<GameObject> into, bool activeOnly)
        {
            if (activeOnly && !go.m_ActiveSelf)
                return;
            into.Add(go);
            foreach (Transform child in go.transform.m_Children.ToArray())
                AddPreOrder(child.gameObject, into, activeOnly);
        }

        // Transform messages go to the components of live objects only.
        internal static void SendToComponents(GameObject go, string method)
        {
            foreach (Component c in go.m_Components.ToArray())
                if (!c.m_Destroyed && c.m_Awoken && go.IsLive)
                    Send(c, method);
        }

        // Finds a parameterless instance method by name, whatever its access, in the type or its bases.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out MethodInfo found))
                return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            s_Methods[(type, name)] = found;
            return found;
        }

        // Calls a message; an exception is logged as the engine does, and an IEnumerator result starts a coroutine.
        internal static void Send(Object target, string method)
        {
            MethodInfo m = FindMethod(target.GetType(), method);
            if (m == null)
                return;
            try
            {
                object result = m.Invoke(target, null);
                // Any message that returns an IEnumerator becomes a coroutine here, whereas Unity
                // refuses an Update coroutine with a script error.
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                    mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
        }
    }

    public static class Time
    {
        internal static double s_Time, s_Unscaled, s_Real;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time => (float)s_Time;
        public static float unscaledTime => (float)s_Unscaled;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// This is only stored; nothing in Host.Frame reads it.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            // No cap applies here; Unity limits deltaTime by Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            s_Time += deltaTime;
            s_Unscaled += dt;
            s_Real += dt;
        }

        internal static void ResetAll()
        {
            s_Time = s_Unscaled = s_Real = 0;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
        }
    }
}
