// Stand-in for the Unity engine: the frame loop that the start and the tests drive, on virtual time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// One call of <see cref="Frame"/> runs one frame: input, due async operations (web requests,
    /// scene loads), Start, Update, coroutines, LateUpdate, queued SDK answers, <see cref="PluginUpdate"/>,
    /// WaitForEndOfFrame coroutines, end-of-frame destroys. Time advances DeltaTime a frame.
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>Virtual time step per frame (tests may set it; Reset puts back 1/30).</summary>
        public static float DeltaTime = 1f / 30f;

        /// <summary>Raised once a frame after LateUpdate and the queued SDK answers (tweens, the GameSparks server).</summary>
        public static event Action PluginUpdate;

        /// <summary>Stand-in only: raised at the end of Reset, so plugin stand-ins can drop their state.</summary>
        public static event Action AfterReset;

        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<Component> Components = new List<Component>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<int, Action>> s_ops = new List<KeyValuePair<int, Action>>();
        static readonly List<KeyValuePair<Object, double>> s_destroys = new List<KeyValuePair<Object, double>>();
        static readonly Queue<Action> s_sdkAnswers = new Queue<Action>();

        internal static int FrameCount;
        internal static double Now;
        internal static double LevelLoadTime;
        internal static bool InEndOfFrame;

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        /// <summary>Runs frames until done() is true (checked before each frame); false after maxFrames.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Frame();
            }
            return done();
        }

        public static void Frame()
        {
            FrameCount++;
            if (FrameCount > 1) Now += DeltaTime;
            Input.BeginFrame();

            var dueOps = new List<Action>();
            for (int i = 0; i < s_ops.Count; i++)
                if (s_ops[i].Key <= FrameCount) { dueOps.Add(s_ops[i].Value); s_ops.RemoveAt(i--); }
            foreach (Action a in dueOps) Safe(a);

            Components.RemoveAll(c => c._destroyed);
            Component[] snapshot = Components.ToArray();
            foreach (Component c in snapshot)
            {
                if (c._started || !Runnable(c)) continue;
                c._started = true;
                IEnumerator routine = Lifecycle.Call(c, Lifecycle.Start) as IEnumerator;
                if (routine != null && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine(routine);
            }
            foreach (Component c in snapshot)
                if (c._started && Runnable(c)) Lifecycle.Call(c, Lifecycle.Update);

            RunCoroutines(false);

            foreach (Component c in snapshot)
                if (c._started && Runnable(c)) Lifecycle.Call(c, Lifecycle.LateUpdate);

            // An answer queued by an answer waits for the next frame; a Reset in one drops the rest.
            for (int n = s_sdkAnswers.Count; n > 0 && s_sdkAnswers.Count > 0; n--) Safe(s_sdkAnswers.Dequeue());
            if (PluginUpdate != null)
                foreach (Action a in PluginUpdate.GetInvocationList()) Safe(a);

            InEndOfFrame = true;
            RunCoroutines(true);
            InEndOfFrame = false;

            for (int guard = 0; guard < 100; guard++)
            {
                var due = new List<Object>();
                for (int i = 0; i < s_destroys.Count; i++)
                    if (s_destroys[i].Value <= Now + 1e-6) { due.Add(s_destroys[i].Key); s_destroys.RemoveAt(i--); }
                if (due.Count == 0) break;
                foreach (Object o in due) Object.DestroyNow(o);
            }
            Coroutines.RemoveAll(co => co.Finished);
        }

        static bool Runnable(Component c)
        {
            return !c._destroyed && c._awoken && c.IsEnabled && c._gameObject.activeInHierarchy;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in Coroutines.ToArray())
                if (co.Ready(endOfFrame)) co.Step();
        }

        static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Runs the action at the start of the next frame (completes async operations).</summary>
        internal static void NextFrame(Action a)
        {
            s_ops.Add(new KeyValuePair<int, Action>(FrameCount + 1, a));
        }

        /// <summary>Stand-in only: an SDK stand-in's answer (ads, store), run in order at the next
        /// PluginUpdate step, before its handlers; Reset drops those pending.</summary>
        public static void QueueSdkAnswer(Action a)
        {
            s_sdkAnswers.Enqueue(a);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_destroys.Add(new KeyValuePair<Object, double>(obj, Now + Math.Max(0f, delay)));
        }

        /// <summary>Destroys every object (OnDisable/OnDestroy run), clears coroutines, pending operations,
        /// scenes, loaded bundles and caches, input, and sets time and frame count back to zero.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObjects.ToArray())
                if (!go._destroyed && go.transform.parent == null) Safe(() => Object.DestroyNow(go));
            foreach (Component c in Components) c._destroyed = true;
            foreach (GameObject go in GameObjects) go._destroyed = true;
            GameObjects.Clear();
            Components.Clear();
            foreach (Coroutine co in Coroutines.ToArray()) co.Finished = true;
            Coroutines.Clear();
            s_ops.Clear();
            s_destroys.Clear();
            s_sdkAnswers.Clear();
            FrameCount = 0;
            Now = 0;
            LevelLoadTime = 0;
            InEndOfFrame = false;
            DeltaTime = 1f / 30f;
            SceneManagement.SceneManager.ResetScenes();
            Resources.ClearCache();
            AssetBundle.ResetLoaded();
            PlayerPrefs.ClearCache();
            Input.ResetState();
            if (AfterReset != null) AfterReset();
        }
    }

    /// <summary>Finds and calls Unity messages by reflection (private or public, most derived declaration).</summary>
    internal static class Lifecycle
    {
        internal const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, LateUpdate = 4, OnDisable = 5, OnDestroy = 6;
        static readonly string[] Names = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
        static readonly Dictionary<Type, MethodInfo[]> s_cache = new Dictionary<Type, MethodInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static object Call(Component c, int which)
        {
            MethodInfo[] ms;
            Type t = c.GetType();
            if (!s_cache.TryGetValue(t, out ms))
            {
                ms = new MethodInfo[Names.Length];
                for (int i = 0; i < Names.Length; i++) ms[i] = Find(t, Names[i]);
                s_cache[t] = ms;
            }
            return ms[which] == null ? null : Invoke(c, ms[which], null);
        }

        static MethodInfo Find(Type t, string name)
        {
            for (; t != null && t != typeof(Component); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        /// <summary>A method named name taking no argument or one (the value).</summary>
        internal static MethodInfo FindMessage(Type t, string name, object value, bool hasValue)
        {
            for (; t != null && t != typeof(Component); t = t.BaseType)
            {
                MethodInfo none = null, one = null;
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) none = m;
                    else if (ps.Length == 1 && (value == null || ps[0].ParameterType.IsInstanceOfType(value) || value is IConvertible)) one = one ?? m;
                }
                if (hasValue && one != null) return one;
                if (none != null) return none;
                if (one != null) return one;
            }
            return null;
        }

        internal static object[] Args(MethodInfo m, object value)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 0) return null;
            Type pt = ps[0].ParameterType;
            if (value == null) return new[] { pt.IsValueType ? Activator.CreateInstance(pt) : null };
            if (!pt.IsInstanceOfType(value) && value is IConvertible && typeof(IConvertible).IsAssignableFrom(pt))
                value = Convert.ChangeType(value, pt, System.Globalization.CultureInfo.InvariantCulture);
            return new[] { value };
        }
    }
}
