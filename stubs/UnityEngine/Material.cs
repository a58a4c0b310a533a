// Stand-in for the engine's UnityEngine.Material: a shader and the named properties set on it (plain storage;
// a property exists once something set it; kept in a list so that a copied material gets its own).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private List<KeyValuePair<string, object>> m_props = new List<KeyValuePair<string, object>>();

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public string[] shaderKeywords { get; set; } = new string[0];

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            shaderKeywords = (string[])source.shaderKeywords.Clone();
            m_props = new List<KeyValuePair<string, object>>(source.m_props);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        T Get<T>(string name, T fallback)
        {
            int i = m_props.FindIndex(kv => kv.Key == name);
            return i >= 0 && m_props[i].Value is T t ? t : fallback;
        }

        void Set(string name, object value)
        {
            int i = m_props.FindIndex(kv => kv.Key == name);
            if (i >= 0) m_props[i] = new KeyValuePair<string, object>(name, value);
            else m_props.Add(new KeyValuePair<string, object>(name, value));
        }

        /// <summary>
        /// This is true only for properties something has set, unlike Unity, which reports the
        /// properties the shader declares; likewise, getting an unset property here returns the
        /// fixed fallback rather than the shader's default.
        /// </summary>
        public bool HasProperty(string name) { return m_props.Exists(kv => kv.Key == name); }

        public void SetColor(string name, Color value) { Set(name, value); }
        public Color GetColor(string name) { return Get(name, new Color(0f, 0f, 0f, 0f)); }
        public void SetFloat(string name, float value) { Set(name, value); }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetInt(string name, int value) { Set(name, (float)value); }
        public int GetInt(string name) { return (int)Get(name, 0f); }
        public void SetVector(string name, Vector4 value) { Set(name, value); }
        public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
        public void SetTexture(string name, Texture value) { Set(name, value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTextureOffset(string name, Vector2 value) { Set(name + "_ST.offset", value); }
        public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", Vector2.zero); }
        public void SetTextureScale(string name, Vector2 value) { Set(name + "_ST.scale", value); }
        public Vector2 GetTextureScale(string name) { return Get(name + "_ST.scale", Vector2.one); }

        public void CopyPropertiesFromMaterial(Material mat) { m_props = new List<KeyValuePair<string, object>>(mat.m_props); }

        public void EnableKeyword(string keyword)
        {
            if (System.Array.IndexOf(shaderKeywords, keyword) < 0)
            {
                var list = new List<string>(shaderKeywords) { keyword };
                shaderKeywords = list.ToArray();
            }
        }

        public void DisableKeyword(string keyword)
        {
            var list = new List<string>(shaderKeywords);
            list.Remove(keyword);
            shaderKeywords = list.ToArray();
        }

        public bool IsKeywordEnabled(string keyword) { return System.Array.IndexOf(shaderKeywords, keyword) >= 0; }
    }
}
