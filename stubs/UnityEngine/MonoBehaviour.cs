// Stand-in for UnityEngine's MonoBehaviour, coroutines and yield instructions (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly int order = EngineLoop.NextOrder();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (owner == null || !owner.activeInHierarchy || owner.isAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartRoutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines() { EngineLoop.StopCoroutines(this); }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal int resumeFrame;
        internal double resumeTime;
        internal bool done;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double until;
        public WaitForSecondsRealtime(float time) { until = Time.unscaledTimeAsDouble + time; }
        /// <summary>
        /// Finishes a microsecond before the end time, while Unity waits until the real time has
        /// fully passed it.
        /// </summary>
        public override bool keepWaiting { get { return Time.unscaledTimeAsDouble + 1e-6 < until; } }
    }
}
