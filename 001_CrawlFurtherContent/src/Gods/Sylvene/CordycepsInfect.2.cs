/*
 * Spreads an infection from the monster to its nearest kin within Range, at most MaxKin of them,
 * or onto the monster itself when no kin stand near. Each target is marked through Infected.Infect
 * with the monster's damage source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    public class CordycepsInfect : SylveneBehaviour
    {
        public const float Range = 60f;
        public const int MaxKin = 2;

        public void ModSylInfect()
        {
            if (!Alive)
            {
                return;
            }
            List<Player> kin = new List<Player>();
            // Every Player in the scene is scanned, and this object is skipped, so the caster
            // never counts as its own kin.
            foreach (Player other in UnityEngine.Object.FindObjectsOfType<Player>())
            {
                if (other != null && other.gameObject != gameObject
                    && SylveneMonster.IsKin(other.gameObject) && Near(other.transform.position, Me, Range))
                {
                    kin.Add(other);
                }
            }
            // whichever two stand nearest bear it
            kin.Sort((a, b) =>
            {
                // Squared distances sort in the same order as true distances without needing a
                // square root.
                float da = ((Vector2)a.transform.position - Me).sqrMagnitude;
                float db = ((Vector2)b.transform.position - Me).sqrMagnitude;
                return da.CompareTo(db);
            });
            if (kin.Count == 0)
            {
                // alone in a clean field it seizes on HER
                Infected.Infect(gameObject, Own);
                return;
            }
            // With kin at 10, 30 and 50 units, only the first two after sorting are infected.
            for (int i = 0; i < kin.Count && i < MaxKin; i++)
            {
                Infected.Infect(kin[i].gameObject, Own);
            }
        }
    }
}
