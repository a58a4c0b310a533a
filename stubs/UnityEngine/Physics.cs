// Stand-in for the engine's UnityEngine.Physics: ray casts against the world boxes of the enabled colliders
// on active objects whose layer is in the mask (no simulation).
namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Vector3 origin, Vector3 direction)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            return Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float d;
                Vector3 n;
                // The hit test here is against the collider's axis-aligned bounds. A sphere or
                // rotated box can therefore be hit at the corners of its box, where Unity's test
                // against the real shape would miss.
                if (!Slab(c.bounds, origin, dir, out d, out n) || d > maxDistance || (found && d >= hitInfo.distance)) continue;
                hitInfo = new RaycastHit { point = origin + dir * d, normal = n, distance = d, collider = c };
                found = true;
            }
            return found;
        }

        // Entry distance of a ray into a box, and the face normal it enters through (a ray starting inside
        // the box does not hit it, as the engine's casts do not).
        static bool Slab(Bounds b, Vector3 o, Vector3 dir, out float dist, out Vector3 normal)
        {
            dist = 0f;
            normal = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector3 lo = b.min, hi = b.max;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(dir[axis]) < 1e-8f)
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis]) return false;
                    continue;
                }
                float t1 = (lo[axis] - o[axis]) / dir[axis], t2 = (hi[axis] - o[axis]) / dir[axis];
                float sign = -1f;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; sign = 1f; }
                if (t1 > tmin)
                {
                    tmin = t1;
                    normal = Vector3.zero;
                    normal[axis] = sign;
                }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmin < 0f) return false;
            dist = tmin;
            return true;
        }
    }
}
