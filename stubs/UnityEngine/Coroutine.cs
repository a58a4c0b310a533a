// Stand-in for the engine's UnityEngine.Coroutine: a running routine of a MonoBehaviour, advanced by the
// frame loop. Yields: null (next frame), WaitForSeconds, a nested IEnumerator
// (run inside this one), another Coroutine (wait till it ends); anything else waits one frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal readonly string m_method;
        internal bool m_done;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        Coroutine m_waitFor;
        float m_resumeAt = float.NegativeInfinity;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            m_owner = owner;
            m_routine = routine;
            m_method = method;
            m_stack.Push(routine);
        }

        /// <summary>Runs the routine up to its next yield, unless it is still waiting.</summary>
        internal void Step()
        {
            if (m_done) return;
            if (m_owner.m_destroyed) { m_done = true; return; }
            if (m_waitFor != null)
            {
                if (!m_waitFor.m_done) return;
                m_waitFor = null;
            }
            if (Time.time < m_resumeAt) return;
            m_resumeAt = float.NegativeInfinity;
            while (!m_done)
            {
                IEnumerator top = m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); m_done = true; return; }
                if (m_done) return;
                if (!more)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) m_done = true;
                    continue;
                }
                object cur = top.Current;
                if (cur is WaitForSeconds w) { m_resumeAt = Time.time + w.m_Seconds; return; }
                if (cur is Coroutine c)
                {
                    if (!c.m_done) { m_waitFor = c; return; }
                    continue;
                }
                if (cur is IEnumerator e) { m_stack.Push(e); continue; }
                return;
            }
        }
    }
}
