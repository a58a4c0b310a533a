/*
 * Makes this creature mark the knight and then carry a marked knight toward the largest cluster of
 * its kin. ModZhkHunterMark marks a knight who is in range, passes HuntSpeed to SpeedScale and
 * starts a HuntTime timer, which Update ends by passing 1 back. When a "ModZhkLance" contact lands
 * on a marked knight, OnHeroContact asks Biggest for a destination and starts the Carry coroutine.
 * The m_carrying flag lets only one carry run at a time.
 */
using System.Collections;
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public class HunterCarry : ZhkBehaviour
    {
        public static exSpriteAnimClip CarryClip;
        public const float HuntSpeed = 1.3f;
        public const float HuntTime = 4f;
        public const float MarkRange = 170f;
        public const float CarryDist = 50f;
        public const float CarryTime = 0.6f;
        public const float GroupRadius = 64f;

        /// <summary>
        /// Time.time at which the hunt speed ends; 0 means no hunt is running.
        /// </summary>
        private float m_huntUntil;
        /// <summary>
        /// Set for the length of a carry so that a second lance contact cannot start an overlapping
        /// one.
        /// </summary>
        private bool m_carrying;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_huntUntil = 0f;
            // Deactivating the object stops its coroutines, so a carry cut short that way never
            // clears the flag itself; it is cleared here instead.
            m_carrying = false;
        }

        private void Update()
        {
            // The check on 0 keeps SpeedScale(1f) from being called every frame after the hunt has
            // ended.
            if (m_huntUntil > 0f && Time.time >= m_huntUntil)
            {
                m_huntUntil = 0f;
                SpeedScale(1f);
            }
        }

        public void ModZhkHunterMark()
        {
            GameObject hero = ModUtil.Hero();
            if (!Alive || hero == null || ZhekraFx.Mark == null)
            {
                return;
            }
            // Squared distances are compared to avoid a square root: 170 squared is 28900, so a
            // knight 150 away (22500) is marked and one 180 away (32400) is not.
            if (((Vector2)hero.transform.position - Me).sqrMagnitude > MarkRange * MarkRange)
            {
                return;
            }
            Player who = hero.GetComponent<Player>();
            if (who != null)
            {
                who.AddStatus(ZhekraFx.Mark, Own, "zhkhunt");
            }
            // A second mark during a hunt moves the end time forward rather than adding to it.
            m_huntUntil = Time.time + HuntTime;
            SpeedScale(HuntSpeed);
        }

        protected override void OnHeroContact(DamageInfo d, string effect)
        {
            if (effect != "ModZhkLance" || m_carrying || !HeroMarked())
            {
                return;
            }
            GameObject hero = ModUtil.Hero();
            // A knight that ModStatus will not allow crowd control on is never carried, even when
            // marked.
            if (hero == null || !ModStatus.AllowCrowdControl(hero))
            {
                return;
            }
            Vector2? to = Biggest((Vector2)hero.transform.position);
            if (to == null)
            {
                return;
            }
            StartCoroutine(Carry(hero, to.Value));
        }

        /// <summary>Where to carry the knight: the living kin with the most others crowded
        /// around, ties going to the closest. Null when none is there.</summary>
        private Vector2? Biggest(Vector2 heroPos)
        {
            List<ZhkBrain> kin = Registered<ZhkBrain>.Snapshot();
            ZhkBrain best = null;
            // Starting at -1 means the first living candidate always wins, even one with no
            // neighbours.
            int bestPack = -1;
            float bestDist = 0f;
            for (int i = 0; i < kin.Count; i++)
            {
                ZhkBrain b = kin[i];
                if (b == null || !b.Alive || b.gameObject == gameObject)
                {
                    continue;
                }
                int pack = 0;
                // Only the candidate itself is skipped here, so any living registered kin within
                // GroupRadius counts toward its pack, including the carrier.
                for (int j = 0; j < kin.Count; j++)
                {
                    ZhkBrain o = kin[j];
                    if (o != null && o != b && o.Alive
                        && (o.Pos - b.Pos).sqrMagnitude <= GroupRadius * GroupRadius)
                    {
                        pack++;
                    }
                }
                float d = (b.Pos - heroPos).sqrMagnitude;
                // Ties in pack size go to the smaller squared distance: packs of 2 at 400 and at
                // 100 from the knight pick the one at 100.
                if (pack > bestPack || (pack == bestPack && d < bestDist))
                {
                    best = b;
                    bestPack = pack;
                    bestDist = d;
                }
            }
            return best == null ? (Vector2?)null : best.Pos;
        }

        /// <summary>Carries the knight up to <c>CarryDist</c> toward the target, stopping short of
        /// walls, with the carrier dragged along just behind it.</summary>
        private IEnumerator Carry(GameObject hero, Vector2 toward)
        {
            m_carrying = true;
            Vector2 from = hero.transform.position;
            Vector2 dir = toward - from;
            // The carry is capped at CarryDist: a target 30 away gives 30, and one 200 away gives
            // 50.
            float dist = Mathf.Min(CarryDist, dir.magnitude);
            // Below one unit the direction is unreliable, so the carrier's Face is used instead.
            dir = dir.sqrMagnitude > 1f ? dir.normalized : Face;
            Vector2 to = ModUtil.SafePoint(from, from + dir * dist, 6f);

            ZhkHero.On(hero).Lift(CarryTime, 7f);
            Hold(CarryClip, CarryTime);
            for (float t = 0f; t < CarryTime; t += Time.deltaTime)
            {
                if (!Alive || hero == null || !hero.activeInHierarchy)
                {
                    break;
                }
                // t / CarryTime runs from 0 toward 1 over 0.6 s, moving the knight evenly from
                // start to end.
                Vector2 h = Vector2.Lerp(from, to, t / CarryTime);
                ModUtil.Teleport(hero, h);
                // The carrier is kept 6 units behind the knight along the carry direction, passed
                // through SafePoint in the same way as the knight's end point.
                ModUtil.Teleport(gameObject, ModUtil.SafePoint(h, h - dir * 6f, 6f));
                yield return null;
            }
            // The final snap puts the knight exactly at the end, because the loop stops on the
            // last frame short of t reaching CarryTime; it is skipped if the carrier died or the
            // knight is gone.
            if (hero != null && Alive)
            {
                ModUtil.Teleport(hero, to);
            }
            m_carrying = false;
        }
    }
}
