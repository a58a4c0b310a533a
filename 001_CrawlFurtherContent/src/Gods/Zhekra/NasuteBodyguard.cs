/*
 * Gives this creature two guard reactions. KinStruck is called for each knight hit on one of the
 * god's creatures: every other living guard within Guard of the victim answers by spitting a glue
 * speck at the knight, subject to its own cooldown. ModZhkShoreUp gives one plate to the creature
 * and to each kin within ShoreRadius that has a ModMonster. A static list of enabled guards is
 * kept in OnEnable and OnDisable for KinStruck to scan.
 */
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public class NasuteBodyguard : ZhkBehaviour
    {
        public static exSpriteAnimClip PuffClip;
        public const float Guard = 60f;
        public const float Cooldown = 2f;
        public const float ShoreRadius = 50f;

        private static readonly List<NasuteBodyguard> s_all = new List<NasuteBodyguard>();
        private float m_ready;
        /// <summary>
        /// This guard's own brain, compared with the victim so that a struck guard does not answer
        /// its own hit.
        /// </summary>
        private ZhkBrain m_brain;

        protected override void Awake()
        {
            base.Awake();
            m_brain = GetComponent<ZhkBrain>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // A value of 0 means the guard can answer straight away after being enabled.
            m_ready = 0f;
            if (!s_all.Contains(this))
            {
                s_all.Add(this);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            s_all.Remove(this);
        }

        /// <summary>One of its own got hit; every other guard within reach answers.</summary>
        public static void KinStruck(ZhkBrain victim)
        {
            if (victim == null)
            {
                return;
            }
            for (int i = s_all.Count - 1; i >= 0; i--)
            {
                NasuteBodyguard g = s_all[i];
                if (g == null || g.m_brain == victim || !g.Alive)
                {
                    continue;
                }
                // The distance is measured from the victim: a guard 50 from it (2500 against 3600)
                // answers, and one 70 away does not.
                if ((victim.Pos - g.Me).sqrMagnitude <= Guard * Guard)
                {
                    g.Answer();
                }
            }
        }

        /// <summary>Hardens itself and whatever kin are with it.</summary>
        public void ModZhkShoreUp()
        {
            if (!Alive)
            {
                return;
            }
            Monster.ModGainPlates(1);
            if (ZhekraFx.SealFx != null)
            {
                SystemPool.Spawn(ZhekraFx.SealFx, Me);
            }
            // Kin returned without a ModMonster component are skipped, so they get no plate and no
            // seal effect.
            foreach (ZhkBrain b in Kin(Me, ShoreRadius))
            {
                ModMonster its = b.GetComponent<ModMonster>();
                if (its == null)
                {
                    continue;
                }
                its.ModGainPlates(1);
                if (ZhekraFx.SealFx != null)
                {
                    SystemPool.Spawn(ZhekraFx.SealFx, b.Pos);
                }
            }
        }

        /// <summary>Turns on the knight when ready, raising the puff clip and spitting a speck.</summary>
        private void Answer()
        {
            // A guard that cannot answer because of cooldown or a missing speck prefab does not
            // start a new cooldown.
            if (Time.time < m_ready || ZhekraFx.GlueSpeck == null)
            {
                return;
            }
            GameObject hero = ModUtil.Hero();
            if (hero == null)
            {
                return;
            }
            m_ready = Time.time + Cooldown;
            Monster.Face((Vector2)hero.transform.position);
            Flourish(PuffClip);

            // The speck leaves 16 units toward the facing side and 13 up, aimed 6 above the
            // knight's position.
            Vector2 barrel = Me + new Vector2(16f * Side, 13f);
            FxFactory.SpawnOwned(ZhekraFx.GlueSpeck, barrel, Own, AngleTo(barrel, (Vector2)hero.transform.position + new Vector2(0f, 6f)));
        }
    }
}
