/*
 * Collects other objects with a Player component that count as Sylvene kin within 60, then sorts
 * them by squared distance. It grafts the nearest three, or fewer if fewer were found, and then
 * grafts itself. Nothing happens if it is dead, but it still grafts itself when no kin are nearby.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    // Grafts up to three living kin within range, nearest first,
    // and then itself.
    public class WitchGraft : SylveneBehaviour
    {
        public const float Range = 60f;
        public const int MaxKin = 3;

        public void ModSylGraft()
        {
            if (!Alive) return;
            List<Player> kin = new List<Player>();
            foreach (Player q in UnityEngine.Object.FindObjectsOfType<Player>())
                if (q != null && q.gameObject != gameObject && SylveneMonster.IsKin(q.gameObject)
                        && Near(q.transform.position, Me, Range))
                    kin.Add(q);
            kin.Sort((a, b) => ((Vector2)a.transform.position - Me).sqrMagnitude.CompareTo(
                    ((Vector2)b.transform.position - Me).sqrMagnitude));
            for (int i = 0; i < kin.Count && i < MaxKin; i++) Grafted.Graft(kin[i].gameObject, Own);
            Grafted.Graft(gameObject, Own);
        }
    }
}
