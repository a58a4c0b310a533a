using CrawlFurther.Art;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    // Keeps a mod-owned effect with its OWNER instead of reparenting it: each
    // frame the effect is placed just in front of the owner and, when following,
    // at the owner's position plus an offset. When the owner goes inactive (or
    // dies, if asked) the binding ends and a following effect is despawned.
    public class ModAttach : MonoBehaviour
    {
        private Transform m_to;
        private Health m_hp;
        private Vector2 m_off;
        private bool m_follow;
        private bool m_dieWith;
        private float m_dz;

        // Keeps an effect in front of its owner without moving it in x/y.
        public static void Front(GameObject fx, GameObject to, float dz = 0.03f) =>
            Bind(fx, to, false, Vector2.zero, dz, false);

        public static GameObject Spawn(GameObject tmpl, GameObject to, Vector2 offset,
                                       float dz = 0.03f, bool dieWithTarget = true)
        {
            if (tmpl == null || to == null) return null;
            var fx = SystemPool.Spawn(tmpl, (Vector3)((Vector2)to.transform.position + offset));
            Bind(fx, to, true, offset, dz, dieWithTarget);
            return fx;
        }

        private static void Bind(GameObject fx, GameObject to, bool follow,
                                 Vector2 off, float dz, bool dieWith)
        {
            if (fx == null || to == null) return;
            var a = fx.GetComponent<ModAttach>() ?? fx.AddComponent<ModAttach>();
            a.m_to = to.transform;
            a.m_hp = to.GetComponent<Health>();
            a.m_off = off;
            a.m_follow = follow;
            a.m_dz = dz;
            a.m_dieWith = dieWith;
            a.enabled = true;
            a.LateUpdate();
        }

        // Whether an active effect is currently bound to the given owner.
        public static bool Owns(GameObject fx, GameObject to)
        {
            var a = fx != null && fx.activeInHierarchy ? fx.GetComponent<ModAttach>() : null;
            return a != null && to != null && a.m_to == to.transform;
        }

        // Unbinds an effect from its owner and despawns it unless a deload is running.
        public static void Drop(GameObject fx, GameObject to)
        {
            if (!Owns(fx, to)) return;
            fx.GetComponent<ModAttach>().m_to = null;
            if (!SystemMain.GetDeloadInProgress())
                SystemPool.Despawn(fx);
        }

        private void LateUpdate()
        {
            if (m_to == null) return;
            if (!m_to.gameObject.activeInHierarchy ||
                (m_dieWith && m_hp != null && !m_hp.IsAlive()))
            {
                m_to = null;
                if (m_follow) SystemPool.Despawn(gameObject);
                return;
            }
            Vector2 xy = m_follow ? (Vector2)m_to.position + m_off
                                  : (Vector2)transform.position;
            transform.position = new Vector3(xy.x, xy.y, m_to.position.z - m_dz);
        }

        private void Recycle(GameObject prefab)
        {
            m_to = null;
        }

        private void OnDisable()
        {
            m_to = null;
        }
    }
}
