/*
 * Begin must run after the spear is spawned from the pool; Update then moves it from standing to
 * crumbling on its own timer. While standing, each frame it checks whether its spot is clear for
 * the solid body and whether the hero is close enough to prick. Once its life is up it drops its
 * body, plays the crumble clip and, shortly after, leaves a rubble pile and despawns. OnDisable
 * turns the body off so a reused spear starts free to walk through.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar {
    /// <summary>
    /// A spear standing in the floor: solid once its spot is clear, it pricks
    /// the hero who comes close, at most once a second, with a hit and a
    /// bleed, and after its life crumbles into a rubble pile.
    /// </summary>
    public class OssSpearFx : MonoBehaviour {
        public const float Life = 5f;
        public const float Prick = 0.3f;
        public const float Touch = 7f;

        GameObject m_body;
        DamageSource m_src;
        exSpriteAnimation m_anim;
        float m_t;
        float m_pricked;
        bool m_solid;
        bool m_falling;

        public void Begin(DamageSource src) {
            m_src = src;
            m_t = 0f;
            // Time.time minus -9 is at least 9, so the first contact already passes the one-second
            // gap.
            m_pricked = -9f;
            m_solid = false;
            m_falling = false;
            m_body = OssFloor.Body(gameObject, 5f, 3f, 1f, 0f);
            m_anim = GetComponent<exSpriteAnimation>();
        }

        void OnDisable() {
            if (m_body != null) m_body.SetActive(false);
            // Clearing this makes a reused spear check its spot again before turning solid.
            m_solid = false;
        }

        void Update() {
            m_t += Time.deltaTime;
            Vector2 pos = transform.position;
            if (m_falling) {
                if (m_t > 0.45f) {
                    // Start and end are the same point, so the pile lies at the spear's spot only.
                    OssFloor.DropPile(pos, pos, m_src);
                    SystemPool.Despawn(gameObject);
                }
                return;
            }
            if (m_t > Life) {
                m_falling = true;
                m_t = 0f;
                if (m_body != null) m_body.SetActive(false);
                if (m_anim != null && OssivarFx.SpearCrumble != null)
                    m_anim.Play(OssivarFx.SpearCrumble, 0);
                return;
            }
            if (!m_solid && !OssFloor.Occupied(pos, 5f, 4f)) {
                m_solid = true;
                if (m_body != null) m_body.SetActive(true);
            }
            GameObject hero = ModUtil.Hero();
            // Pricked at 3.0 with the hero still close: at 3.5 the gap is 0.5 and is skipped; at
            // 4.0 it pricks again.
            if (hero == null || Time.time - m_pricked < 1f) return;
            Vector2 d = (Vector2)hero.transform.position - pos;
            // Squared distance against 49 stands for a radius of Touch.
            if (d.sqrMagnitude > Touch * Touch) return;
            m_pricked = Time.time;
            Health hh = hero.GetComponent<Health>();
            // A hero standing on the spear's centre is pushed straight up.
            if (hh != null && hh.IsAlive())
                hh.Damage(new DamageInfo(Prick, 0.6f, 0f,
                    d.sqrMagnitude > 0.01f ? d.normalized : Vector2.up,
                    m_src), false);
            // The bleed goes through the player's own status list.
            Player p = hero.GetComponent<Player>();
            Status bleed = FxFactory.GetStatus("StatusBleeding");
            if (p != null && bleed != null) p.AddStatus(bleed, m_src, "ossspear");
        }
    }
}
