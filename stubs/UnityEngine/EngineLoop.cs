// Stand-in for the engine's player loop: the host calls Frame() once per frame of 1/60 s. Lifecycle
// methods (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy) are found
// by name, private or public, on the script's class or any base class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
            public float rate;
        }

        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> s_invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        public const float FrameTime = 1f / 60f;

        /// <summary>One frame: time, Start/FixedUpdate/Update, coroutines and Invokes, LateUpdate, the IMGUI
        /// pass (OnGUI), the end of the input frame, then the destroys that came due.</summary>
        public static void Frame()
        {
            Time.Advance(FrameTime);
            MonoBehaviour[] all = s_behaviours.ToArray();
            foreach (MonoBehaviour mb in all)
            {
                if (mb.m_started || !mb.isActiveAndEnabled) continue;
                mb.m_started = true;
                if (Call(mb, "Start") is IEnumerator routine && mb.isActiveAndEnabled) mb.StartCoroutine(routine);
            }
            Each(all, "FixedUpdate");
            Each(all, "Update");
            foreach (Coroutine c in s_coroutines.ToArray()) c.Step();
            s_coroutines.RemoveAll(c => c.m_done);
            RunInvokes();
            Each(all, "LateUpdate");
            all = s_behaviours.ToArray();
            GUIRecord.BeginFrame();
            GUIRecord.BeginPass(EventType.Layout);
            Each(all, "OnGUI");
            GUIRecord.BeginPass(EventType.Repaint);
            Each(all, "OnGUI");
            GUIRecord.EndFrame();
            Input.EndFrame();
            RunDestroys();
        }

        static void Each(MonoBehaviour[] all, string method)
        {
            foreach (MonoBehaviour mb in all)
                if (mb.m_started && mb.isActiveAndEnabled) Call(mb, method);
        }

        static void RunInvokes()
        {
            foreach (Invocation i in s_invokes.ToArray())
            {
                if (i.at > Time.time || !s_invokes.Contains(i)) continue;
                if (i.rate > 0f) i.at += i.rate;
                else s_invokes.Remove(i);
                if (i.owner.m_destroyed) { s_invokes.Remove(i); continue; }
                Call(i.owner, i.method);
            }
        }

        internal static void QueueDestroy(Object obj, float at) { s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, at)); }

        static void RunDestroys()
        {
            foreach (var d in s_destroyQueue.ToArray())
            {
                if (d.Value > Time.time) continue;
                s_destroyQueue.Remove(d);
                if (!d.Key.m_destroyed) d.Key.DestroyNow();
            }
        }

        /// <summary>Host hook for the game stand-in: makes a root object a prefab asset (outside the scene:
        /// scene.IsValid() false, never woken or updated, found only by Resources.FindObjectsOfTypeAll). Its
        /// copies made by Instantiate are ordinary active scene objects. Call it before adding components,
        /// so that none of them wakes.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.transform.SetParentQuiet(null);
            go.m_isPrefab = true;
            go.m_active = true;
            return go;
        }

        // ---- calls by name ----

        /// <summary>Calls a parameterless method by name, if the object's class has one; logs what it throws.</summary>
        internal static object Call(object target, string method)
        {
            MethodInfo m = Find(target.GetType(), method, 0);
            return m == null ? null : Invoke(target, m, null);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            catch (ArgumentException e) { Debug.LogException(e); return null; }
        }

        /// <summary>The method a message goes to: one taking `value` when there is one, else one without parameters.</summary>
        internal static MethodInfo FindMessage(Type type, string name, object value)
        {
            MethodInfo one = Find(type, name, 1);
            if (value != null && one != null && one.GetParameters()[0].ParameterType.IsInstanceOfType(value)) return one;
            return Find(type, name, 0) ?? one;
        }

        /// <summary>The arguments for a message method: none, or `value` (the parameter type's default for null).</summary>
        internal static object[] Args(MethodInfo m, object value)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 0) return null;
            if (value == null && ps[0].ParameterType.IsValueType) value = Activator.CreateInstance(ps[0].ParameterType);
            return new[] { value };
        }

        static MethodInfo Find(Type type, string name, int argc)
        {
            var key = (type, argc + name);
            if (s_methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) { found = m; break; }
                if (found != null) break;
            }
            s_methods[key] = found;
            return found;
        }
    }
}
