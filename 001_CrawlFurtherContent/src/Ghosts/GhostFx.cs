/*
 * Stops a middle mouse click from pausing the game while the player's ghost has a use for it, and
 * runs each ghost form's ability and per-frame effects. The two pause patches run after both
 * overloads of SystemInput.GetShouldPause and only ever turn a true result into false.
 * GhostAbilityFx sits on a Player: Setup assigns the form, AnimModGhostAbility sends the ability
 * to the handler for that form, and Update keeps the Kindler fuse spark and the Miser hoard aura
 * current. The spark and the aura are objects this component marks or spawns, so Setup and
 * OnDisable turn both off first.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;
using InControl;

namespace CrawlFurther.Content.Ghosts
{
    [HarmonyPatch]
    internal static class Patch_MiddleClickPause
    {
        private static MethodBase TargetMethod()
            => AccessTools.Method(typeof(SystemInput), nameof(SystemInput.GetShouldPause), new System.Type[] { typeof(int) });

        /// <summary>
        /// Leaves the pause alone unless it is a pause that the middle button pressed on this
        /// frame.
        /// </summary>
        private static void Postfix(int playerId, ref bool __result)
        {
            if (!__result || !Input.GetMouseButtonDown(2)) return;
            try
            {
                // Escape still pauses on the same frame. Any exception from the player lookup
                // keeps the original result, so the game can still pause.
                if (MouseBinder(SystemPlayers.GetPlayer(playerId)) && !Input.GetKeyDown(KeyCode.Escape))
                    __result = false;
            }
            catch { }
        }
        public static bool MouseBinder(PlayerData pd) => GhostPack.MiddleClickInUse(pd);
    }

    [HarmonyPatch(typeof(SystemInput), nameof(SystemInput.GetShouldPause), new System.Type[] { })]
    internal static class Patch_MiddleClickPauseAny
    {
        // The overload with no player id judges the keyboard player. It keeps the pause if Escape
        // or Return was also pressed.
        private static void Postfix(ref bool __result)
        {
            if (!__result || !Input.GetMouseButtonDown(2)
                || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return)) return;
            try
            {
                if (!Patch_MiddleClickPause.MouseBinder(SystemPlayers.GetPlayerWithController(eController.Keyboard))) return;
                // If an InControl command button was pressed on this frame, the pause came from a
                // controller and not from the mouse, so it is kept.
                if (InputManager.CommandWasPressed) return;
                __result = false;
            }
            catch { }
        }
    }

    /// <summary>
    /// Lives on the Player and reads its PlayerData on every call, so nothing is cached between
    /// frames. The form field picks which ability and which per-frame effect run.
    /// </summary>
    public class GhostAbilityFx : MonoBehaviour
    {
        public GhostForm form;
        private Player m_player;
        private GameObject m_hoardAura;
        private float m_cooldown;
        private KindlerFuse m_lit;

        private void Awake() { m_player = GetComponent<Player>(); }

        public void Setup(GhostForm f)
        {
            form = f;
            m_cooldown = 0.5f;
            ShowHoard(false);
            UpdateSpark(false);
        }

        private void OnDisable()
        {
            ShowHoard(false);
            UpdateSpark(false);
        }

        private PlayerData Pd
        { get { return m_player == null ? null : m_player.GetPlayerData(); } }

        /// <summary>
        /// Runs the ability for the current form. Forms with no case do nothing. An exception is
        /// logged and does not reach the caller.
        /// </summary>
        private void AnimModGhostAbility()
        {
            try
            {
                switch (form)
                {
                    case GhostForm.Banshee: Wail(); break;
                    case GhostForm.Kindler: Ignite(); break;
                    case GhostForm.Mason: Rouse(); break;
                }
            }
            catch (System.Exception e)
            { Plugin.Log.LogError("Ghost ability " + form + " failed: " + e); }
        }

        private Vector2 Pos { get { return transform.position; } }

        // ── Banshee Wail ──────────────────────────────────────────────────
        private void Wail()
        {
            PlayerData pd = Pd;
            if (pd == null) return;
            // The check on Ectoplasm comes before the spend, so a ghost with less than 3 does not
            // attempt to spend and sees the fizzle effect instead.
            if (pd.Ectoplasm < GhostFodder.WailCost || !pd.SpendEctoplasm(GhostFodder.WailCost))
            {
                if (GhostFodder.WailFizzle != null)
                    SystemPool.Spawn(GhostFodder.WailFizzle, Pos + new Vector2(8f, 14f));
                return;
            }
            if (GhostFodder.WailRing != null) SystemPool.Spawn(GhostFodder.WailRing, Pos + new Vector2(0f, 12f));
            GameObject hero = ModUtil.Hero();
            // The range is measured from a point 6 above the ghost. For example, a ghost at (0,0)
            // and a hero at (30,30) are 38.4 apart, which is under 40, so the hero is slowed.
            if (hero == null || ((Vector2)hero.transform.position - (Pos + new Vector2(0f, 6f))).magnitude > GhostFodder.WailRange) return;
            Player p = hero.GetComponent<Player>();
            PlayerStatusManager sm = p != null ? p.GetStatusManager() : null;
            if (sm != null && ModStatus.Slow != null)
                sm.AddStatus(ModStatus.Slow, new DamageSource(gameObject, gameObject, pd), "ModGhostWail");
        }

        // ── Kindler: the nearest fuse on the floor blows ──────────────────
        private void Ignite()
        {
            PlayerData pd = Pd;
            KindlerFuse fuse = KindlerFuse.Nearest(pd, Pos, GhostFodder.IgniteRange);
            if (fuse == null)
            {
                if (GhostFodder.IgniteFizzle != null)
                    SystemPool.Spawn(GhostFodder.IgniteFizzle, Pos + new Vector2(10f, 12f));
                return;
            }
            fuse.Detonate(pd);
        }

        // The nearest fuse of OURS keeps a spark lit while you play Kindler.
        private void UpdateSpark(bool ghost)
        {
            // Only a ghost that is not standing over a fodder body gets a spark. In every other
            // case best is null, and any spark that is lit gets cleared.
            KindlerFuse best = ghost && !OverBody()
                ? KindlerFuse.Nearest(Pd, Pos, GhostFodder.IgniteRange) : null;
            // Changes the indicator only when the nearest fuse changes. This clears the old fuse's
            // spark before marking the new one, so at most one fuse is lit.
            if (best == m_lit) return;
            if (m_lit != null) ModInd.Set(m_lit.gameObject, GhostFodder.FuseSpark, false, 0f);
            m_lit = best;
            if (m_lit != null) ModInd.Set(m_lit.gameObject, GhostFodder.FuseSpark, true, 0f);
        }

        // A fuse you have possessed is just a body, not something to detonate.
        private bool OverBody()
        {
            PlayerData pd = Pd;
            // Reads the player's m_props list. A fuse body the ghost could act on shows up here as
            // a PropFodder.
            List<Prop> props = pd != null
                ? R.Get<List<Prop>>(m_player, "m_props") : null;
            if (props == null) return false;
            foreach (Prop p in props)
            {
                if (p != null && p is PropFodder && p.GetCanAction(pd, false)) return true;
            }
            return false;
        }

        // ── Mason: every gargling corpse in the room throws a stone ───────
        private void Rouse()
        {
            PlayerData pd = Pd;
            GameObject hero = ModUtil.Hero();
            int n = 0;
            ModMonster[] live = Object.FindObjectsOfType<ModMonster>();
            for (int i = 0; i < live.Length; i++)
            {
                Player corpse = live[i].GetComponent<Player>();
                // Skips bodies that are not this player's ModFodGargling corpses and bodies
                // outside the current room.
                if (!GhostFodder.Owns(corpse, pd, "ModFodGargling")) continue;
                if (!SystemLevel.GetInCurrentRoom(corpse.transform.position)) continue;
                Vector2 at = (Vector2)corpse.transform.position + new Vector2(0f, 11f);
                if (GhostFodder.RouseDust != null) SystemPool.Spawn(GhostFodder.RouseDust, at);
                if (hero == null || GhostFodder.Stone == null) continue;
                // Aims from the throw point, 11 above the corpse, at a point 6 above the hero. A
                // corpse at (0,0) and a hero at (20,5) give d=(20,0) and an angle of 0 degrees.
                Vector2 d = (Vector2)hero.transform.position + new Vector2(0f, 6f) - at;
                float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
                FxFactory.SpawnOwned(GhostFodder.Stone, at, new DamageSource(null, corpse.gameObject, pd), ang);
                n++;
            }
            // If no stone was thrown, a single dust puff appears beside the ghost as a fizzle.
            if (n == 0 && GhostFodder.RouseDust != null)
                SystemPool.Spawn(GhostFodder.RouseDust, Pos + new Vector2(10f, 12f));
        }

        private void Update()
        {
            if (m_player == null) return;
            bool ghost = ModUtil.IsGhost(m_player);
            // Also runs after the form has changed away from Kindler while a spark is still lit.
            // It then passes false, which clears that spark.
            if (form == GhostForm.Kindler || m_lit != null)
                UpdateSpark(ghost && form == GhostForm.Kindler);
            if (!ghost) return;
            m_cooldown -= Time.deltaTime;
            try
            {
                // The aura shows while at least 2 fodder are available. If this check throws, the
                // catch sets the form to Wisp, so the failure is logged once and not on every
                // frame.
                if (form == GhostForm.Miser)
                    ShowHoard(Pd != null && Pd.GetFodderAvailable() >= 2);
            }
            catch (System.Exception e)
            { Plugin.Log.LogError("Ghost " + form + " update failed: " + e); form = GhostForm.Wisp; }
        }

        private void ShowHoard(bool on)
        {
            // Spawns the aura only once. Because it is parented to the player, it follows the
            // player and stays centred on them.
            if (on && m_hoardAura == null && GhostFodder.HoardAura != null)
            {
                m_hoardAura = SystemPool.Spawn(GhostFodder.HoardAura, transform.position);
                if (m_hoardAura != null)
                {
                    m_hoardAura.transform.parent = transform;
                    m_hoardAura.transform.localPosition = new Vector3(0f, 0f, 0.5f);
                }
            }
            else if (!on && m_hoardAura != null)
            { SystemPool.Despawn(m_hoardAura); m_hoardAura = null; }
        }
    }
}
