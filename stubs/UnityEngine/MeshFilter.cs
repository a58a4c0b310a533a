// Stand-in for the engine's UnityEngine.MeshFilter: the mesh an object's renderer draws.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        private Mesh m_mesh;
        private bool m_instanced;

        public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; m_instanced = false; } }

        // The object's own copy of the shared mesh, made the first time it is asked for.
        public Mesh mesh
        {
            get
            {
                if (m_mesh != null && !m_instanced)
                {
                    Mesh src = m_mesh;
                    m_mesh = new Mesh { name = src.name + " Instance", vertices = src.vertices, triangles = src.triangles, uv = src.uv,
                                        normals = src.normals, colors = src.colors, bounds = src.bounds };
                    m_instanced = true;
                }
                return m_mesh;
            }
            set { m_mesh = value; m_instanced = true; }
        }
    }
}
