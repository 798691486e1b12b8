// Stand-in for the engine's MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool enableSent;
        internal bool started;

        /// <summary>Runs the routine up to its first yield now, then on the following frames; null when the object is inactive.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.IsLive)
            {
                Debug.LogWarning($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in Engine.coroutines)
                if (co.owner == this && co.root == routine)
                    co.Stop();
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
                routine.Stop();
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>A running routine: a stack of enumerators (nested routines run inside it) and what it waits on.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal float resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            stack.Clear();
        }

        /// <summary>True when what the routine waits on is over (checked in the frame's coroutine pass).</summary>
        internal bool Ready()
        {
            switch (wait)
            {
                case WaitForEndOfFrame _:
                    return false;
                case WaitForSeconds w:
                    return Time.time >= resumeAt && Time.frameCount > waitFrame;
                case Coroutine c:
                    return c.done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return Time.frameCount > waitFrame;
            }
        }

        /// <summary>Runs the routine to its next yield.</summary>
        internal void Advance()
        {
            while (!done && stack.Count > 0)
            {
                IEnumerator e = stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Stop();
                    Debug.LogException(ex);
                    return;
                }
                if (done)
                    return;
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                wait = y;
                waitFrame = Time.frameCount;
                if (y is WaitForSeconds w)
                    resumeAt = Time.time + w.seconds;
                return;
            }
            done = true;
            foreach (Coroutine waiting in Engine.coroutines.ToArray())
                if (waiting.wait == this && !waiting.done)
                    waiting.Advance();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield instruction that holds the routine while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }

        public override bool keepWaiting => predicate();
    }

    /// <summary>A background operation (scene load): done on a later frame; a scene load waits for allowSceneActivation.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> step;     // called once a frame until it returns true
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        internal void Finish()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
