// Stand-in for the engine's UnityEngine.Shader: a named shader; Find hands out one shared object per name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Shader s;
            if (!s_shaders.TryGetValue(name, out s)) s_shaders[name] = s = new Shader { name = name };
            return s;
        }

        public bool isSupported => true;
        public int renderQueue { get; set; } = 3000;

        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }
}
