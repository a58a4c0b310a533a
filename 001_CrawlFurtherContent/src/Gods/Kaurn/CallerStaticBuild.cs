/*
 * KrnStaticBuild restarts a coroutine that marks the hero and flashes every rod and stud node
 * twice over 1.5 seconds. It then strikes where the hero stands at that moment. If a rod or stud
 * node lies within 20 units of that spot, the strike plays on the node as effects only. Otherwise
 * an owned static bolt spawns at the hero's spot.
 */
namespace CrawlFurther.Content.Gods.Kaurn
{
    using System.Collections;
    using CrawlFurther.Monsters;
    using CrawlFurther.Util;
    using UnityEngine;

    public class CallerStaticBuild : KaurnBehaviour
    {
        public const float Delay = 1.5f;
        public const float Cover = 20f;

        public void KrnStaticBuild()
        {
            StopAllCoroutines();
            StartCoroutine(Build());
        }

        IEnumerator Build()
        {
            var hero = ModUtil.Hero();
            // With no hero nothing happens, not even the glint.
            if (hero == null) { yield break; }
            // The indicator lasts Delay, matching the two 0.75 second waits.
            if (KaurnFx.HairInd != null) { ModInd.Set(hero, KaurnFx.HairInd, true, Delay); }
            Glint();
            yield return new WaitForSeconds(0.75f);
            Glint();
            yield return new WaitForSeconds(0.75f);
            // The hero may have vanished during the wait; the strike aims at the position after
            // the delay, not the one at cast time.
            if (hero == null || !hero.activeInHierarchy) { yield break; }
            Vector2 at = hero.transform.position;
            KrnNode node = Registered<KrnNode>.Nearest(at, Cover,
                n => n.kind == KrnNode.Kind.Rod || n.kind == KrnNode.Kind.Stud);
            if (node != null)
            {
                if (KaurnFx.RodStrike != null) { SystemPool.Spawn(KaurnFx.RodStrike, node.transform.position); }
                if (KaurnFx.HitFx != null) { SystemPool.Spawn(KaurnFx.HitFx, node.Top); }
                // A nearby node takes the strike in place of the hero, so no bolt spawns.
                yield break;
            }
            if (KaurnFx.StaticBolt != null) { FxFactory.SpawnOwned(KaurnFx.StaticBolt, at, Own, 0f); }
        }

        static void Glint()
        {
            foreach (var node in Registered<KrnNode>.Snapshot())
            {
                // Null entries are skipped, and only rod and stud nodes glint, the same kinds the
                // strike can land on.
                if (node != null && (node.kind == KrnNode.Kind.Rod || node.kind == KrnNode.Kind.Stud))
                {
                    if (KaurnFx.RodGlow != null) { SystemPool.Spawn(KaurnFx.RodGlow, node.transform.position); }
                }
            }
        }
    }
}
