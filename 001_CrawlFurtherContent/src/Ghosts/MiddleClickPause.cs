using System;
using System.Collections;
using System.Reflection;
using CrawlFurther.Monsters;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Ghosts
{
    /// <summary>
    /// A middle click that is bound for the player does not pause the game (Escape still does).
    /// </summary>
    [HarmonyPatch]
    internal static class Patch_MiddleClickPause
    {
        private static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(SystemInput), "GetShouldPause", new Type[] { typeof(int) }, null);
        }

        private static void Postfix(int playerId, ref bool __result)
        {
            if (!__result || !Input.GetMouseButtonDown(2)) return;
            try
            {
                if (MouseBinder(SystemPlayers.GetPlayer(playerId)) && !Input.GetKeyDown(KeyCode.Escape))
                    __result = false;
            }
            catch
            {
            }
        }

        public static bool MouseBinder(PlayerData pd)
        {
            return GhostPack.MiddleClickInUse(pd);
        }
    }

    /// <summary>
    /// The same for the any-player pause check, unless Escape, Return or a command was pressed.
    /// </summary>
    [HarmonyPatch(typeof(SystemInput), "GetShouldPause", new Type[] { })]
    internal static class Patch_MiddleClickPauseAny
    {
        private static void Postfix(ref bool __result)
        {
            if (!__result || !Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return)) return;
            try
            {
                if (!Patch_MiddleClickPause.MouseBinder(SystemPlayers.GetPlayerWithController(eController.Keyboard))) return;
                if (InControl.InputManager.CommandWasPressed) return;
                __result = false;
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// The Sludge King's barrage: on its animation event it drops one globe at a spot along its
    /// heading towards the hero, then four more around that spot on a flattened ring, staggered.
    /// </summary>
    public class KingRain : CrawlFurther.Monsters.MonsterBehaviour
    {
        public const string Event = "ModBlobKingRain";
        /// <summary>The farthest the barrage lands from the King.</summary>
        public const float Reach = 100f;
        /// <summary>Vertical squash of the ring the four follow-up globes land on.</summary>
        public const float DropDamage = 0.6f;
        /// <summary>The nearest a globe may land, however close the hero stands.</summary>
        private const float Nearest = 30f;
        /// <summary>The ring's radius around the spot.</summary>
        private const float Spread = 22f;
        /// <summary>Delay between the globes.</summary>
        private const float Stagger = 0.08f;
        private global::PlayerMovement m_move;
        private global::Player m_body;
        private static void Drop(GameObject template, Vector2 at, global::DamageSource src)
        {
            if (template == null || !SystemLevel.GetInCurrentRoom(at)) return;
            FxFactory.SpawnOwned(template, at, src, 0f);
        }

        private System.Collections.IEnumerator Rain(Vector2 at, global::DamageSource src)
        {
            Drop(GhostPack.KingDropPool ?? GhostPack.KingDrop, at, src);
            float a0 = UnityEngine.Random.Range(0f, 90f);
            for (int i = 0; i < 4; i++)
            {
                yield return new WaitForSeconds(Stagger);
                if (Monster == null || !Monster.Alive) yield break;   // killed mid-barrage
                float a = (a0 + i * 90f) * Mathf.Deg2Rad;
                Drop(GhostPack.KingDrop, at + new Vector2(Mathf.Cos(a), Mathf.Sin(a) * DropDamage) * Spread, src);
            }
        }

        private Vector2 Target()
        {
            Vector2 me = transform.position;
            Vector2 delta = Monster.HeroPos - me;
            float dist = Mathf.Clamp(delta.magnitude, Nearest, Reach);
            Vector2 face = m_move != null ? m_move.GetFaceDirection() : Vector2.right;
            if (m_body != null && m_body.GetIsAI() && delta.sqrMagnitude > 1f) face = delta;
            if (face.sqrMagnitude < 0.01f) face = Vector2.right;
            return me + face.normalized * dist;
        }

        protected override void Awake()
        {
            base.Awake();
            m_move = GetComponent<global::PlayerMovement>();
            m_body = GetComponent<global::Player>();
        }

        private void OnDisable()
        {
            StopAllCoroutines();   // a killed King's barrage must not land beside its own corpse
        }
        /// <summary>Animation event: starts the barrage while the King is alive.</summary>
        public void ModBlobKingRain()
        {
            if (Monster == null || !Monster.Alive) return;
            StartCoroutine(Rain(Target(), Monster.OwnSource()));
        }
    }
}
