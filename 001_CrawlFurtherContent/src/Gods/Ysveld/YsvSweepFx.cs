/*
 * An arc attack centred on its owner. On its first Update it finds the owner through the effect's
 * source, takes a side from the owner's facing and spawns mirrored art. Over Time_ seconds the
 * swept angle grows from 0 to 180 degrees. A live hero inside the squashed ellipse and within that
 * angle is hurt, pushed away from the owner and given pips, once. The object returns itself to the
 * pool 0.05 seconds after the sweep ends.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    /// <summary>
    ///  The Shuttle sweeps an arc across its wedge of the floor, widening over its
    ///  life. A hero caught inside is hurt, pushed and takes pips.
    /// </summary>
    public class YsvSweepFx : MonoBehaviour
    {
        public const float Radius = 40f;
        public const float Squash = 0.6f;
        public const float Time_ = 0.3f;
        public const float Damage = 1.2f;
        public const float Push = 160f;

        GameObject m_owner;
        float m_age;
        float m_side;
        bool m_hit;
        bool m_started;

        void OnEnable() { m_age = 0f; m_hit = false; m_started = false; }

        void Update()
        {
            if (!m_started)
            {
                m_started = true;
                m_owner = YsvUtil.Owner(gameObject);
                var move = m_owner != null ? m_owner.GetComponent<PlayerMovement>() : null;
                m_side = move != null && move.GetFaceDirection().x < 0 ? -1 : 1;
                var art = YsveldFx.TrainSweepArt != null ? SystemPool.Spawn(YsveldFx.TrainSweepArt, transform.position) : null;
                if (art != null) art.transform.localScale = new Vector3(m_side, 1, 1);
            }

            m_age += Time.deltaTime;
            if (m_age > Time_ + 0.05f)
            {
                SystemPool.Despawn(gameObject);
                return;
            }
            if (m_hit || m_owner == null) return;

            var hero = YsvUtil.LiveHero();
            if (hero == null) return;

            var vector = (Vector2)hero.transform.position - (Vector2)m_owner.transform.position;
            // The ellipse reaches 40 units to each side of the owner and 24 units up or down.
            float dx = vector.x / Radius, dy = vector.y / (Radius * Squash);
            if (dx * dx + dy * dy > 1) return;

            float f = Mathf.Clamp01(m_age / Time_);
            float winding = f * 180f;
            // Angles start behind the owner. With m_side 1, a hero straight behind is at 0 degrees
            // and one straight ahead is at 180. At half time (winding 90) only the back half can
            // be hit.
            float angle = Mathf.Atan2(Mathf.Abs(vector.y), -vector.x * m_side) * Mathf.Rad2Deg;
            if (angle > winding) return;

            m_hit = true;
            var src = YsvUtil.Source(m_owner);
            YsvUtil.Hurt(hero, Damage, vector, src, Push);
            // Owners without YsveldBehaviour give one pip. More than one pip also sets ignoreGap.
            YsvUtil.Rime(hero, src, YsvPips(m_owner), YsvPips(m_owner) > 1);
        }

        static int YsvPips(GameObject owner)
        {
            var extra = owner != null ? owner.GetComponent<YsveldBehaviour>() : null;
            return extra != null ? extra.PipsPerHit : 1;
        }
    }
}
