// Stand-in for UnityEngine (Unity's engine API), written for the cabinet's scripts: the frame loop that the
// host and the tests drive (EngineHost), life cycle calls, coroutines, Invoke, Destroy, Instantiate and the
// SynchronizationContext that brings `async` continuations back to the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>The host / test API (stand-in only): frames, posting work to the loop, and a world reset.</summary>
    public static class EngineHost
    {
        static readonly List<Object> objs = new List<Object>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static FrameContext context = new FrameContext();
        static bool quitDone;

        /// <summary>Set by Application.Quit(); OnApplicationQuit runs once at the end of that frame.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Thread-safe: runs the action on the frame loop at the start of the next frame.</summary>
        public static void Post(Action a) => context.Post(_ => a(), null);

        /// <summary>One frame, in Unity's order.</summary>
        public static void Step(float deltaTime)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                Time.unscaledDeltaTime = deltaTime;
                // No cap is applied here, whereas Unity limits deltaTime to Time.maximumDeltaTime
                // after a long frame.
                Time.deltaTime = deltaTime * Time.timeScale;
                Time.ut += deltaTime;
                Time.t += Time.deltaTime;
                Time.frameCount++;
                context.Drain();
                foreach (var b in Behaviours())
                    if (b.live && !b.started && !b.dead) { b.started = true; Hook(b, "Start"); }
                foreach (var b in Behaviours())
                    if (b.live && b.started && !b.dead) Hook(b, "Update");
                RunRoutines();
                RunInvokes();
                DG.Tweening.Tween.Tick(Time.deltaTime);
                foreach (var b in Behaviours())
                    if (b.live && b.started && !b.dead) Hook(b, "LateUpdate");
                RunDestroys();
                if (QuitRequested && !quitDone)
                {
                    quitDone = true;
                    foreach (var b in Behaviours()) if (b.awoken && !b.dead) Hook(b, "OnApplicationQuit");
                }
                Input.EndFrame();
            }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        /// <summary>Steps in real time, frameSeconds apart, until Application.Quit() or stop() is true.</summary>
        public static void Run(float frameSeconds, Func<bool> stop = null)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (long n = 1; !QuitRequested && !(stop?.Invoke() ?? false); n++)
            {
                Step(frameSeconds);
                var wait = n * (double)frameSeconds - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        /// <summary>Throws the whole world away (every object becomes destroyed, no callbacks run).</summary>
        public static void Reset()
        {
            lock (objs) { foreach (var o in objs) o.dead = true; objs.Clear(); }
            routines.Clear(); invokes.Clear(); lock (doomed) doomed.Clear();
            DG.Tweening.Tween.all.Clear();
            context = new FrameContext();
            Time.t = Time.ut = 0; Time.deltaTime = Time.unscaledDeltaTime = 0; Time.timeScale = 1; Time.frameCount = 0;
            Input.Reset();
            QuitRequested = quitDone = false;
            Screen.Reset();
            PlayerPrefs.DeleteAll();
            Application.Reset();
            Resources.Reset();
            Localization.Settings.LocalizationSettings.Reset();
        }

        // ---- objects ----
        internal static void Register(Object o) { lock (objs) objs.Add(o); }
        internal static Object[] All() { lock (objs) return objs.ToArray(); }
        static IEnumerable<MonoBehaviour> Behaviours() => All().OfType<MonoBehaviour>().Where(b => b.go != null);

        internal static void Destroy(Object o) { if (o) lock (doomed) doomed.Add(o); }

        static void RunDestroys()
        {
            while (true)
            {
                Object o;
                lock (doomed) { if (doomed.Count == 0) return; o = doomed[0]; doomed.RemoveAt(0); }
                if (!o) continue;
                // A Transform passed to Destroy matches none of these branches and is dropped
                // silently, whereas Unity refuses it with an error message.
                if (o is GameObject g) { Kill(g); g.tr.parentT?.kids.Remove(g.tr); }
                else if (o is Component c && !(c is Transform)) { Retire(c); c.go.comps.Remove(c); }
                else if (!(o is Component)) Forget(o);
            }
        }
        static void Kill(GameObject g)
        {
            foreach (var c in g.comps.ToArray()) Retire(c);
            foreach (var k in g.tr.kids.ToArray()) Kill(k.go);
            Forget(g);
        }
        static void Retire(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.live) { b.live = false; Hook(b, "OnDisable"); }
                if (b.awoken) Hook(b, "OnDestroy");
            }
            Forget(c);
        }
        static void Forget(Object o) { o.dead = true; lock (objs) objs.Remove(o); }

        // ---- life cycle ----
        internal static void Wake(MonoBehaviour b)
        {
            b.awoken = true;
            Hook(b, "Awake");
            SyncEnabled(b);
        }
        internal static void SyncEnabled(MonoBehaviour b)
        {
            if (b.dead || !b.awoken) return;
            bool on = b.enabled && b.go.activeInHierarchy;
            if (on == b.live) return;
            b.live = on;
            Hook(b, on ? "OnEnable" : "OnDisable");
        }
        /// <summary>The object's activeInHierarchy became `on`: Awake / OnEnable or OnDisable down the tree.</summary>
        internal static void Activate(GameObject g, bool on)
        {
            foreach (var c in g.comps.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.dead) continue;
                if (on && !b.awoken) { if (g.activeInHierarchy) Wake(b); }
                else SyncEnabled(b);
                if (!on) StopRoutines(b, null);
            }
            foreach (var k in g.tr.kids.ToArray())
                if (k.go.self) Activate(k.go, on);
        }

        internal static MethodInfo Method(Type type, string name, int args)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name, args), out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
                return methods[(type, name, args)] = m;
            }
        }
        static void Hook(MonoBehaviour b, string name) => Call(b, Method(b.GetType(), name, 0), null);
        /// <summary>Calls a script method; an exception is logged and the frame goes on.</summary>
        internal static void Call(MonoBehaviour b, MethodInfo m, object[] args)
        {
            if (m == null) return;
            // Any hook or Invoke target that returns an IEnumerator is started as a coroutine
            // here. Unity does this for Start and some event messages, but not for Update,
            // LateUpdate or Invoke.
            try { if (m.Invoke(b, args) is IEnumerator e) StartRoutine(b, e); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- coroutines ----
        internal static Coroutine StartRoutine(MonoBehaviour b, IEnumerator e)
        {
            if (e == null) throw new NullReferenceException("routine is null");
            if (!b.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{b.name}' is inactive!");
                return null;
            }
            var c = new Coroutine(b, e);
            routines.Add(c);
            Advance(c);
            return c;
        }
        internal static void StopRoutines(MonoBehaviour b, IEnumerator root)
        {
            foreach (var c in routines)
                if (ReferenceEquals(c.owner, b) && (root == null || ReferenceEquals(c.root, root))) c.done = true;
        }
        static void RunRoutines()
        {
            foreach (var c in routines.ToArray())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
                // The frameCount check holds every yield until a later frame. Any yielded value
                // not listed, null or otherwise, then resumes right after Update. So a yield that
                // Unity resumes at another point of the frame, such as its end, resumes here at
                // this point instead.
                if (Time.frameCount > c.frame && c.wait switch
                {
                    WaitForSeconds => Time.t >= c.until,
                    WaitForSecondsRealtime => Time.ut >= c.until,
                    AsyncOperation op => op.isDone,
                    Coroutine other => other.done,
                    _ => true,
                }) Advance(c);
            }
            routines.RemoveAll(c => c.done);
        }
        /// <summary>Runs a coroutine to its next yield; a yielded IEnumerator runs nested, in place.</summary>
        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception x) { Debug.LogException(x); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                if (e.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = e.Current;
                c.frame = Time.frameCount;
                c.until = c.wait is WaitForSeconds w ? Time.t + w.seconds : c.wait is WaitForSecondsRealtime r ? Time.ut + r.seconds : 0;
                return;
            }
        }

        // ---- Invoke ----
        sealed class Invocation { public MonoBehaviour b; public string name; public MethodInfo m; public double at; public float rate; public bool done; }
        internal static void AddInvoke(MonoBehaviour b, string name, float time, float rate)
        {
            var m = Method(b.GetType(), name, 0);
            if (m == null) { Debug.LogError($"Trying to Invoke method: {b.GetType().Name}.{name} couldn't be called."); return; }
            invokes.Add(new Invocation { b = b, name = name, m = m, at = Time.t + time, rate = rate });
        }
        internal static void CancelInvoke(MonoBehaviour b, string name)
        {
            foreach (var i in invokes)
                if (ReferenceEquals(i.b, b) && (name == null || i.name == name)) i.done = true;
        }
        internal static bool IsInvoking(MonoBehaviour b, string name) =>
            invokes.Any(i => !i.done && ReferenceEquals(i.b, b) && i.name == name);
        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.done || Time.t < i.at) continue;
                if (i.b.dead) { i.done = true; continue; }
                if (i.rate > 0) i.at += i.rate; else i.done = true;
                Call(i.b, i.m, null);
            }
            invokes.RemoveAll(i => i.done);
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent)
        {
            var src = original as GameObject ?? (original as Component)?.go
                ?? throw new ArgumentException("Instantiate: the original is not a GameObject or a Component");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = Copy(src, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            if (parent != null) { root.tr.parentT = parent; parent.kids.Add(root.tr); }
            if (root.activeInHierarchy) Activate(root, true);
            return map[original];
        }
        static GameObject Copy(GameObject s, Dictionary<Object, Object> map)
        {
            var g = new GameObject(s.name, true) { self = s.self };
            map[s] = g;
            foreach (var c in s.comps)
            {
                var k = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(k);
                map[c] = k;
                if (k is Transform t) g.tr = t;
            }
            foreach (var t in s.tr.kids)
            {
                var k = Copy(t.go, map).tr;
                k.parentT = g.tr;
                g.tr.kids.Add(k);
            }
            return g;
        }
        /// <summary>Copies what Unity serializes (the engine's own state, public or [SerializeField] fields),
        /// pointing references into the original hierarchy at the copies.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace == "TMPro");
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (engine || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serialized(f.FieldType)))
                        f.SetValue(to, Dup(f.GetValue(from), map));
            }
        }
        /// <summary>
        /// An array of arrays, a multidimensional array or a list of lists passes this test.
        /// Unity's serializer skips such nested containers, so its Instantiate leaves those fields
        /// at their initial values.
        /// </summary>
        static bool Serialized(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
            (t.IsArray ? Serialized(t.GetElementType())
            : t.IsGenericType ? t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0])
            : t.Namespace?.StartsWith("System") != true && (t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace?.StartsWith("UnityEngine") == true));
        static object Dup(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case Array a:
                    var copy = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < copy.Length; i++) copy.SetValue(Dup(copy.GetValue(i), map), i);
                    return copy;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(Dup(e, map));
                    return list;
                case Events.UnityEvent e: return e.Copy();
                // An instance of a [Serializable] class is returned as the same reference, so the
                // original and the copy share it, whereas Unity's Instantiate gives the copy its
                // own instance.
                default: return v;
            }
        }

        /// <summary>Collects posted continuations; the frame loop runs them once per frame.</summary>
        sealed class FrameContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
            public override SynchronizationContext CreateCopy() => this;
            internal void Drain()
            {
                int n;
                lock (queue) n = queue.Count;
                while (n-- > 0)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (queue) item = queue.Dequeue();
                    try { item.d(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    /// <summary>Unscaled simulated time; the wait starts when yielded, so an instance may be reused.</summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }
    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool done;
        public bool isDone => done;
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double until;
        internal int frame;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator root) { this.owner = owner; this.root = root; stack.Push(root); }
    }

    public static class Time
    {
        internal static double t, ut;
        public static float time => (float)t;
        public static float unscaledTime => (float)ut;
        /// <summary>Simulated, as unscaledTime: the sum of the frame steps, not the wall clock.</summary>
        public static float realtimeSinceStartup => (float)ut;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// Any value is accepted here, while Unity rejects a negative time scale with an error.
        /// </summary>
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
        public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));
        /// <summary>
        /// Only the type, message and first stack line are printed, and inner exceptions are
        /// dropped; Unity logs the full exception.
        /// </summary>
        public static void LogException(Exception exception) =>
            Console.WriteLine($"{exception.GetType().Name}: {exception.Message} {exception.StackTrace?.Split('\n')[0].Trim()}".TrimEnd());
        static string Text(object message) => message?.ToString() ?? "Null";
    }
}
