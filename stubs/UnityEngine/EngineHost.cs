// Stand-in for the Unity engine: the host that runs frames, lifecycle methods and coroutines.
// Examples and tests drive it in place of the engine's player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Action> posted = new List<Action>();
        static float lastFrameTime = -1;

        /// <summary>
        /// Runs the action at the start of the next frame, as a plug-in's callback from the device.
        /// </summary>
        public static void NextFrame(Action action)
        {
            posted.Add(action);
        }

        /// <summary>
        /// One frame: posted callbacks, Start for new components, Update, then coroutines.
        /// </summary>
        public static void Frame()
        {
            float now = Time.realtimeSinceStartup;
            Time.deltaTime = lastFrameTime < 0 ? 0 : now - lastFrameTime;
            lastFrameTime = now;
            var actions = posted.ToList();
            posted.Clear();
            foreach (var action in actions) action();
            foreach (var c in pendingStart.ToList())
            {
                if (c.destroyed || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                pendingStart.Remove(c);
                c.started = true;
                Call(c, "Start");
            }
            foreach (var go in objects.ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components.OfType<MonoBehaviour>().ToList())
                    if (c.started && c.enabled && !c.destroyed) Call(c, "Update");
            }
            foreach (var co in coroutines.ToList())
                if (coroutines.Contains(co)) co.Step();
            Time.frameCount++;
        }

        public static bool IsIdle
        {
            get { return posted.Count == 0 && coroutines.Count == 0 && !pendingStart.Any(c => c.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Runs frames, about 100 a second, until the condition holds or the time is up.
        /// </summary>
        public static bool Run(Func<bool> until, float timeoutSeconds)
        {
            float end = Time.realtimeSinceStartup + timeoutSeconds;
            while (!until())
            {
                if (Time.realtimeSinceStartup > end) return false;
                Frame();
                Thread.Sleep(10);
            }
            return true;
        }

        public static bool RunUntilIdle(float timeoutSeconds)
        {
            Frame();
            return Run(() => IsIdle, timeoutSeconds);
        }

        /// <summary>
        /// Loading another scene destroys every root object not kept by DontDestroyOnLoad.
        /// </summary>
        public static void LoadScene()
        {
            foreach (var go in objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToList())
                DestroyObject(go);
        }

        public static void Quit()
        {
            foreach (var c in objects.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()))
                if (!c.destroyed) Call(c, "OnApplicationQuit");
            PlayerPrefs.Save();
            Reset();
        }

        /// <summary>
        /// Destroys every object and forgets all coroutines and callbacks: an empty scene.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in objects.Where(g => g.transform.parent == null).ToList())
                DestroyObject(go);
            coroutines.Clear();
            pendingStart.Clear();
            posted.Clear();
        }

        internal static void Enable(MonoBehaviour c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
                if (c.destroyed) return;
            }
            if (c.enabled) Call(c, "OnEnable");
            if (!c.started && !pendingStart.Contains(c)) pendingStart.Add(c);
        }

        internal static void Disable(MonoBehaviour c)
        {
            if (c.awoken && c.enabled) Call(c, "OnDisable");
            StopCoroutines(c);
        }

        internal static void DestroyObject(GameObject root)
        {
            if (root.destroyed) return;
            var subtree = root.transform.Subtree().Select(t => t.gameObject).ToList();
            foreach (var go in subtree)
            {
                bool active = go.activeInHierarchy;
                foreach (var c in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (active) Disable(c);
                    if (c.awoken) Call(c, "OnDestroy");
                }
            }
            root.transform.SetParent(null);
            foreach (var go in subtree)
            {
                go.destroyed = true;
                objects.Remove(go);
                foreach (var c in go.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb) Forget(mb);
                }
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (c.gameObject.activeInHierarchy) Disable(mb);
                if (mb.awoken) Call(mb, "OnDestroy");
                Forget(mb);
            }
            c.gameObject.components.Remove(c);
            c.destroyed = true;
        }

        static void Forget(MonoBehaviour c)
        {
            StopCoroutines(c);
            pendingStart.Remove(c);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            coroutines.RemoveAll(co => co.owner == owner);
        }

        internal static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
        }

        /// <summary>
        /// Finds a method by name on the type or its bases, of any visibility, with at most one
        /// parameter; one with the wanted parameter count is preferred.
        /// </summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.GetParameters().Length > 1) continue;
                    if (m.GetParameters().Length == Math.Max(parameterCount, 0)) return m;
                    if (found == null) found = m;
                }
            }
            return found;
        }

        /// <summary>
        /// Calls a lifecycle method by name. Its exception is logged and the frame goes on, as in the
        /// engine.
        /// </summary>
        static void Call(MonoBehaviour c, string name)
        {
            MethodInfo method = FindMethod(c.GetType(), name, 0);
            if (method == null || method.GetParameters().Length != 0) return;
            try
            {
                method.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        /// <summary>
        /// Resumes the routine unless what it yielded is still waiting. An exception ends the
        /// coroutine and is logged.
        /// </summary>
        internal void Step()
        {
            object current = routine.Current;
            if (current is WaitForSeconds wait && Time.realtimeSinceStartup < wait.until) return;
            if (current is Coroutine nested && !nested.done) return;
            try
            {
                if (!routine.MoveNext()) EngineHost.Finish(this);
                else if (routine.Current is WaitForSeconds next) next.until = Time.realtimeSinceStartup + next.seconds;
            }
            catch (System.Exception e)
            {
                EngineHost.Finish(this);
                Debug.LogError(e);
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
