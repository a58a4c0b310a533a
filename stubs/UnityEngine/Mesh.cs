// Stand-in for the engine's UnityEngine.Mesh: vertex data and its bounds (plain storage; nothing is drawn).
namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32
        {
            get { var c = new Color32[colors.Length]; for (int i = 0; i < c.Length; i++) c[i] = colors[i]; return c; }
            set { var c = new Color[value.Length]; for (int i = 0; i < c.Length; i++) c[i] = value[i]; colors = c; }
        }
        public Bounds bounds { get; set; }
        public int vertexCount => vertices.Length;

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            // Every normal is set to Vector3.back here, whatever the triangles are; Unity's
            // RecalculateNormals works the normals out from the triangle faces.
            for (int i = 0; i < n.Length; i++) n[i] = Vector3.back;
            normals = n;
        }

        public void Clear()
        {
            vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; normals = new Vector3[0]; colors = new Color[0];
        }

        public void MarkDynamic() { }
    }
}
