/*
 * Pulls the hero toward the hook's owner once, on the first frame the hero is within 11 units of
 * the hook, then returns the object to the pool; OnEnable rearms it when it is reused.
 */
using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Monsters
{
    // The grab: the first frame the hero is within reach of the hook, it pulls the hero
    // toward the hook's owner and despawns.
    public class HookFx : MonoBehaviour
    {
        public float strength = 230f;

        private bool m_done;

        private void OnEnable()
        {
            m_done = false;
        }

        private void Update()
        {
            if (m_done) return;
            GameObject hero = ModUtil.Hero();
            if (hero == null) return;
            Vector2 at = transform.position;
            // Comparing squared distance avoids a square root; the reach is 11 units.
            if ((((Vector2)hero.transform.position) - at).sqrMagnitude > 11f * 11f) return;
            m_done = true;
            DamageSource src = FxFactory.SourceOf(gameObject);
            GameObject owner = src == null ? null : src.m_sourceOwner;
            // Without an owner, the pull aims at the hook's own position.
            Vector2 toward = owner == null ? at : (Vector2)owner.transform.position;
            ModUtil.Pull(hero, toward, strength);
            SystemPool.Despawn(gameObject);
        }
    }
}
