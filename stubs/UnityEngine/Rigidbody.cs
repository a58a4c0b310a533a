// Stand-in for the engine's UnityEngine.Rigidbody: a body's physics settings as plain data (no simulation).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
    }
}
