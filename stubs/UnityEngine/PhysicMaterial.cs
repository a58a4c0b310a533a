// Stand-in for the engine's UnityEngine.PhysicMaterial: a collider's friction and bounce as plain data.
namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
    }
}
