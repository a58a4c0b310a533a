/*
 * Gives this creature a guard stance that turns into a delayed strike when the knight comes close.
 * ModZhkGuardOn arms the guard, and Update starts the Ambush coroutine when the knight comes
 * within Reach. The ambush plays the strike clip and spawns the strike effect toward the knight
 * after Delay seconds. ModZhkGuardOff selects basic attack 1 only if the guard ended without
 * firing, and ModZhkSweepDone selects basic attack 0.
 */
using System.Collections;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public class SoldierGuard : ZhkBehaviour
    {
        public static exSpriteAnimClip StrikeClip;
        public const float GuardTime = 2f;
        public const float Reach = 30f;
        public const float Delay = 0.1f;

        private bool m_guard;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_guard = false;
        }

        public void ModZhkGuardOn()
        {
            m_guard = true;
        }

        public void ModZhkGuardOff()
        {
            // If the ambush already fired, the guard is already cleared and the next basic attack
            // is left unchanged.
            if (!m_guard)
            {
                return;
            }
            m_guard = false;
            NextBasic(1);
        }

        public void ModZhkSweepDone()
        {
            NextBasic(0);
        }

        private void Update()
        {
            if (!m_guard || !Alive)
            {
                return;
            }
            GameObject hero = ModUtil.Hero();
            if (hero == null || ((Vector2)hero.transform.position - Me).sqrMagnitude > Reach * Reach)
            {
                return;
            }
            // Clearing the guard before starting the coroutine means one guard stance starts at
            // most one ambush.
            m_guard = false;
            StartCoroutine(Ambush(hero));
        }

        private IEnumerator Ambush(GameObject hero)
        {
            yield return new WaitForSeconds(Delay);
            if (!Alive || hero == null)
            {
                yield break;
            }
            // The knight's position is taken after the delay, so the strike aims where the knight
            // is then, not where it was when the ambush started.
            Vector2 p = hero.transform.position;
            Vector2 dir = p - Me;
            dir = dir.sqrMagnitude > 1f ? dir.normalized : Face;
            Monster.Face(p);
            if (StrikeClip != null)
            {
                Ensure(StrikeClip);
                Body.StartStatusAnimation(StrikeClip);
            }
            if (ZhekraFx.GuardStrike != null)
            {
                // The strike spawns 14 units toward the knight and 6 up, rotated to the direction
                // in degrees; for example, a knight straight to the right gives 0.
                FxFactory.SpawnOwned(ZhekraFx.GuardStrike, Me + dir * 14f + new Vector2(0f, 6f), Own, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            }
        }
    }
}
