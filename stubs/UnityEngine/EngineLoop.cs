// Stand-in for the Unity player loop (engine not available here): the host drives frames with EngineLoop; Time is advanced here only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // Host-facing (not Unity API): runs frames, messages, coroutines and 2D triggers deterministically.
    public static class EngineLoop
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> delayedDestroys = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static readonly Dictionary<Type, int> executionOrders = new Dictionary<Type, int>();
        static int orderCounter;
        static bool booted;

        public static float FrameTime { get; set; } = 1f / 60f;

        // Invokes [RuntimeInitializeOnLoadMethod] static methods of the loaded assemblies once.
        public static void Boot()
        {
            if (booted) return;
            booted = true;
            // The player starts with its data folders in place.
            System.IO.Directory.CreateDirectory(Application.dataPath);
            System.IO.Directory.CreateDirectory(Application.persistentDataPath);
            // The host's thread is the main thread: awaits in game code continue on the frame loop, as in Unity
            // (unless the host brought its own context).
            if (SynchronizationContext.Current == null) SynchronizationContext.SetSynchronizationContext(MainThread);
            var methods = new List<KeyValuePair<int, MethodInfo>>();
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only the game's own assemblies (those built against the engine) are scanned, as Unity does.
                if (asm.IsDynamic || !asm.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine")) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (a != null && m.GetParameters().Length == 0) methods.Add(new KeyValuePair<int, MethodInfo>((int)a.loadType, m));
                    }
            }
            int[] rank = { 4, 3, 1, 2, 0 };
            foreach (var kv in methods.OrderBy(kv => rank[kv.Key]))
            {
                try { kv.Value.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        // One frame: pending Start, FixedUpdate, triggers, Update, coroutines, LateUpdate, timed destroys.
        public static void Step()
        {
            Boot();
            Time.Advance(FrameTime);
            RunStarts();
            // FixedUpdate runs exactly once per Step here, with the same deltaTime as Update,
            // whereas Unity runs it zero or more times per frame at its fixed timestep and reports
            // that fixed step as deltaTime inside FixedUpdate.
            ForEachBehaviour("FixedUpdate");
            Physics2D.Simulate();
            RunStarts();
            ForEachBehaviour("Update");
            RunCoroutines();
            MainThread.Run();
            RunStarts();
            ForEachBehaviour("LateUpdate");
            RunDelayedDestroys();
        }

        static readonly MainThreadContext MainThread = new MainThreadContext();

        // Unity's main-thread synchronization context: what other threads post runs in the next frame.
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback, object)> posted = new System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { posted.Enqueue((d, state)); }
            internal void Run()
            {
                for (int n = posted.Count; n > 0 && posted.TryDequeue(out var item); n--) item.Item1(item.Item2);
            }
        }

        // The application messages Unity sends every live behaviour: OnApplicationFocus(bool), OnApplicationPause(bool), OnApplicationQuit().
        public static void SendApplicationMessage(string message, object arg = null)
        {
            ForEachBehaviour(message, arg);
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        // Steps until the condition holds (checked before each frame); false if maxFrames ran out.
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        // For tests: destroys every live object and clears coroutines, colliders, Time, PlayerPrefs, the Resources cache and loaded scenes.
        public static void Reset()
        {
            foreach (GameObject g in gameObjects.ToList())
                if (g.transform.parentTransform == null) g.DestroyNow();
            gameObjects.Clear();
            behaviours.Clear();
            ordered = null;
            coroutines.Clear();
            delayedDestroys.Clear();
            Physics2D.Clear();
            Time.Reset();
            PlayerPrefs.DeleteAll();
            Resources.ClearCache();
            SceneManagement.SceneManager.Clear();
        }

        internal static int NextOrder() { return ++orderCounter; }

        internal static void Register(GameObject go) { gameObjects.Add(go); }

        internal static void Register(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            ordered = null;
        }

        internal static void OnDestroyed(MonoBehaviour mb)
        {
            behaviours.Remove(mb);
            ordered = null;
            StopCoroutines(mb);
        }

        internal static void ScheduleDestroy(Object obj, double when)
        {
            delayedDestroys.Add(new KeyValuePair<Object, double>(obj, when));
        }

        static void RunDelayedDestroys()
        {
            var due = delayedDestroys.Where(kv => kv.Value <= Time.timeAsDouble + 1e-6).ToList();
            foreach (var kv in due)
            {
                delayedDestroys.Remove(kv);
                Object.Destroy(kv.Key);
            }
        }

        static int ExecutionOrder(Type t)
        {
            if (!executionOrders.TryGetValue(t, out int o))
            {
                o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
                executionOrders[t] = o;
            }
            return o;
        }

        static List<MonoBehaviour> ordered;

        static List<MonoBehaviour> Ordered()
        {
            if (ordered == null) ordered = behaviours.OrderBy(b => ExecutionOrder(b.GetType())).ThenBy(b => b.order).ToList();
            return ordered;
        }

        static void RunStarts()
        {
            while (true)
            {
                List<MonoBehaviour> pending = Ordered().Where(b => !b.started && b.isActiveAndEnabled).ToList();
                if (pending.Count == 0) return;
                foreach (MonoBehaviour b in pending)
                {
                    if (b.started || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    object r = Send(b, "Start");
                    if (r is IEnumerator e && b.isActiveAndEnabled) b.StartCoroutine(e);
                }
            }
        }

        static void ForEachBehaviour(string message, object arg = null)
        {
            foreach (MonoBehaviour b in Ordered())
                if (b.started && FindMessage(b.GetType(), message) != null && b.isActiveAndEnabled) Send(b, message, arg);
        }

        static MethodInfo FindMessage(Type type, string message)
        {
            if (!messageCache.TryGetValue(type, out var byName))
                messageCache[type] = byName = new Dictionary<string, MethodInfo>();
            if (!byName.TryGetValue(message, out MethodInfo found))
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
                byName[message] = found;
            }
            return found;
        }

        // Calls a message method by name if the script defines it; exceptions are logged as Unity does.
        internal static object Send(Component target, string message, object arg = null)
        {
            if (!(target is MonoBehaviour)) return null;
            MethodInfo m = FindMessage(target.GetType(), message);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, owner)) co.done = true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList())
                if (!co.done && Ready(co)) Advance(co);
            coroutines.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine co)
        {
            if (Time.frameCount < co.resumeFrame) return false;
            if (co.waitFor is WaitForSeconds) return Time.timeAsDouble + 1e-6 >= co.resumeTime;
            if (co.waitFor is Coroutine other) return other.done;
            // Any yielded value other than WaitForSeconds, a Coroutine or an IEnumerator simply
            // resumes in the next frame's coroutine pass here, while Unity gives some yield
            // instructions their own timing, for example WaitForEndOfFrame resuming later in the
            // same frame or WaitForFixedUpdate resuming after the fixed step.
            return true;
        }

        // Runs the coroutine up to its next wait.
        static void Advance(Coroutine co)
        {
            co.waitFor = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    co.done = true;
                    Debug.LogException(e);
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitFor = y;
                co.resumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds w) co.resumeTime = Time.timeAsDouble + w.seconds;
                if (y is Coroutine other && other.done) co.waitFor = null;
                return;
            }
        }
    }

    public static class Time
    {
        static double scaledTime, unscaled;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get { return (float)scaledTime; } }
        public static float unscaledTime { get { return (float)unscaled; } }
        /// <summary>
        /// In this stub this is the sum of FrameTime over the stepped frames, whereas Unity reports
        /// real wall-clock time since startup, independent of frame steps.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)unscaled; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static double timeAsDouble { get { return scaledTime; } }
        internal static double unscaledTimeAsDouble { get { return unscaled; } }

        internal static void Advance(float frame)
        {
            unscaledDeltaTime = frame;
            deltaTime = frame * timeScale;
            scaledTime += deltaTime;
            unscaled += frame;
            frameCount++;
        }

        internal static void Reset()
        {
            scaledTime = unscaled = 0;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
