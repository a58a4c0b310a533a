/*
 * Drags a bone pile along the ground. Each frame it waits out the settle time and any lock,
 * re-picks a target every quarter second and moves toward it, and it shows a looping crawl clip
 * while it moves. When it stops, it resumes whatever clip was playing before, at the saved time.
 * The list of candidate monsters is static, so every pile shares one scan per quarter second. Time
 * spent moving is capped at MaxCrawl seconds, and a blocked path uses up the whole cap at once, so
 * the pile stays put until Restart.
 */
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // Crawls a bone pile toward the nearest Ossivar monster that wants it, else toward a living Shepherd
    // in range (at double speed), for a limited time and only over clear ground.
    public class OssBoneCrawlFx : MonoBehaviour
    {
        /// <summary>
        /// Seek and ShepherdRange are search radii. Speed is in units per second. MaxCrawl and
        /// Settle are in seconds. Arrive and AtFeet are stopping distances, and AtFeet is also the
        /// distance inside which a Shepherd is not picked.
        /// </summary>
        public const float Seek = 90f;
        public const float ShepherdRange = 140f;
        public const float Speed = 34f;
        public const float MaxCrawl = 6f;
        public const float Settle = 0.5f;
        public const float Arrive = 3f;
        public const float AtFeet = 12f;

        /// <summary>
        /// Built once and shared by all piles.
        /// </summary>
        static exSpriteAnimClip s_crawl;
        static readonly List<OssivarMonster> s_kin = new List<OssivarMonster>();
        /// <summary>
        /// A value of -1 makes the first Kin call scan.
        /// </summary>
        static float s_kinAt = -1f;
        BonePileFx m_pile;
        exSpriteAnimation m_anim;
        /// <summary>
        /// The clip and time that were playing before the crawl started, which Stop resumes.
        /// </summary>
        exSpriteAnimClip m_life;
        float m_lifeTime;

        /// <summary>
        /// Resets the age as well, so the settle delay applies again.
        /// </summary>
        public void Restart() { m_age = 0f; m_think = 0f; m_crawled = 0f; m_target = null; m_crawling = false; }

        Transform m_target;
        bool m_herd;      // answering a Shepherd
        float m_age, m_think, m_crawled;
        bool m_crawling;

        void OnEnable() { Restart(); }
        void OnDisable() { m_crawling = false; m_target = null; }

        static List<OssivarMonster> Kin()
        {
            // Piles that call within 0.25 s of the last scan share its list instead of searching
            // the scene again.
            if (Time.time - s_kinAt < 0.25f) return s_kin;
            s_kinAt = Time.time;
            s_kin.Clear();
            foreach (OssivarMonster m in FindObjectsOfType<OssivarMonster>())
                if (m != null && m.isActiveAndEnabled) s_kin.Add(m);
            return s_kin;
        }

        static bool Shepherd(OssivarMonster m)
        {
            ModMonster k = m.GetComponent<ModMonster>();
            OssivarTraits t = k != null ? k.Traits as OssivarTraits : null;
            Health hp = m.GetComponent<Health>();
            // Needs the shepherd trait and a living Health; a dead Shepherd is then judged as an
            // ordinary monster in Pick.
            return t != null && t.shepherd && hp != null && hp.IsAlive();
        }

        // The nearer left-behind that would have it, else the nearest Shepherd in range.
        void Pick()
        {
            Vector2 me = transform.position;
            m_target = null;
            m_herd = false;
            // The bests start at the squared radii, 8100 and 19600, so anything farther away never
            // wins.
            float bestWant = Seek * Seek, bestHerd = ShepherdRange * ShepherdRange;
            Transform herd = null;
            foreach (OssivarMonster m in Kin())
            {
                float d = ((Vector2)m.transform.position - me).sqrMagnitude;
                if (Shepherd(m))
                {
                    // A Shepherd closer than 12 units is skipped, because the pile would stop on
                    // arrival straight away.
                    if (d < bestHerd && d > AtFeet * AtFeet && ModUtil.Clear(me, m.transform.position))
                    {
                        bestHerd = d;
                        herd = m.transform;
                    }
                }
                else if (d < bestWant && m.Wants(m_pile) && ModUtil.Clear(me, m.transform.position))
                {
                    bestWant = d;
                    m_target = m.transform;
                }
            }
            // Any monster that wants the pile beats a Shepherd, however near the Shepherd is.
            if (m_target == null && herd != null) { m_target = herd; m_herd = true; }
        }

        void Update()
        {
            if (m_pile == null) m_pile = GetComponent<BonePileFx>();
            m_age += Time.deltaTime;
            // Also stops the crawl clip while settling or locked.
            if (m_age < Settle || m_pile == null || m_pile.Locked) { Stop(); return; }

            m_think -= Time.deltaTime;
            if (m_think <= 0f)
            {
                m_think = 0.25f;
                // Once MaxCrawl is used up, the target is cleared instead of re-picked.
                if (m_crawled < MaxCrawl) Pick(); else m_target = null;
            }
            // Catches a target that was deactivated between picks.
            if (m_target == null || !m_target.gameObject.activeInHierarchy) { Stop(); return; }

            Vector2 p = transform.position;
            Vector2 to = (Vector2)m_target.position - p;
            float dist = to.magnitude;
            if (dist < (m_herd ? AtFeet : Arrive)) { Stop(); return; }

            // Capped at the remaining distance so the pile never overshoots. For a Shepherd at a
            // 0.02 s frame, that is 34 × 2 × 0.02 = 1.36 units.
            float move = Mathf.Min(dist, Speed * (m_herd ? 2f : 1f) * Time.deltaTime);
            // Probes 3 units past this frame's move; if that is blocked, the cap is filled so
            // there are no more picks until Restart.
            if (!ModUtil.Clear(p, p + to / dist * (move + 3f))) { m_crawled = MaxCrawl; Stop(); return; }

            Go();
            // Counts only frames that actually move, not the time spent waiting.
            m_crawled += Time.deltaTime;
            Vector2 np = p + to / dist * move;
            // Keeps the pile's own depth.
            transform.position = new Vector3(np.x, np.y, transform.position.z);
        }

        void Go()
        {
            if (m_crawling) return;
            if (m_anim == null) m_anim = GetComponent<exSpriteAnimation>();
            if (m_anim == null) return;
            if (s_crawl == null)
            {
                SpriteSheet fxs = SpriteSheets.Get("FxBonePile");
                // Returns without marking the pile as crawling, so the build is tried again on the
                // next moving frame.
                if (fxs == null || !fxs.Has("Crawl")) return;
                s_crawl = new ClipBuilder(fxs, "Crawl", "ModBonePileCrawl").Loop().Build();
            }
            exSpriteAnimState cur = m_anim.GetCurrentAnimation();
            m_life = cur != null ? cur.clip : null;
            m_lifeTime = cur != null ? cur.time : 0f;
            m_anim.Play(s_crawl, 0);
            m_crawling = true;
        }

        void Stop()
        {
            if (!m_crawling) return;
            m_crawling = false;
            // Resumes the saved clip at the time it had reached.
            if (m_anim != null && m_life != null) m_anim.Play(m_life, m_lifeTime);
        }
    }
}
