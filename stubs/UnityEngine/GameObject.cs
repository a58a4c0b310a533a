// Stand-in for the engine's UnityEngine.GameObject: a named object holding components (the first is its
// Transform), active or not, with a layer and a tag; SendMessage calls a method by name on its scripts.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> ComponentList = new List<Component>();
        internal Transform m_transform;
        internal bool m_active = true;
        internal bool m_isPrefab;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_transform.m_awoken = true;
            ComponentList.Add(m_transform);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal void ResetForCopy()
        {
            ComponentList = new List<Component>();
            m_transform = null;
            m_isPrefab = false;
        }

        public Transform transform { get { return m_transform; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the
        /// project's tag settings.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string tag) { return this.tag == tag; }

        public Scene scene
        {
            get
            {
                if (m_transform.root.gameObject.m_isPrefab) return default(Scene);
                return m_transform.root.gameObject.m_dontDestroyOnLoad ? SceneManager.s_dontDestroy : SceneManager.GetActiveScene();
            }
        }

        // ---- active state ----

        public bool activeSelf { get { return m_active; } }

        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_active || m_destroyed) return false;
                Transform p = m_transform.parent;
                return p == null ? !m_isPrefab : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            bool was = activeInHierarchy;
            m_active = value;
            if (was != activeInHierarchy) PropagateActive(!was);
        }

        /// <summary>This object's activeInHierarchy became `on`: wake/enable or disable its scripts, then its children's.</summary>
        internal void PropagateActive(bool on)
        {
            foreach (Component c in ComponentList.ToArray())
            {
                if (c.m_destroyed) continue;
                if (on) c.Wake();
                else
                {
                    if (c is Behaviour b && b.enabled) EngineLoop.Call(b, "OnDisable");
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in m_transform.ChildList.ToArray())
                if (child.gameObject.m_active) child.gameObject.PropagateActive(on);
        }

        /// <summary>After Instantiate: wakes the new tree when it is active.</summary>
        internal void ActivateTree()
        {
            if (activeInHierarchy) PropagateActive(true);
        }

        // ---- destroy ----

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            if (activeInHierarchy) PropagateActive(false);
            DestroyTree();
            m_transform.DetachQuiet();
        }

        void DestroyTree()
        {
            foreach (Transform child in m_transform.ChildList.ToArray()) child.gameObject.DestroyTree();
            foreach (Component c in ComponentList.ToArray()) c.Dispose();
            MarkDestroyed();
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            // Only the first type of each RequireComponent is added here; Unity also adds the
            // second and third types the attribute can name.
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            ComponentList.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.s_behaviours.Add(mb);
            if (activeInHierarchy) c.Wake();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in ComponentList)
                if (c is T t && !c.m_destroyed) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in ComponentList)
                if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in ComponentList)
                if (!c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public T[] GetComponents<T>() { return Collect<T>(false, true, false).ToArray(); }

        public Component[] GetComponents(Type type) { return Collect(type, false, true, false).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> all = Collect<T>(true, includeInactive, false);
            return all.Count > 0 ? all[0] : default(T);
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            List<Component> all = Collect(type, true, includeInactive, false);
            return all.Count > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(true, includeInactive, false).ToArray(); }

        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return Collect(type, true, includeInactive, false).ToArray(); }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            List<T> all = Collect<T>(false, includeInactive, true);
            return all.Count > 0 ? all[0] : default(T);
        }

        public Component GetComponentInParent(Type type)
        {
            List<Component> all = Collect(type, false, false, true);
            return all.Count > 0 ? all[0] : null;
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive) { return Collect<T>(false, includeInactive, true).ToArray(); }

        List<T> Collect<T>(bool children, bool includeInactive, bool parents)
        {
            var list = new List<T>();
            foreach (Component c in Collect(typeof(T), children, includeInactive, parents)) list.Add((T)(object)c);
            return list;
        }

        /// <summary>Components of a type on this object, and on its children (depth first) or its parents.</summary>
        List<Component> Collect(Type type, bool children, bool includeInactive, bool parents)
        {
            var list = new List<Component>();
            AddMatching(this, type, includeInactive, list);
            if (children) AddChildren(m_transform, type, includeInactive, list);
            if (parents)
                for (Transform p = m_transform.parent; p != null; p = p.parent) AddMatching(p.gameObject, type, includeInactive, list);
            return list;
        }

        static void AddMatching(GameObject go, Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.ComponentList)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
        }

        static void AddChildren(Transform t, Type type, bool includeInactive, List<Component> list)
        {
            foreach (Transform child in t.ChildList)
            {
                AddMatching(child.gameObject, type, includeInactive, list);
                AddChildren(child, type, includeInactive, list);
            }
        }

        // ---- messages ----

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }

        public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            for (Transform t = m_transform; t != null; t = t.parent) any |= t.gameObject.Deliver(methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }

        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        bool Broadcast(string methodName, object value)
        {
            bool any = Deliver(methodName, value);
            foreach (Transform child in m_transform.ChildList.ToArray()) any |= child.gameObject.Broadcast(methodName, value);
            return any;
        }

        /// <summary>Calls the named method on every script of this (active) object; true when one had it.</summary>
        bool Deliver(string methodName, object value)
        {
            if (!activeInHierarchy) return false;
            bool any = false;
            foreach (Component c in ComponentList.ToArray())
            {
                if (c.m_destroyed || !(c is MonoBehaviour mb)) continue;
                MethodInfo m = EngineLoop.FindMessage(c.GetType(), methodName, value);
                if (m == null) continue;
                any = true;
                object r = EngineLoop.Invoke(c, m, EngineLoop.Args(m, value));
                if (r is System.Collections.IEnumerator e) mb.StartCoroutine(e);
            }
            return any;
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int cut = path.IndexOf('/');
                string first = cut < 0 ? path : path.Substring(0, cut);
                foreach (Object o in s_all.Values)
                    if (o is GameObject g && g.m_transform.parent == null && g.name == first && g.activeInHierarchy)
                    {
                        Transform t = cut < 0 ? g.m_transform : g.m_transform.Find(path.Substring(cut + 1));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            foreach (Object o in s_all.Values)
                if (o is GameObject g && g.name == name && g.activeInHierarchy) return g;
            return null;
        }

        /// <summary>
        /// A tag that is not defined just gives null in this stub, unlike Unity, which throws for a
        /// tag the project does not define.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            foreach (Object o in s_all.Values)
                if (o is GameObject g && g.tag == tag && g.activeInHierarchy) return g;
            return null;
        }
    }
}
