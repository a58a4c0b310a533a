/*
 * Chooses this creature's basic attack by distance and lets it toss the knight into the air. While
 * idle, Update selects basic attack 1 when the knight is closer than Gap and 0 otherwise.
 * ModZhkUproot lifts a knight standing in a forward band between HookNear and HookFar, and Land
 * spawns a landing effect at the knight once AirTime has passed.
 */
using System.Collections;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public class StagJaws : ZhkBehaviour
    {
        public const float Gap = 18f;
        public const float AirTime = 0.6f;
        public const float HookNear = 20f;
        public const float HookFar = 40f;

        private void Update()
        {
            // The choice is frozen during an attack, so a knight moving mid-attack does not change
            // the current basic.
            if (!Alive || InAttack)
            {
                return;
            }
            NextBasic(HeroDist < Gap ? 1 : 0);
        }

        public void ModZhkUproot()
        {
            GameObject hero = ModUtil.Hero();
            if (!Alive || hero == null)
            {
                return;
            }
            Vector2 rel = (Vector2)hero.transform.position - Me;
            float dist = rel.magnitude;
            // The knight must be 20 to 40 units away and within 60 degrees of the facing, since a
            // dot of 0.5 is cos 60°; a knight straight ahead at 30 qualifies.
            if (dist < HookNear || dist > HookFar
                || Vector2.Dot(rel / Mathf.Max(dist, 0.01f), Face) < 0.5f)
            {
                return;
            }
            if (!ModStatus.AllowCrowdControl(hero))
            {
                return;
            }
            ZhkHero.On(hero).Lift(AirTime, 16f);
            StartCoroutine(Land(hero));
        }

        private IEnumerator Land(GameObject hero)
        {
            // The effect is placed where the knight is after the wait, not where it was lifted
            // from.
            yield return new WaitForSeconds(AirTime);
            if (hero != null && hero.activeInHierarchy && ZhekraFx.TossLand != null)
            {
                FxFactory.SpawnOwned(ZhekraFx.TossLand, hero.transform.position, Own);
            }
        }
    }
}
