// Stands in for the Unity engine's player loop: it brings built objects alive and steps frames of
// 0.02 s, calling the engine's messages by name on live components, private methods included.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Time advances only through FrameLoop.Step, by a fixed 0.02 s per frame, unlike Unity, where
    /// deltaTime follows the real length of each frame.
    /// </summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class FrameLoop
    {
        private const float FrameSeconds = 0.02f;

        private static readonly List<Component> s_live = new List<Component>();
        private static readonly HashSet<Component> s_started = new HashSet<Component>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        private static int s_frame;

        /// <summary>
        /// Forgets every live object and sets the clock back to 0, as a new scene would.
        /// </summary>
        public static void Reset()
        {
            s_live.Clear();
            s_started.Clear();
            s_coroutines.Clear();
            s_frame = 0;
            Time.time = 0f;
            Time.deltaTime = FrameSeconds;
            Time.fixedDeltaTime = FrameSeconds;
        }

        /// <summary>
        /// Brings a built hierarchy alive: every component in it gets Awake, parents first.
        /// </summary>
        public static void Awaken(GameObject root)
        {
            // Components on inactive objects get Awake here too, while Unity holds Awake back
            // until the GameObject is first active.
            Component[] all = root.transform.GetComponentsInChildren<Component>(true);
            foreach (Component c in all)
            {
                c.gameObject.m_live = true;
                s_live.Add(c);
            }
            foreach (Component c in all)
            {
                Call(c, "Awake", null);
            }
        }

        internal static void Register(Component c)
        {
            s_live.Add(c);
            Call(c, "Awake", null);
        }

        /// <summary>
        /// The live objects in the order they came alive.
        /// </summary>
        public static IEnumerable<GameObject> Objects
        {
            get
            {
                foreach (Component c in s_live.ToArray())
                {
                    if (c is Transform && !c.m_destroyed)
                    {
                        yield return c.gameObject;
                    }
                }
            }
        }

        /// <summary>
        /// One frame: Start where due, FixedUpdate, Update, due coroutines, LateUpdate.
        /// </summary>
        public static void Step()
        {
            s_frame++;
            Time.time = (float)(s_frame * (double)FrameSeconds);
            Time.deltaTime = FrameSeconds;
            Time.fixedDeltaTime = FrameSeconds;

            foreach (Component c in s_live.ToArray())
            {
                if (Runs(c) && s_started.Add(c))
                {
                    Call(c, "Start", null);
                }
            }
            Broadcast("FixedUpdate");
            Broadcast("Update");
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                // A disabled behaviour or an inactive object only pauses its coroutines here. In
                // Unity, disabling the behaviour does not halt them, and deactivating the object
                // stops them for good.
                if (!co.m_done && Runs(co.m_owner) && Time.time >= co.m_resumeAt - 1e-4f)
                {
                    Advance(co);
                }
            }
            s_coroutines.RemoveAll(co => co.m_done);
            Broadcast("LateUpdate");
        }

        private static bool Runs(Component c)
        {
            Behaviour b = c as Behaviour;
            return !c.m_destroyed && c.gameObject.activeInHierarchy && (b == null || b.enabled);
        }

        private static void Broadcast(string message)
        {
            foreach (Component c in s_live.ToArray())
            {
                if (Runs(c) && s_started.Contains(c))
                {
                    Call(c, message, null);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            co.m_owner = owner;
            co.m_routine = routine;
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            if (!co.m_routine.MoveNext())
            {
                co.m_done = true;
                return;
            }
            WaitForSeconds wait = co.m_routine.Current as WaitForSeconds;
            // Every yield but WaitForSeconds resumes one frame later, so yielding another
            // coroutine does not wait for it to finish, as Unity would.
            co.m_resumeAt = Time.time + (wait != null ? wait.m_seconds : 0.001f);
        }

        /// <summary>
        /// Calls the most derived method of that name, public or private, that takes no argument
        /// or one.
        /// </summary>
        internal static void Call(Component c, string message, object arg)
        {
            Type type = c.GetType();
            string key = type.FullName + "." + message + (arg == null ? "" : "/1");
            MethodInfo method;
            if (!s_methods.TryGetValue(key, out method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == message && m.GetParameters().Length == (arg == null ? 0 : 1))
                        {
                            method = m;
                            break;
                        }
                    }
                }
                s_methods[key] = method;
            }
            if (method != null)
            {
                method.Invoke(c, BindingFlags.DoNotWrapExceptions, null, arg == null ? null : new object[] { arg }, null);
            }
        }
    }
}
