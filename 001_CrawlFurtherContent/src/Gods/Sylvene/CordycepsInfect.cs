/*
 * Gives a monster two tricks. ModSylInfect gathers Player objects that SylveneMonster.IsKin
 * accepts within 60 units, sorts them nearest first and infects at most the two closest. A landed
 * ModSylSporeSpine hit seeds stalks on the hero, with this monster as the point they pull toward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
    // ModSylInfect infects the nearest kin in range; a spore spine hit latches stalks onto the hero.
    public class CordycepsInfect : SylveneBehaviour {
        public const float Range = 60.0f;
        public const int MaxKin = 2;

        public void ModSylInfect() {
            if (!Alive) return;
            var near = new List<Player>();
            // Scans the whole scene on each call, skipping this monster itself and anything that
            // is not kin.
            foreach (var p in UnityEngine.Object.FindObjectsOfType<Player>()) {
                if (p == null || p.gameObject == gameObject || !SylveneMonster.IsKin(p.gameObject)) continue;
                if (!Near(p.transform.position, Me, Range)) continue;
                near.Add(p);
            }
            near.Sort((a, b) => (((Vector2)a.transform.position - Me).sqrMagnitude)
                .CompareTo(((Vector2)b.transform.position - Me).sqrMagnitude));
            // With fewer than two kin in range, each of them is infected; with none, nothing
            // happens.
            for (int i = 0; i < near.Count && i < MaxKin; i++) Infected.Infect(near[i].gameObject, Own);
        }

        protected override void OnHitHero(DamageInfo d) {
            if (!Dealt(d).StartsWith("ModSylSporeSpine")) return;
            var hero = Util.ModUtil.Hero();
            if (hero != null) HeroStalks.Seed(hero, this, Own);
        }
    }
}
