// Stand-in for the Unity engine: coroutine handles and every yield instruction, run by EngineLoop on virtual time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine: a stack of enumerators (nested IEnumerators run inline) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal readonly string MethodName;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool Finished;
        int _resumeFrame;
        double _resumeTime;
        bool _endOfFrame;
        Func<bool> _until;
        Coroutine _waitOn;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            Owner = owner;
            Root = root;
            MethodName = methodName;
            _stack.Push(root);
        }

        internal void Stop()
        {
            Finished = true;
            Owner._coroutines.Remove(this);
        }

        /// <summary>A coroutine that yielded this one goes on as soon as this one ends.</summary>
        void ResumeWaiters()
        {
            foreach (Coroutine co in EngineLoop.Coroutines.ToArray())
                if (co._waitOn == this && !EngineLoop.InEndOfFrame && co.Ready(false)) co.Step();
        }

        internal bool Ready(bool endOfFrame)
        {
            if (Finished || _endOfFrame != endOfFrame || EngineLoop.FrameCount < _resumeFrame) return false;
            if (EngineLoop.Now + 1e-6 < _resumeTime) return false;
            if (_until == null) return true;
            try { return _until(); }
            catch (Exception e) { Debug.LogException(e); Stop(); return false; }
        }

        /// <summary>Runs the coroutine up to its next yield.</summary>
        internal void Step()
        {
            while (!Finished)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (Finished) return;
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) { Stop(); ResumeWaiters(); return; }
                    continue;
                }
                object y = top.Current;
                _resumeFrame = EngineLoop.FrameCount + 1;
                _resumeTime = 0;
                _endOfFrame = false;
                _until = null;
                _waitOn = null;
                if (y is CustomYieldInstruction)
                {
                    CustomYieldInstruction c = (CustomYieldInstruction)y;
                    _until = () => !c.keepWaiting;
                }
                else if (y is IEnumerator) { _stack.Push((IEnumerator)y); continue; }
                else if (y is WaitForSeconds) _resumeTime = EngineLoop.Now + ((WaitForSeconds)y).Seconds;
                else if (y is WaitForEndOfFrame)
                {
                    _endOfFrame = true;
                    _resumeFrame = EngineLoop.InEndOfFrame ? EngineLoop.FrameCount + 1 : EngineLoop.FrameCount;
                }
                else if (y is Coroutine)
                {
                    Coroutine other = (Coroutine)y;
                    _waitOn = other;
                    _until = () => other.Finished;
                }
                else if (y is AsyncOperation)
                {
                    AsyncOperation op = (AsyncOperation)y;
                    _until = () => op.isDone;
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    /// <summary>Waits on the virtual clock too, so runs repeat.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double _until;
        public WaitForSecondsRealtime(float time) { _until = EngineLoop.Now + time; }
        public override bool keepWaiting { get { return EngineLoop.Now + 1e-6 < _until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return !_predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return _predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unity's AsyncOperation also has progress, priority and a completed event; this stub has
        /// only isDone, set by Complete.
        /// </summary>
        public bool isDone { get; private set; }

        internal void Complete() { isDone = true; }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object _asset;
        /// <summary>
        /// Returns _asset as it stands, even before isDone; Unity's ResourceRequest instead
        /// finishes the load when asset is read early.
        /// </summary>
        public Object asset { get { return _asset; } }
    }
}
