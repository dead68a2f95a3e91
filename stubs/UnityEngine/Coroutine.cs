// Stand-in for Unity's coroutines and yield instructions. A coroutine runs its first step at once;
// `yield return null` (or any other value) waits a frame, WaitForSeconds waits game time, a
// Coroutine or CustomYieldInstruction waits until done, and a yielded IEnumerator runs nested.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Root;
        internal bool done;
        internal string methodName;
        object waitingOn;
        float resumeAt;
        int resumeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            stack.Push(routine);
        }

        bool Waiting()
        {
            if (resumeFrame > Time.frameCount || resumeAt > Time.time) return true;
            if (waitingOn is Coroutine c) return !c.done;
            if (waitingOn is CustomYieldInstruction y) return y.keepWaiting;
            return false;
        }

        internal void Step()
        {
            while (!done)
            {
                if (Waiting()) return;
                waitingOn = null;
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, owner);
                    Finish();
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Finish(); return; }
                    continue;
                }
                var y = top.Current;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds - 0.0001f;
                else if (y is Coroutine || y is CustomYieldInstruction) waitingOn = y;
                else if (y is IEnumerator nested) stack.Push(nested);
                else resumeFrame = Time.frameCount + 1;
            }
        }

        void Finish()
        {
            Stop();
            owner.coroutines.Remove(this);
        }

        /// <summary>Ends the coroutine. As in Unity its iterator is left as it is: started again, it goes on.</summary>
        internal void Stop()
        {
            done = true;
        }
    }
}
