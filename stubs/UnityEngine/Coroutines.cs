// Stand-in for Unity's engine (UnityEngine): coroutines, yield instructions and AsyncOperation, run by the player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int yieldFrame;
        internal long yieldTick;
        internal double until;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            stack.Push(routine);
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly double _until;
        public WaitForSecondsRealtime(float time) => _until = Time.unscaledTimeAsDouble + time;
        public override bool keepWaiting => Time.unscaledTimeAsDouble < _until - Coroutines.Epsilon;
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => !_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool _done;
        private float _progress;

        public virtual bool isDone => _done;
        public virtual float progress => _progress;
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// A handler added after Finish is never called here, whereas Unity calls a handler
        /// registered on an already completed operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void SetProgress(float p) => _progress = p;

        // Marks the operation finished and runs the completed handlers.
        protected internal void Finish()
        {
            _done = true;
            _progress = 1f;
            try
            {
                completed?.Invoke(this);
            }
            catch (Exception e)
            {
                Engine.LogException(e);
            }
        }
    }

    internal enum Phase
    {
        Fixed,
        Update,
        EndOfFrame
    }

    internal static class Coroutines
    {
        internal const double Epsilon = 1e-6;
        internal static readonly List<Coroutine> All = new List<Coroutine>();
        private static long _tick;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            // A null routine gives null here, where Unity's StartCoroutine throws a
            // NullReferenceException.
            if (routine == null)
                return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            All.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine co in All.ToArray())
                if (co.owner == owner && which(co))
                    End(co);
        }

        internal static void StopAll(MonoBehaviour owner) => Stop(owner, c => true);

        private static void End(Coroutine co)
        {
            co.done = true;
            All.Remove(co);
        }

        // Runs the coroutine up to its next yield; a yielded IEnumerator runs nested in place.
        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                    End(co);
                    return;
                }
                if (co.done)
                    return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        End(co);
                        // A coroutine waiting on this one goes on at once.
                        foreach (Coroutine waiter in All.ToArray())
                            if (waiter.wait == co && !waiter.done)
                                Advance(waiter);
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = y;
                co.yieldFrame = Time.frameCount;
                co.yieldTick = _tick;
                if (y is WaitForSeconds w)
                    co.until = Time.timeAsDouble + w.seconds;
                return;
            }
        }

        private static bool Ready(Coroutine co, Phase phase)
        {
            bool laterFrame = phase == Phase.Update && Time.frameCount > co.yieldFrame;
            switch (co.wait)
            {
                case WaitForFixedUpdate _:
                    return phase == Phase.Fixed && _tick > co.yieldTick;
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame && _tick > co.yieldTick;
                case WaitForSeconds _:
                    return laterFrame && Time.timeAsDouble >= co.until - Epsilon;
                case CustomYieldInstruction c:
                    return laterFrame && !c.keepWaiting;
                case AsyncOperation op:
                    return laterFrame && op.isDone;
                case Coroutine other:
                    return phase == Phase.Update && _tick > co.yieldTick && other.done;
                default:
                    return laterFrame;
            }
        }

        internal static void Run(Phase phase)
        {
            _tick++;
            foreach (Coroutine co in All.ToArray())
            {
                if (co.done)
                    continue;
                if (co.owner.destroyed)
                {
                    End(co);
                    continue;
                }
                bool ready;
                try
                {
                    ready = Ready(co, phase);
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                    End(co);
                    continue;
                }
                if (ready)
                    Advance(co);
            }
        }
    }
}
