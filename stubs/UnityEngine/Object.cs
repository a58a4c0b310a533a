// Stand-in for the engine's UnityEngine.Object: the base of every engine object. Every live object is
// kept in one list (FindObjectsOfType, Resources.FindObjectsOfTypeAll); a destroyed object compares equal
// to null. Instantiate deep-copies a GameObject tree with its components (fields copied by reflection,
// references into the copied tree pointed at the copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal static readonly SortedDictionary<int, Object> s_all = new SortedDictionary<int, Object>();

        int m_instanceId;
        string m_name;
        internal bool m_destroyed;
        internal bool m_dontDestroyOnLoad;

        public Object() { Register(this); }

        static void Register(Object o)
        {
            o.m_instanceId = ++s_nextId;
            o.m_destroyed = false;
            s_all[o.m_instanceId] = o;
        }

        public virtual string name { get { return m_name; } set { m_name = value; } }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_instanceId; }

        public override string ToString() { return m_destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        public override int GetHashCode() { return m_instanceId; }

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && m_destroyed;
        }

        static bool IsNull(Object o) { return (object)o == null || o.m_destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        // ---- destroy ----

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.QueueDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // allowDestroyingAssets is ignored here; Unity refuses to destroy an asset, and logs
            // an error, unless it is true.
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        /// <summary>Removes the object now: a GameObject with its children and components, a component from its object.</summary>
        internal virtual void DestroyNow()
        {
            MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            m_destroyed = true;
            s_all.Remove(m_instanceId);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // When the target is a child, its root is marked here. Unity's DontDestroyOnLoad only
            // works on root GameObjects and components on them, and warns otherwise.
            if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
            target.m_dontDestroyOnLoad = true;
        }

        // ---- find ----

        internal static bool InScene(Object o)
        {
            if (o is GameObject g) return g.activeInHierarchy;
            if (o is Component c) return c.gameObject != null && c.gameObject.activeInHierarchy;
            // Objects that are neither a GameObject nor a Component count as in the scene here, so
            // FindObjectsOfType returns them. Unity's FindObjectsOfType does not return assets
            // such as meshes or materials.
            return true;
        }

        internal static List<Object> AllOfType(Type type, bool sceneOnly)
        {
            var list = new List<Object>();
            foreach (Object o in s_all.Values)
                if (!o.m_destroyed && type.IsInstanceOfType(o) && (!sceneOnly || InScene(o))) list.Add(o);
            return list;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<Object> all = AllOfType(typeof(T), true);
            var arr = new T[all.Count];
            for (int i = 0; i < arr.Length; i++) arr[i] = (T)all[i];
            return arr;
        }

        public static Object[] FindObjectsOfType(Type type) { return AllOfType(type, true).ToArray(); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in s_all.Values)
                if (!o.m_destroyed && type.IsInstanceOfType(o) && InScene(o)) return o;
            return null;
        }

        // ---- instantiate ----

        public static Object Instantiate(Object original) { return Clone(original, null, false, null); }

        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null); }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Clone(original, parent, instantiateInWorldSpace, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, null, true, (position, rotation));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Clone(original, parent, true, (position, rotation));
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null); }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, true, (position, rotation));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, true, (position, rotation));
        }

        static Object Clone(Object original, Transform parent, bool worldStays, (Vector3, Quaternion)? place)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = original.CopyShallow();
                RemapFields(copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(srcGo, map);
            var comps = new List<Component>();
            foreach (var pair in map)
                if (pair.Value is Component c) comps.Add(c);
            foreach (Component c in comps) RemapFields(c, map);
            root.name = srcGo.name + "(Clone)";
            Transform st = srcGo.transform, rt = root.transform;
            if (parent != null)
            {
                rt.SetParentQuiet(parent);
                if (worldStays)
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
            }
            else
            {
                rt.localPosition = st.position;
                rt.localRotation = st.rotation;
            }
            if (place.HasValue)
            {
                rt.position = place.Value.Item1;
                rt.rotation = place.Value.Item2;
            }
            root.ActivateTree();
            return original is Component ? map[original] : root;
        }

        internal Object CopyShallow()
        {
            // Every field keeps the source's value here, private and [NonSerialized] ones
            // included. Unity's Instantiate copies only serialized fields, so in the engine the
            // other fields start from their initializers.
            var copy = (Object)MemberwiseClone();
            Register(copy);
            copy.m_dontDestroyOnLoad = false;
            return copy;
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = (GameObject)src.CopyShallow();
            go.ResetForCopy();
            map[src] = go;
            foreach (Component c in src.ComponentList)
            {
                var cc = (Component)c.CopyShallow();
                cc.ResetForCopy(go);
                go.ComponentList.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in src.transform.ChildList)
            {
                GameObject copy = CopyTree(child.gameObject, map);
                copy.transform.SetParentQuiet(go.transform);
            }
            return go;
        }

        static readonly HashSet<Type> s_engineBases = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject)
        };

        /// <summary>Points references to objects of the copied tree at their copies; arrays and lists are copied.</summary>
        static void RemapFields(Object target, Dictionary<Object, Object> map)
        {
            for (Type t = target.GetType(); t != null && !s_engineBases.Contains(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType.IsValueType) continue;
                    object v = f.GetValue(target);
                    if (v == null) continue;
                    object nv = RemapValue(v, map);
                    if (!ReferenceEquals(nv, v)) f.SetValue(target, nv);
                }
            }
        }

        static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // Objects of the game's [Serializable] classes are copied by value (to the engine's depth limit of 10), as the engine serializes them.
        static object RemapValue(object v, Dictionary<Object, Object> map, int depth = 0)
        {
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : v;
            if (depth > 10) return v;
            if (v is Array arr)
            {
                var copy = (Array)arr.Clone();
                if (arr.Rank == 1 && !arr.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++)
                        if (copy.GetValue(i) != null) copy.SetValue(RemapValue(copy.GetValue(i), map, depth + 1), i);
                return copy;
            }
            Type vt = v.GetType();
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var copy = (IList)Activator.CreateInstance(vt, src.Count);
                foreach (object e in src) copy.Add(e == null ? null : RemapValue(e, map, depth + 1));
                return copy;
            }
            if (vt.IsClass && vt.IsSerializable && vt.Assembly != typeof(object).Assembly && !(v is Delegate))
            {
                object copy = s_memberwiseClone.Invoke(v, null);
                for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.FieldType.IsValueType && f.GetValue(copy) != null) f.SetValue(copy, RemapValue(f.GetValue(copy), map, depth + 1));
                return copy;
            }
            return v;
        }
    }
}
