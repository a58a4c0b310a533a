// Stand-in for the engine's UnityEngine.Resources: FindObjectsOfTypeAll finds every live object of a type,
// inactive objects, prefabs and assets too; Load finds a live object by the last part of its path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<Object> all = Object.AllOfType(typeof(T), false);
            var arr = new T[all.Count];
            for (int i = 0; i < arr.Length; i++) arr[i] = (T)all[i];
            return arr;
        }

        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.AllOfType(type, false).ToArray(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string n = path.Substring(path.LastIndexOf('/') + 1);
            foreach (Object o in Object.AllOfType(systemTypeInstance, false))
                if (o.name == n) return o;
            return null;
        }
    }
}
