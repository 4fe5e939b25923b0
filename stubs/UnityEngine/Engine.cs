// Stand-in for Unity's engine (UnityEngine): Engine, the player loop and its hooks (Run, Step, Await, OnLoop, Reset, Prefab, Quit).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        // How long (real time) a frame waits at most for outside work: Await's tasks and the scripts' async methods.
        private const double OutsideWorkSeconds = 30;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<PendingInvoke> Invokes = new List<PendingInvoke>();
        private static readonly List<(Task task, Action then)> _awaited = new List<(Task, Action)>();
        private static readonly List<Object> _toDestroy = new List<Object>();
        private static readonly List<(double at, Object obj)> _delayedDestroy = new List<(double, Object)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static bool _inFrame;
        private static PlayerLoopContext _context = new PlayerLoopContext();

        internal sealed class PendingInvoke
        {
            public readonly MonoBehaviour target;
            public readonly string method;
            public readonly double at;

            public PendingInvoke(MonoBehaviour target, string method, double at)
            {
                this.target = target;
                this.method = method;
                this.at = at;
            }
        }

        // Advances the simulated clock by running frames at 60 per second.
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames; i++)
                Step();
        }

        // Registers outside work; every frame first waits (real time, up to 30 s) for it to finish.
        public static void Await(Task task) => Await(task, null);

        // The same, then runs 'then' on the player loop once the task has finished.
        public static void Await(Task task, Action then)
        {
            lock (_awaited)
                _awaited.Add((task, then));
        }

        // Marks a GameObject built in code as a prefab: an inactive template that Instantiate clones.
        public static GameObject Prefab(GameObject go)
        {
            go.transform.SetParent(null, false);
            go.isPrefab = true;
            go.sceneHandle = SceneManagement.SceneManager.PrefabHandle;
            Sync(go);
            return go;
        }

        // OnApplicationQuit on every live script, as when the player closes.
        public static void Quit()
        {
            foreach (MonoBehaviour mb in LiveScripts())
                Send(mb, "OnApplicationQuit");
        }

        // What the scripts hear when the app goes to (true) or comes back from (false) the background.
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in LiveScripts())
            {
                if (paused)
                    Send(mb, "OnApplicationFocus", false);
                Send(mb, "OnApplicationPause", paused);
                if (!paused)
                    Send(mb, "OnApplicationFocus", true);
            }
        }

        // Runs game code as the loop runs it (a frame, or a press or drop between frames): an await in it resumes on the loop.
        public static void OnLoop(Action action)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_context);
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in Objects.ToArray())
                if (go.transform.parent == null)
                    DestroyNow(go);
            Objects.Clear();
            Invokes.Clear();
            _toDestroy.Clear();
            _delayedDestroy.Clear();
            lock (_awaited)
                _awaited.Clear();
            _context = new PlayerLoopContext();
            Coroutines.All.Clear();
            Physics2D.Reset();
            Input.Reset();
            AssetBundle.ClearPrefabs();
            Time.Reset();
            SceneManagement.SceneManager.Reset();
        }

        // One frame: awaited work, scene loads, Start, fixed steps with physics, Update, coroutines, destroys, end of frame.
        public static void Step() => OnLoop(Frame);

        private static void Frame()
        {
            WaitForAwaited();
            _context.RunPosted();
            _inFrame = true;
            try
            {
                Time.BeginFrame();
                Input.BeginFrame();
                SceneManagement.SceneManager.ProcessPending();
                RunStarts();
                while (Time.NextFixedStep())
                {
                    RunStarts();
                    Broadcast("FixedUpdate");
                    Physics2D.Step();
                    Coroutines.Run(Phase.Fixed);
                    ProcessDestroys();
                }
                Time.EndFixed();
                RunStarts();
                // Unlike Unity, which calls LateUpdate on each enabled script after Update in
                // every frame, this stub's loop never sends LateUpdate.
                Broadcast("Update");
                RunInvokes();
                Coroutines.Run(Phase.Update);
                ProcessDestroys();
                Coroutines.Run(Phase.EndOfFrame);
                ProcessDestroys();
                Input.EndFrame();
            }
            finally
            {
                _inFrame = false;
            }
        }

        private static void WaitForAwaited()
        {
            List<(Task task, Action then)> pending;
            lock (_awaited)
            {
                pending = _awaited.ToList();
                _awaited.Clear();
            }
            if (pending.Count == 0)
                return;
            var clock = Stopwatch.StartNew();
            foreach ((Task task, Action then) in pending)
            {
                try
                {
                    task.Wait(TimeSpan.FromSeconds(Math.Max(0, OutsideWorkSeconds - clock.Elapsed.TotalSeconds)));
                }
                catch (Exception)
                {
                    // The task's own fault is for its callback to read.
                }
                if (!task.IsCompleted)
                {
                    lock (_awaited)
                        _awaited.Add((task, then));
                    continue;
                }
                try
                {
                    then?.Invoke();
                }
                catch (Exception e)
                {
                    LogException(e);
                }
            }
        }

        // Unity's UnitySynchronizationContext: what an await in a script resumes with runs on the player loop. As with
        // the outside work of Await, a frame first waits (real time, up to 30 s) for the scripts' async methods still running.
        private sealed class PlayerLoopContext : SynchronizationContext
        {
            private readonly BlockingCollection<(SendOrPostCallback callback, object state)> _posted =
                new BlockingCollection<(SendOrPostCallback, object)>();
            private int _running;

            public override void Post(SendOrPostCallback d, object state) => _posted.Add((d, state));

            public override void OperationStarted() => Interlocked.Increment(ref _running);

            public override void OperationCompleted() => Interlocked.Decrement(ref _running);

            public override SynchronizationContext CreateCopy() => this;

            public void RunPosted()
            {
                var clock = Stopwatch.StartNew();
                while (true)
                {
                    TimeSpan wait = Volatile.Read(ref _running) > 0
                        ? TimeSpan.FromSeconds(Math.Max(0, OutsideWorkSeconds - clock.Elapsed.TotalSeconds))
                        : TimeSpan.Zero;
                    if (!_posted.TryTake(out (SendOrPostCallback callback, object state) work, wait))
                        return;
                    try
                    {
                        work.callback(work.state);
                    }
                    catch (Exception e)
                    {
                        LogException(e);
                    }
                }
            }
        }

        internal static IEnumerable<MonoBehaviour> LiveScripts()
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed)
                        yield return mb;
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in LiveScripts())
            {
                if (mb.started || !mb.onEnableSent)
                    continue;
                mb.started = true;
                Send(mb, "Start");
            }
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in LiveScripts())
                if (mb.started && mb.onEnableSent && !mb.destroyed && mb.gameObject.activeInHierarchy)
                    Send(mb, message);
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke inv in Invokes.Where(i => i.at <= Time.timeAsDouble + Coroutines.Epsilon).ToArray())
            {
                Invokes.Remove(inv);
                if (!inv.target.destroyed)
                    Call(inv.target, inv.method);
            }
        }

        // Sends a message: calls the method by name (private, inherited or overridden); an IEnumerator result runs as a coroutine.
        internal static void Send(MonoBehaviour target, string message, params object[] args)
        {
            if (Call(target, message, args) is IEnumerator routine)
                target.StartCoroutine(routine);
        }

        internal static object Call(MonoBehaviour target, string method, params object[] args)
        {
            MethodInfo m = FindMessage(target.GetType(), method);
            int count = m?.GetParameters().Length ?? -1;
            // A method that is missing, or whose parameter count differs from the arguments given,
            // is skipped here without a log. Unity also skips absent messages, but it logs an
            // error for an Invoke of a method that does not exist.
            if (count != 0 && count != args.Length)
                return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
                return null;
            }
            catch (ArgumentException e)
            {
                LogException(e);
                return null;
            }
        }

        private static MethodInfo FindMessage(Type type, string name)
        {
            if (_messages.TryGetValue((type, name), out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && !mi.IsGenericMethodDefinition);
                if (found != null)
                    break;
            }
            _messages[(type, name)] = found;
            return found;
        }

        internal static void LogException(Exception e) => Debug.LogError(e);

        // Brings the scripts of a GameObject and its children in line with their active state.
        internal static void Sync(GameObject go)
        {
            if (go.destroyed)
                return;
            bool live = go.activeInHierarchy;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                    mb.Sync(live);
            foreach (Transform child in go.transform.children.ToArray())
                Sync(child.gameObject);
        }

        internal static void Sync(GameObject go, Component added)
        {
            if (added is MonoBehaviour mb)
                mb.Sync(go.activeInHierarchy);
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj == null)
                return;
            if (delay > 0f)
                _delayedDestroy.Add((Time.timeAsDouble + delay, obj));
            else if (_inFrame)
                _toDestroy.Add(obj);
            else
                DestroyNow(obj);
        }

        private static void ProcessDestroys()
        {
            foreach (var d in _delayedDestroy.Where(d => d.at <= Time.timeAsDouble + Coroutines.Epsilon).ToArray())
            {
                _delayedDestroy.Remove(d);
                _toDestroy.Add(d.obj);
            }
            while (_toDestroy.Count > 0)
            {
                Object o = _toDestroy[0];
                _toDestroy.RemoveAt(0);
                DestroyNow(o);
            }
        }

        // OnDisable and OnDestroy through the hierarchy, then the objects are gone (they compare equal to null).
        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
                return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray())
                    DestroyComponent(c);
                go.transform.parent?.children.Remove(go.transform);
                go.transform._parent = null;
                go.destroyed = true;
                go.transform.destroyed = true;
                Objects.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else if (!(obj is Transform))
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Transform)
                return;
            if (c is MonoBehaviour mb)
            {
                if (mb.onEnableSent)
                {
                    mb.onEnableSent = false;
                    Send(mb, "OnDisable");
                }
                Coroutines.StopAll(mb);
                Invokes.RemoveAll(i => i.target == mb);
                if (mb.awoken)
                    Send(mb, "OnDestroy");
            }
            c.destroyed = true;
        }
    }
}
