/*
 * In darkness an imp's echoes come sooner and mark their sites. Its smoke step hops it toward the
 * hero, with smoke at both ends.
 */
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael
{
    public class ImpQuickShadow : UmbraelBehaviour
    {
        public const float QuickDelay = 0.3f;
        public const float StepLength = 40f;

        public override void PlanEcho(EchoPlan plan)
        {
            // Outside the darkness the echo plan is left unchanged.
            if (!DarknessFx.Covers(Me)) return;            // its quickness is of the shadow cloak
            plan.delay = QuickDelay;
            if (UmbraelFx.EchoQuick != null)
                foreach (Vector2 s in plan.sites) SystemPool.Spawn(UmbraelFx.EchoQuick, s);
        }

        public void ModUmbSmokeStep()
        {
            Vector2 from = Me;
            Vector2 to = HeroPos - from;
            // The hop stops 10 short of the hero and is capped at StepLength: hero 30 away gives
            // 20, 60 away gives 40, within 10 gives 0.
            float travel = Mathf.Min(StepLength, Mathf.Max(0f, to.magnitude - 10f));
            if (UmbraelFx.SmokeStep != null) FxFactory.SpawnOwned(UmbraelFx.SmokeStep, from, Own);
            if (travel > 1f) ModUtil.Teleport(gameObject, ModUtil.SafePoint(from, from + to.normalized * travel, 4f));
            // Me is read after the teleport, so this puff marks the arrival point.
            if (UmbraelFx.SmokeStep != null) FxFactory.SpawnOwned(UmbraelFx.SmokeStep, Me, Own);
            Monster.FaceHero();
        }
    }
}
