// Stand-in for the engine's UnityEngine.LayerMask: a bit mask of layers, and the project's layer names.
namespace UnityEngine
{
    public struct LayerMask
    {
        private int m_Mask;

        // The engine's built-in layers and the layers the game's project defines.
        private static readonly string[] s_names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Wall", "WallBase", "PlayerBase", "DamagablePlayer", "DamagableProp", "", "", "",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""
        };

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        /// <summary>
        /// Names come only from the fixed table above, while Unity reads them from the project's
        /// tag and layer settings.
        /// </summary>
        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? s_names[layer] : ""; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return System.Array.IndexOf(s_names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l != -1) mask |= 1 << l;
            }
            return mask;
        }
    }
}
