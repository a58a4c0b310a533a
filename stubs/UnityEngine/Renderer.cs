// Stand-in for the engine's UnityEngine.Renderer: materials, sorting and world bounds of what an object draws
// (the extent of its MeshFilter's mesh, else an estimate of its TextMesh's text).
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_materials = new Material[0];
        private bool m_instanced;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool receiveShadows { get; set; } = true;
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; } = UnityEngine.Rendering.ShadowCastingMode.On;
        /// <summary>
        /// In Unity isVisible is true only while some camera renders the object; this stub reports
        /// it from the enabled flag and from the object being active in the hierarchy.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set { m_materials = new[] { value }; m_instanced = false; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
            set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; m_instanced = false; }
        }

        // The renderer's own copies of its materials, made the first time they are asked for.
        public Material material
        {
            get { Instance(); return m_materials.Length > 0 ? m_materials[0] : null; }
            set { m_materials = new[] { value }; m_instanced = true; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])m_materials.Clone(); }
            set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; m_instanced = true; }
        }

        void Instance()
        {
            if (m_instanced) return;
            var copies = new Material[m_materials.Length];
            for (int i = 0; i < copies.Length; i++)
                if (m_materials[i] != null) copies[i] = new Material(m_materials[i]) { name = m_materials[i].name + " (Instance)" };
            m_materials = copies;
            m_instanced = true;
        }

        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                if (t == null) return new Bounds();
                Bounds local;
                if (!LocalBounds(out local)) return new Bounds(t.position, Vector3.zero);
                Vector3 lo = local.min, hi = local.max;
                var b = new Bounds(t.TransformPoint(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                return b;
            }
        }

        bool LocalBounds(out Bounds local)
        {
            local = new Bounds();
            MeshFilter mf = GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null && mf.sharedMesh.vertexCount > 0)
            {
                local = mf.sharedMesh.bounds;
                return true;
            }
            // Unity takes a TextMesh's bounds from its generated glyph mesh; this stub only
            // estimates them from the longest line, the line count and the anchor.
            TextMesh tm = GetComponent<TextMesh>();
            if (tm == null || string.IsNullOrEmpty(tm.text)) return false;
            // Text: half the font size a character across, one line height a line, in characterSize/10 units.
            string[] lines = tm.text.Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Mathf.Max(longest, l.Length);
            int size = tm.fontSize > 0 ? tm.fontSize : tm.font != null ? tm.font.fontSize : 16;
            float unit = tm.characterSize * 0.1f;
            float w = longest * size * 0.5f * unit;
            float h = lines.Length * size * 1.2f * tm.lineSpacing * unit;
            int a = (int)tm.anchor;
            float cx = (a % 3 == 0 ? 0.5f : a % 3 == 1 ? 0f : -0.5f) * w;
            float cy = (a / 3 == 0 ? -0.5f : a / 3 == 1 ? 0f : 0.5f) * h;
            local = new Bounds(new Vector3(cx, cy, 0f), new Vector3(w, h, 0f));
            return true;
        }
    }
}
