// Stand-in for the engine's UnityEngine.Transform: local position, rotation and scale, the parent/child
// tree, and world values worked out through the parents.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform m_parent;
        internal List<Transform> ChildList = new List<Transform>();
        Vector3 m_localPosition;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;

        internal Transform() { }

        internal override void ResetForCopy(GameObject go)
        {
            base.ResetForCopy(go);
            m_awoken = true;
            m_parent = null;
            ChildList = new List<Transform>();
            go.m_transform = this;
        }

        // ---- local and world values ----

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }

        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }

        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, position);
            return m_parent == null ? p : m_parent.TransformPoint(p);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_parent == null ? position : m_parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
            return new Vector3(Div(p.x, m_localScale.x), Div(p.y, m_localScale.y), Div(p.z, m_localScale.z));
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : rotation * translation;
        }

        // ---- hierarchy ----

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }

        public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }

        public int childCount { get { return ChildList.Count; } }

        /// <summary>
        /// An index outside 0 to childCount-1 throws the list's ArgumentOutOfRangeException here;
        /// Unity throws a UnityException for a child that is out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return ChildList[index]; }

        /// <summary>
        /// The loop runs over a copy of the children taken at the call, so reparenting during a
        /// foreach is not seen here; Unity's enumerator reads the live children by index at each
        /// step.
        /// </summary>
        public IEnumerator GetEnumerator() { return ChildList.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            bool was = m_gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            SetParentQuiet(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = m_parent == null ? Vector3.one : m_parent.lossyScale;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (was != m_gameObject.activeInHierarchy) m_gameObject.PropagateActive(!was);
        }

        /// <summary>Changes the parent with no lifecycle calls and no change to the local values.</summary>
        internal void SetParentQuiet(Transform p)
        {
            DetachQuiet();
            m_parent = p;
            if (p != null) p.ChildList.Add(this);
        }

        internal void DetachQuiet()
        {
            if (m_parent != null) m_parent.ChildList.Remove(this);
            m_parent = null;
        }

        public void DetachChildren()
        {
            foreach (Transform c in ChildList.ToArray()) c.SetParent(null, true);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_parent)
                if (t == parent) return true;
            return false;
        }

        /// <summary>The descendant at a "a/b/c" path of child names (inactive ones too), or null.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.ChildList)
                    if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }
}
