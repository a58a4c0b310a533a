/*
 * Lets a human player who is inside a blob body fire its special with the ghost button. Each
 * frame, Update checks that the player is inside, meaning the body is not AI, not a ghost, and its
 * player data is human and not the hero. It also needs the body to have a special, be alive and
 * the game not be paused; then, when GhostControls.Down is true, it calls Fire. Fire checks
 * readiness and attack blocks, zeroes the special charge, messages powerups and queues the Attack
 * state. A Harmony prefix stops HandleAlternateInput from running on such bodies.
 */
using System;
using System.Reflection;
using CrawlFurther.Ghosts;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Ghosts
{
    // The special button on a blob body a human player is inside.
    public class BlobSpecialInput : MonoBehaviour
    {
        /// <summary>
        /// When QueueState cannot be found, Fire always returns false.
        /// </summary>
        private static readonly MethodInfo s_queue =
            AccessTools.Method(typeof(Player), "QueueState");
        private Player m_player;
        private Health m_health;

        private void Awake()
        {
            m_player = GetComponent<Player>();
            m_health = GetComponent<Health>();
        }

        public bool PlayerInside
        {
            get
            {
                if (m_player == null || m_player.GetIsAI()
                    || ModUtil.IsGhost(m_player)) { return false; }
                PlayerData pd = m_player.GetPlayerData();
                return pd != null && pd.IsHuman && !pd.IsHero;
            }
        }

        public bool HasSpecial
        {
            get { return m_player != null && m_player.HasSpecialAttack(); }
        }

        private void Update()
        {
            if (!PlayerInside || !HasSpecial || m_health == null
                || !m_health.IsAlive() || SystemTime.Paused)
            {
                return;
            }
            if (!GhostControls.Down(m_player.GetPlayerData())) { return; }
            // Fire's result is ignored here. Exceptions are logged so that a failing press does
            // not stop later frames.
            try { Fire(m_player); }
            catch (Exception e)
            {
                Plugin.Log.LogError("Blob special failed: " + e);
            }
        }

        // The whole press.
        public static bool Fire(Player p)
        {
            if (p == null || s_queue == null || !p.HasSpecialAttack()
                || !p.GetSpecialReady()) { return false; }
            Attacks att = p.GetAttackComponent();
            if (att == null || !att.CanAttack(true)) { return false; }
            PlayerStatusManager status = p.GetStatusManager();
            if (status != null && status.GetPreventAttack()) { return false; }
            TimedList<string> noAttack = R.Get<TimedList<string>>(
                p, "m_dontAttackList");
            // Any entry in m_dontAttackList blocks the press.
            if (noAttack != null && !noAttack.Empty()) { return false; }
            Player.ePlayerState state = R.Get<Player.ePlayerState>(p, "m_state");
            // The special may start from Idle, Run or Jump.
            if (state != Player.ePlayerState.Idle
                && state != Player.ePlayerState.Run
                && state != Player.ePlayerState.Jump) { return false; }
            // The charge is zeroed before the state is queued, so the special has to recharge
            // after every accepted press.
            R.Set(p, "m_specialCharge", 0f);
            PlayerData pd = p.GetPlayerData();
            if (pd != null && pd.GameData != null)
            {
                pd.GameData.MessagePowerups("OnSpecial");
            }
            s_queue.Invoke(p, new object[]{Player.ePlayerState.Attack});
            return true;
        }

        // A body that is not a blob answers false.
        public static bool SpecialOnGhostButton(Player body)
        {
            // A null body and a body without this component both answer false.
            BlobSpecialInput b = body != null
                ? body.GetComponent<BlobSpecialInput>() : null;
            return b != null && b.PlayerInside && b.HasSpecial;
        }
    }

    // A blob with a human player inside takes no alternate input.
    [HarmonyPatch(typeof(Player), "HandleAlternateInput")]
    internal static class Patch_BlobBackNoSpecial
    {
        private static bool Prefix(Player __instance,
                                   ref bool __result)
        {
            try
            {
                BlobSpecialInput b = __instance.GetComponent<BlobSpecialInput>();
                // The original method runs for bodies with no human inside, and also when anything
                // throws.
                if (b == null || !b.PlayerInside) { return true; }
                // With __result set to false and the prefix returning false, the original is
                // skipped and reports that no alternate input was handled.
                __result = false;
                return false;
            }
            catch { return true; }
        }
    }
}
