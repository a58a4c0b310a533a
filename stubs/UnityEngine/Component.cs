// Stand-in for the engine's UnityEngine.Component: a part of a GameObject; forwards the finder and
// message calls to its object.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;

        public GameObject gameObject { get { return m_gameObject; } }

        public Transform transform { get { return m_gameObject?.m_transform; } }

        public override string name
        {
            get { return m_gameObject != null ? m_gameObject.name : base.name; }
            set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; }
        }

        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

        /// <summary>
        /// Any string compares here. Unity raises an error for a tag that is not defined in the
        /// project's tag list.
        /// </summary>
        public bool CompareTag(string tag) { return m_gameObject.tag == tag; }

        internal virtual void ResetForCopy(GameObject go)
        {
            m_gameObject = go;
            m_awoken = false;
        }

        /// <summary>Awake once, then OnEnable when enabled: the object became active (or this was added to an active one).</summary>
        internal void Wake()
        {
            if (!m_awoken)
            {
                m_awoken = true;
                EngineLoop.Call(this, "Awake");
                if (m_destroyed || !m_gameObject.activeInHierarchy) return;
            }
            if (this is Behaviour b && b.enabled) EngineLoop.Call(this, "OnEnable");
        }

        internal override void DestroyNow()
        {
            // A Transform is skipped silently in this stub; Unity logs an error when asked to
            // destroy a Transform component.
            if (m_destroyed || this is Transform) return;
            if (this is Behaviour b && b.enabled && m_gameObject != null && m_gameObject.activeInHierarchy) EngineLoop.Call(this, "OnDisable");
            Dispose();
        }

        /// <summary>OnDestroy (when it had woken), then off its object and out of the frame loop.</summary>
        internal void Dispose()
        {
            if (m_destroyed) return;
            if (m_awoken) EngineLoop.Call(this, "OnDestroy");
            if (this is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                EngineLoop.s_behaviours.Remove(mb);
            }
            m_gameObject?.ComponentList.Remove(this);
            MarkDestroyed();
        }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return m_gameObject.GetComponents(type); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return m_gameObject.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return m_gameObject.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
        public Component GetComponentInParent(Type type) { return m_gameObject.GetComponentInParent(type); }
        public T[] GetComponentsInParent<T>() { return m_gameObject.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return m_gameObject.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName) { m_gameObject.SendMessageUpwards(methodName); }
        public void SendMessageUpwards(string methodName, object value) { m_gameObject.SendMessageUpwards(methodName, value); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, options); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, value, options); }
        public void BroadcastMessage(string methodName) { m_gameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { m_gameObject.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, parameter, options); }
    }
}
