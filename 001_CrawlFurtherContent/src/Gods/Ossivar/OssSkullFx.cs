using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar {
    /// <summary>
    /// RattleSkull's detached head: it chatters in place, biting the hero
    /// when close, and passes hits on to its owner. Recalled, it rolls back
    /// to the owner's neck, biting once on the way, and is gone; its owner
    /// dying or being disabled takes it too.
    /// </summary>
    public class OssSkullFx : MonoBehaviour {
        public const float ChatterRange = 10f;
        public const float ChatterEvery = 0.6f;
        public const float ChatterDamage = 0.3f;
        public const float RollSpeed = 150f;
        public const float RollDamage = 0.4f;

        RattleSkull m_owner;
        exSpriteAnimation m_anim;
        float m_next;
        bool m_rolling;
        bool m_bit;

        public void Bind(RattleSkull owner) {
            m_owner = owner;
            m_rolling = false;
            m_bit = false;
            m_next = Time.time + ChatterEvery;
            OssFloor.Hittable(gameObject, ChatterRange, 8f, 4f);
            m_anim = GetComponent<exSpriteAnimation>();
            if (m_anim != null && OssivarFx.SkullChatter != null)
                m_anim.Play(OssivarFx.SkullChatter, 0);
        }

        void OnDisable() {
            m_owner = null;
        }

        void OnDamaged(DamageInfo d) {
            if (m_owner != null) m_owner.HitThroughSkull(d);
        }

        /// <summary>Rolls home to the neck and vanishes on arrival.</summary>
        public void Recall() {
            if (m_rolling) return;
            m_rolling = true;
            m_bit = false;
            if (m_anim != null && OssivarFx.SkullRoll != null)
                m_anim.Play(OssivarFx.SkullRoll, 0);
        }

        /// <summary>Gone at once, with a shatter where it was.</summary>
        public void Vanish() {
            m_owner = null;
            if (OssivarFx.PlateShatter != null)
                SystemPool.Spawn(OssivarFx.PlateShatter, transform.position);
            if (gameObject.activeInHierarchy) SystemPool.Despawn(gameObject);
        }

        void Update() {
            if (m_owner == null || !m_owner.isActiveAndEnabled || !m_owner.Alive) {
                Vanish();
                return;
            }
            Vector2 pos = transform.position;
            GameObject hero = ModUtil.Hero();
            Vector2 heroPos = hero != null ? (Vector2)hero.transform.position
                : new Vector2(9999f, 9999f);
            if (!m_rolling) {
                if (Time.time >= m_next && (heroPos - pos).sqrMagnitude < ChatterRange * ChatterRange) {
                    m_next = Time.time + ChatterEvery;
                    m_owner.HurtHero(ChatterDamage, 0f, null);
                }
                return;
            }
            Vector2 d = m_owner.Neck - pos;
            float dist = d.magnitude;
            if (dist < 6f) {
                // Home: hand back to the owner and return to the pool.
                RattleSkull o = m_owner; m_owner = null;
                o.Home();
                SystemPool.Despawn(gameObject);
                return;
            }
            Vector2 to = pos + d / dist * Mathf.Min(dist, RollSpeed * Time.deltaTime);
            transform.position = new Vector3(to.x, to.y, transform.position.z);
            if (!m_bit && (heroPos - to).sqrMagnitude < 7f * 7f) {
                m_bit = true;
                m_owner.HurtHero(RollDamage, ChatterDamage, null);
            }
        }
    }
}
