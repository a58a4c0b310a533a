/*
 * Snares a live hero who is still standing inside the snare's ellipse once it has armed, then
 * returns the snare to the pool. On its first Update it checks whether it landed on YsvFloor
 * cover. An iced snare plays its own clip, lays two pips instead of one and dissolves after
 * IcedMax seconds or once the cover is gone. Arm resets all state, and OnEnable calls it so a
 * pooled instance starts fresh.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    /// <summary>
    ///  The Stitch: for a third of a second after it lands the thread is still
    ///  raveling — stepping off it is the whole interaction. A hero who stays is snared.
    /// </summary>
    public class YsvSnareFx : MonoBehaviour
    {
        public const float RX = 9f;
        public const float RY = 4.5f;
        public const float ArmDelay = 0.3f;
        public const float IcedMax = 40f;

        float m_age;
        bool m_done;
        bool m_checked;
        bool m_iced;

        public void Arm() { m_age = 0f; m_done = false; m_checked = false; m_iced = false; }
        void OnEnable() { Arm(); }

        void Update()
        {
            if (m_done) return;
            m_age += Time.deltaTime;

            var at = (Vector2)transform.position;
            if (!m_checked)
            {
                m_checked = true;
                m_iced = YsvFloor.Covers(at);
                if (m_iced) YsvUtil.Play(gameObject, YsveldFx.SnareIcedClip);
            }
            // The iced expiry is checked before the ArmDelay wait, so an iced snare can vanish
            // before it ever arms.
            if (m_iced && (m_age > IcedMax || !YsvFloor.Covers(at)))
            {
                SystemPool.Despawn(gameObject);
                return;
            }
            if (m_age < ArmDelay) return;

            var hero = ModUtil.Hero();
            if (hero == null) return;
            var vector = (Vector2)hero.transform.position - at;
            // 81 and 20.25 are RX² and RY², so this is the ellipse test. A hero 9 units straight
            // to the side scores 81/81 = 1 and is still caught.
            if (vector.x * vector.x / 81f + vector.y * vector.y / 20.25f > 1f) return;

            var health = hero.GetComponent<Health>();
            if (health == null || !health.IsAlive()) return;

            // m_done stops Update at its first line, so the snare fires at most once per Arm.
            m_done = true;
            var src = FxFactory.SourceOf(gameObject);
            var player = hero.GetComponent<Player>();
            var status = FxFactory.GetStatus("StatusStuckToFloor");
            if (player != null && status != null) player.AddStatus(status, src, "modysvsnare");
            YsvUtil.Rime(hero, src, m_iced ? 2 : 1, m_iced);
            if (YsveldFx.SnareSnap != null) SystemPool.Spawn(YsveldFx.SnareSnap, hero.transform.position);
            SystemPool.Despawn(gameObject);
        }
    }
}
