// Stand-in for the engine's UnityEngine.MonoBehaviour: the base of scripts, driven by the frame loop
// (EngineLoop): lifecycle methods by name, coroutines, Invoke.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;

        public bool useGUILayout { get; set; } = true;

        internal override void ResetForCopy(GameObject go)
        {
            base.ResetForCopy(go);
            m_started = false;
            EngineLoop.s_behaviours.Add(this);
        }

        public static void print(object message) { Debug.Log(message); }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMessage(GetType(), methodName, value);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)EngineLoop.Invoke(this, m, EngineLoop.Args(m, value));
            return routine == null ? null : StartCoroutine(routine, methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine, methodName);
            EngineLoop.s_coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in EngineLoop.s_coroutines)
                if (c.m_owner == this && c.m_routine == routine) c.m_done = true;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_owner == this) routine.m_done = true;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in EngineLoop.s_coroutines)
                if (c.m_owner == this && c.m_method == methodName) c.m_done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.s_coroutines)
                if (c.m_owner == this) c.m_done = true;
        }

        // ---- invoke ----

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }

        /// <summary>
        /// Any name is queued without a check. If the class has no parameterless method of that
        /// name, the lookup at the due time finds nothing, so nothing runs and nothing is logged,
        /// whereas Unity logs that the method couldn't be called.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineLoop.s_invokes.Add(new EngineLoop.Invocation { owner = this, method = methodName, at = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke() { EngineLoop.s_invokes.RemoveAll(i => i.owner == (object)this); }

        public void CancelInvoke(string methodName)
        {
            EngineLoop.s_invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName);
        }

        public bool IsInvoking() { return EngineLoop.s_invokes.Exists(i => i.owner == (object)this); }

        public bool IsInvoking(string methodName)
        {
            return EngineLoop.s_invokes.Exists(i => i.owner == (object)this && i.method == methodName);
        }
    }
}
