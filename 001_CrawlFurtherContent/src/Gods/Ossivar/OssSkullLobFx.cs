using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar {
    /// <summary>
    /// Attached to a lobbed head: when the projectile is disabled it tells
    /// the owning RattleSkull the one place the skull came to rest.
    /// </summary>
    public class OssSkullLobFx : MonoBehaviour {
        bool m_live;

        void OnEnable() {
            m_live = true;
        }

        void OnDisable() {
            if (!m_live) return;
            m_live = false;
            DamageSource src = FxFactory.SourceOf(gameObject);
            GameObject owner = src != null ? src.m_sourceOwner : null;
            RattleSkull o = owner != null
                ? owner.GetComponent<RattleSkull>() : null;
            if (o != null) o.Landed(transform.position);
        }
    }
}
