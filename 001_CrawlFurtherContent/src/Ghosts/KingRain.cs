/*
 * Makes a monster's rain attack: ModBlobKingRain picks a target point and starts a coroutine. That
 * coroutine drops one blast at the target and then four around it, spaced 0.08 seconds apart. Each
 * drop is owned by the monster's own damage source. Drops are spawned only inside the current
 * room, and the coroutine stops if the monster dies or is disabled.
 */
using BepInEx.Logging;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Ghosts
{
    // The King's rain: one drop at the target and four more around it,
    // each after a short stagger.
    public class KingRain : MonsterBehaviour
    {
        public const string Event = "ModBlobKingRain";
        public const float Reach = 100f;
        public const float DropDamage = 0.6f;
        private const float Nearest = 30f;
        private const float Spread = 22f;
        private const float Stagger = 0.08f;

        private PlayerMovement m_move;
        private Player m_body;

        protected override void Awake()
        {
            base.Awake();
            m_move = GetComponent<PlayerMovement>();
            m_body = GetComponent<Player>();
        }

        private void OnDisable() { StopAllCoroutines(); }

        public void ModBlobKingRain()
        {
            if (Monster == null || !Monster.Alive) return;
            StartCoroutine(Rain(Target(), Monster.OwnSource()));
        }

        // Along the facing direction (toward the hero when AI-driven), no
        // closer than Nearest and no further than Reach.
        private Vector2 Target()
        {
            Vector2 from = transform.position;
            Vector2 toHero = Monster.HeroPos - from;
            // The distance is the distance to the hero, clamped to between 30 and 100. A hero 10
            // away gives 30, and one 150 away gives 100.
            float reach = Mathf.Clamp(toHero.magnitude, Nearest, Reach);
            Vector2 dir = m_move != null ? m_move.GetFaceDirection() : Vector2.right;
            // An AI-controlled body aims straight at the hero. A player-controlled one aims along
            // its facing. A direction of near zero falls back to the right.
            if (m_body != null && m_body.GetIsAI() && toHero.sqrMagnitude > 1f) dir = toHero;
            if (dir.sqrMagnitude < 0.01f) dir = Vector2.right;
            return from + dir.normalized * reach;
        }

        private System.Collections.IEnumerator Rain(Vector2 at, DamageSource src)
        {
            // The first drop prefers the pooled template when it exists. The four drops around it
            // always use KingDrop.
            Drop(GhostPack.KingDropPool ?? GhostPack.KingDrop, at, src);
            // A random start angle rotates the pattern. The four drops are then spaced 90 degrees
            // apart.
            float a0 = UnityEngine.Random.Range(0f, 90f);
            for (int i = 0; i < 4; i++)
            {
                yield return new WaitForSeconds(Stagger);
                if (Monster == null || !Monster.Alive) yield break;
                float a = (a0 + i * 90f) * Mathf.Deg2Rad;
                // The vertical offset is scaled by DropDamage (0.6), so the drops lie on an
                // ellipse 22 wide and 13.2 tall. At 90 degrees, the offset is (0, 13.2).
                Drop(GhostPack.KingDrop, at + new Vector2(Mathf.Cos(a),
                    Mathf.Sin(a) * DropDamage) * Spread, src);
            }
        }

        private static void Drop(GameObject template, Vector2 at, DamageSource src)
        {
            if (template != null && SystemLevel.GetInCurrentRoom(at))
                FxFactory.SpawnOwned(template, at, src);
        }
    }
}
