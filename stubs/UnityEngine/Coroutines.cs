// Stands in for the engine's coroutines and yield instructions (null, WaitForSeconds, WaitForEndOfFrame, nested IEnumerator, Coroutine, WWW, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// Ready has no case for this type, so here a yield of it resumes after the next Update like a
    /// yielded null, unlike Unity, which resumes it after the next FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone { get { return done; } }
        /// <summary>
        /// Progress is only ever 0 or 1 in this stub, unlike Unity, which reports values in between
        /// while the operation runs.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeAt;
        internal int lastFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal bool Runs(IEnumerator routine)
        {
            foreach (IEnumerator e in stack) if (ReferenceEquals(e, routine)) return true;
            return false;
        }

        internal bool Ready(bool endOfFrame)
        {
            if (waitingOn is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (waitingOn is WaitForSeconds) return Time.time >= resumeAt;
            Coroutine other = waitingOn as Coroutine;
            if (other != null) return other.done;
            AsyncOperation op = waitingOn as AsyncOperation;
            if (op != null) return op.isDone;
            WWW www = waitingOn as WWW;
            if (www != null) return www.isDone;
            return true;
        }

        // Runs the routine to its next yield; a yielded IEnumerator runs nested, in place.
        internal void Step()
        {
            lastFrame = Time.frameCount;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Coroutines.Finish(this);
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Coroutines.Finish(this); return; }
                    continue;
                }
                object current = top.Current;
                IEnumerator nested = current as IEnumerator;
                if (nested != null) { stack.Push(nested); continue; }
                waitingOn = current;
                WaitForSeconds wait = current as WaitForSeconds;
                if (wait != null) resumeAt = Time.time + wait.seconds;
                return;
            }
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> _running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine(owner, routine, methodName);
            owner.coroutines.Add(c);
            _running.Add(c);
            c.Step();
            return c;
        }

        internal static void Finish(Coroutine c)
        {
            c.done = true;
            c.owner.coroutines.Remove(c);
            _running.Remove(c);
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in owner.coroutines.ToArray())
                if (which(c)) Finish(c);
        }

        // Resumes every coroutine whose wait is over: after Update, or at the end of the frame.
        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in _running.ToArray())
                if (!c.done && (endOfFrame || c.lastFrame != Time.frameCount) && c.Ready(endOfFrame))
                    c.Step();
        }
    }
}
