using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar {
    /// <summary>
    /// A thrown spear's flight: it owns the upright spear that lands at the
    /// end of it. The floor spear appears exactly once, and only when the
    /// flight ends without having hit anything.
    /// </summary>
    public class OssSpearFlightFx : MonoBehaviour {
        public const float Height = 12f;
        bool m_live;
        bool m_hit;

        void OnEnable() {
            m_live = true;
            m_hit = false;
        }

        void MsgOnAttackContact(DamageInfo d) {
            m_hit = true;
        }

        void OnDisable() {
            if (!m_live) return;
            m_live = false;
            if (m_hit || OssivarFx.SpearStand == null) return;
            // The standing spear is placed Height below the flight's end.
            GameObject spear = SystemPool.Spawn(OssivarFx.SpearStand,
                transform.position - new Vector3(0f, Height, 0f));
            if (spear == null) return;
            (spear.GetComponent<OssSpearFx>()
                ?? spear.AddComponent<OssSpearFx>())
                .Begin(FxFactory.SourceOf(gameObject));
        }
    }
}
