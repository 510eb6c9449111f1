// Stand-in for Unity's coroutine and yield types: Coroutine, YieldInstruction, WaitFor*, WaitUntil/While, CustomYieldInstruction, AsyncOperation.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Fixed, Custom, Async, Routine }
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly string m_Name;
        internal bool m_Done;
        internal Wait m_Wait;
        internal object m_Target;
        internal float m_Until;
        internal int m_SetFrame, m_SetPass;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string name) { m_Owner = owner; m_Routine = routine; m_Name = name; }

        internal void Advance()
        {
            if (m_Done) return;
            bool more;
            try { more = m_Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e, m_Owner); more = false; }
            if (!more || m_Done) { Finish(); return; }
            SetWait(m_Routine.Current);
        }

        internal System.Collections.Generic.List<Coroutine> m_Waiters;
        internal void Finish()
        {
            m_Done = true;
            if (m_Waiters == null) return;
            var w = m_Waiters; m_Waiters = null;
            foreach (var c in w) if (!c.m_Done && c.m_Target == this && EngineHost.Alive(c)) c.Advance();
        }

        void SetWait(object y)
        {
            m_SetFrame = Time.frameCount; m_SetPass = EngineHost.s_Pass; m_Target = y;
            switch (y)
            {
                case WaitForSeconds w: m_Wait = Wait.Seconds; m_Until = Time.time + w.m_Seconds; break;
                case WaitForEndOfFrame _: m_Wait = Wait.EndOfFrame; break;
                case WaitForFixedUpdate _: m_Wait = Wait.Fixed; break;
                case CustomYieldInstruction _: m_Wait = Wait.Custom; break;
                case AsyncOperation _: m_Wait = Wait.Async; break;
                case Coroutine co: m_Wait = Wait.Routine; if (!co.m_Done) (co.m_Waiters ??= new System.Collections.Generic.List<Coroutine>()).Add(this); break;
                case IEnumerator e:
                    var child = new Coroutine(m_Owner, e, null);
                    EngineHost.AddCoroutine(child);
                    child.Advance();
                    m_Wait = Wait.Routine; m_Target = child;
                    if (!child.m_Done) (child.m_Waiters ??= new System.Collections.Generic.List<Coroutine>()).Add(this);
                    break;
                default: m_Wait = Wait.NextFrame; break;
            }
        }

        /// True when the wait is over in the after-Update pass.
        internal bool ReadyAfterUpdate()
        {
            if (m_SetFrame >= Time.frameCount) return false;
            switch (m_Wait)
            {
                case Wait.NextFrame: return true;
                case Wait.Seconds: return Time.time >= m_Until;
                case Wait.Custom: return !((CustomYieldInstruction)m_Target).keepWaiting;
                case Wait.Async: return ((AsyncOperation)m_Target).isDone;
                case Wait.Routine: return ((Coroutine)m_Target).m_Done;
                default: return false;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; m_Until = Time.unscaledTime + time; }
        public override bool keepWaiting { get { return Time.unscaledTime < m_Until; } }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    /// Done when Complete() is called (or override isDone/progress in a subclass).
    public class AsyncOperation : YieldInstruction
    {
        bool m_Done;
        Action<AsyncOperation> m_Completed;
        public AsyncOperation() { }
        internal AsyncOperation(bool done) { m_Done = done; }
        public virtual bool isDone { get { return m_Done; } }
        /// <summary>
        /// By default reports only 0 before Complete and 1 after, whereas Unity's own operations
        /// report fractional progress while they load.
        /// </summary>
        public virtual float progress { get { return isDone ? 1f : 0f; } }
        /// <summary>
        /// Stored only; Unity uses it to order pending asynchronous operations.
        /// </summary>
        public int priority { get; set; }
        /// <summary>
        /// Never read in this stub, so setting it false holds nothing back; in Unity a scene load
        /// with it false stops near 0.9 progress and stays not done until it is set true again.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value?.Invoke(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        internal void Complete()
        {
            if (m_Done) return;
            m_Done = true;
            var c = m_Completed; m_Completed = null;
            c?.Invoke(this);
        }
    }
}
