// Stand-in for the Unity engine's coroutine yield types: Coroutine, WaitForSeconds, WaitUntil, AsyncOperation and kin.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal bool done;
        internal int yieldFrame, yieldFixed;
        internal Engine.Phase yieldPhase;
        internal float resumeAt;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f; return false;
            }
        }
        public override void Reset() { until = -1f; }
    }
    /// <summary>
    /// Neither this nor WaitWhile below has a constructor that takes the predicate, so the
    /// predicate is never set here, while Unity's versions take it as their constructor's argument.
    /// </summary>
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> work;      // one step per frame; true when finished
        bool finished;
        public bool isDone => finished;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (finished) value?.Invoke(this); else onCompleted += value; }
            remove { onCompleted -= value; }
        }
        Action<AsyncOperation> onCompleted;

        internal void Start() { Engine.asyncOps.Add(this); }
        internal bool Tick()
        {
            if (finished) return true;
            if (work != null && !work()) return false;
            Complete();
            return true;
        }
        internal void Complete()
        {
            if (finished) return;
            finished = true;
            var c = onCompleted; onCompleted = null;
            try { c?.Invoke(this); } catch (Exception e) { Engine.ReportException(e); }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object result;
        public Object asset => result;
    }
}
