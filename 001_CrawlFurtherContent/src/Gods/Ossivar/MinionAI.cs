/*
 * Writes private fields of a minion's PlayerAI by name through R. The chase start range runs from
 * chaseFrom to 30 past it. The stop range runs from 40 percent of holdAt, but at least 2, up to
 * holdAt, so holdAt 20 gives 8 to 20. Every entry in the attack list gets the same radius and
 * cooldown range. Any exception is logged as a warning naming the minion, and fields already
 * written stay changed.
 */
using System;
using System.Collections;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // Tunes a minion's PlayerAI by reflection: chase start and stop
    // radii, chase speed, and every attack's radius and cooldown.
    // Damage is untouched.
    public static class MinionAI
    {
        public static void Tune(Player p, float chaseFrom, float holdAt, float attackRadius,
                float cdMin, float cdMax, float chaseSpeed = 1f)
        {
            try
            {
                PlayerAI ai = p != null ? p.GetComponent<PlayerAI>() : null;
                if (ai == null) return;
                R.Set(ai, "m_chaseStartRadius", new MinMaxRange(chaseFrom, chaseFrom + 30));
                R.Set(ai, "m_chaseStopRadius",
                        new MinMaxRange(Mathf.Max(2f, holdAt * 0.4f), holdAt));
                R.Set(ai, "m_chaseMoveMultiplier", chaseSpeed);
                System.Collections.IList attacks = R.Get<System.Collections.IList>(ai, "m_attacks");
                // Without an attack list the chase settings are kept but no attack is changed.
                if (attacks == null) return;
                foreach (object a in attacks)
                {
                    if (a == null) continue;
                    R.Set(a, "m_attackRadius", attackRadius);
                    R.Set(a, "m_attackCooldown", new MinMaxRange(cdMin, cdMax));
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning($"MinionAI {(p != null ? p.name : "?")}: {e.Message}"); }
        }
    }
}
