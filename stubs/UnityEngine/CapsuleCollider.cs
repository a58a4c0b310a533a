// Stand-in for the engine's UnityEngine.CapsuleCollider: a capsule (center, radius, height along axis
// `direction`: 0 x, 1 y, 2 z) as plain data.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override Bounds LocalBounds()
        {
            Vector3 size = Vector3.one * (radius * 2f);
            size[direction] = Mathf.Max(height, radius * 2f);
            return new Bounds(center, size);
        }
    }
}
