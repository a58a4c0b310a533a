/*
 * A spark records the first player it hits who is not the hero and not yet struck. While jumps
 * remain, it spawns a follower spark toward the nearest living, non-ghost player within 80 units
 * who has a clear line from the victim. The follower gets one fewer jump and its own copy of the
 * struck list, and ignores the colliders of every player already struck, so the chain skips them.
 * Reset restores three jumps, an empty list and the unspent state.
 */
namespace CrawlFurther.Content.Gods.Kaurn
{
    using System.Collections.Generic;
    using CrawlFurther.Monsters;
    using UnityEngine;

    /// <summary>
    /// A spark that, on striking a player, jumps on toward the nearest other living player in reach.
    /// jumps bounds the bounce.
    /// </summary>
    public class ChainSparkFx : MonoBehaviour
    {
        /// <summary>
        /// At zero the spark still records its hit but spawns no follower.
        /// </summary>
        public int jumps = 3;
        /// <summary>The reach of one jump.</summary>
        public const float JumpRange = 80f;
        /// <summary>
        /// Each hop gets a copy, so a later hop's additions leave earlier lists unchanged.
        /// </summary>
        public List<GameObject> struck = new List<GameObject>();
        bool m_done;

        public void Reset()
        {
            jumps = 3;
            struck = new List<GameObject>();
            m_done = false;
        }

        void MsgOnAttackContact(DamageInfo d)
        {
            // m_done lets a spark jump at most once, even if it touches several colliders.
            if (m_done || d == null || d.m_victim == null) { return; }
            var victim = d.m_victim.GetComponentInParent<Player>();
            var hero = CrawlFurther.Util.ModUtil.Hero();
            // Hits on non-players, the hero or struck players return before m_done is set, so they
            // do not use up the spark.
            if (victim == null || victim.gameObject == hero || struck.Contains(victim.gameObject)) { return; }
            m_done = true;
            struck.Add(victim.gameObject);
            if (jumps <= 0 || KaurnFx.HeroChainSpark == null) { return; }
            Vector2 from = Chest(victim);
            Player next = null;
            // Squared distance: the sweep compares without the sqrt.
            float bestD = JumpRange * JumpRange;
            foreach (var p in FindObjectsOfType<Player>())
            {
                if (p == null || p.gameObject == hero || struck.Contains(p.gameObject)
                    || CrawlFurther.Util.R.Get<bool>(p, "m_isGhost")) { continue; }
                Health h = p.GetComponent<Health>();
                if (h == null || !h.IsAlive()) { continue; }
                Vector2 at = Chest(p);
                float dist = (at - from).sqrMagnitude;
                // Only players with a clear line from the victim's chest can be chosen.
                if (dist < bestD && CrawlFurther.Util.ModUtil.Clear(from, at)) { bestD = dist; next = p; }
            }
            if (next == null) { return; }
            Vector2 step = (Chest(next) - from).normalized;
            // The follower starts 10 units along the jump and is rotated to face it, Atan2
            // converted to degrees.
            Vector2 at2 = from + step * 10f;
            GameObject go = FxFactory.SpawnOwned(KaurnFx.HeroChainSpark, at2,
                FxFactory.SourceOf(gameObject), Mathf.Atan2(step.y, step.x) * Mathf.Rad2Deg);
            ChainSparkFx hop = go != null ? go.GetComponent<ChainSparkFx>() : null;
            if (hop != null) { hop.jumps = jumps - 1; hop.struck = new List<GameObject>(struck); }
            // The new spark ignores every collider of the players already struck.
            DamageEffect dmg = go != null ? go.GetComponent<DamageEffect>() : null;
            if (dmg != null) { foreach (var whom in struck) { if (whom != null) { foreach (var c in whom.GetComponentsInChildren<Collider>(true)) { dmg.IgnoreCollider(c); } } } }
            // The hit effect plays at the struck victim's chest.
            if (KaurnFx.HitFx != null) { SystemPool.Spawn(KaurnFx.HitFx, from); }
        }

        /// <summary>The player's damage box centre, else a point above the player's feet.</summary>
        static Vector2 Chest(Player p)
        {
            // The first enabled box collider on a child object in the DamagablePlayer layer wins;
            // the player's root transform is excluded.
            int m = LayerMask.NameToLayer("DamagablePlayer");
            foreach (var bc in p.GetComponentsInChildren<BoxCollider>())
            {
                if (bc.transform != p.transform && bc.gameObject.layer == m && bc.enabled)
                { return bc.bounds.center; }
            }
            // Falls back to 8 units above the player's position.
            return (Vector2)p.transform.position + new Vector2(0f, 8f);
        }
    }
}
