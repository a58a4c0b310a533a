/*
 * Holds the test switches as static state and applies them every frame through Tick: shields for
 * the chosen living players, ectoplasm for dead non-hero players twice a second, and hiding on
 * each new level GUI. Every request is tagged with Source so it can be withdrawn on its own. Reset
 * clears the switches and then runs the same withdrawal paths, which is why it goes through
 * Shields and the HideHud and Speed setters instead of only clearing fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Testing
{
    // The panel's in-game switches. Invincibility and hiding are requested under their own source,
    // so the game's own requests are left alone.
    internal static class TestCheats
    {
        internal const string Source = "TestMode";
        /// <summary>
        /// Speed multipliers; 1 is normal speed and is what Reset restores.
        /// </summary>
        internal static readonly float[] Speeds = { 0.25f, 0.5f, 1f, 2f };

        internal static bool InvulnerableHero;
        internal static bool InvulnerableMonsters;
        internal static bool EndlessEcto;
        internal static bool FreezeAI;
        internal static bool Hitboxes;
        internal static bool UnlockAll;

        private static bool s_hideHud;
        /// <summary>
        /// Health components currently holding a Source invincibility request, kept so they can be
        /// released once no longer wanted.
        /// </summary>
        private static readonly HashSet<Health> s_shielded = new HashSet<Health>();
        /// <summary>
        /// The GUIGame this code hid, so it is not hidden twice and can be shown again.
        /// </summary>
        private static GUIGame s_hiddenOn;
        private static float s_speed = 1f;
        /// <summary>
        /// Unscaled time of the last fill, limiting fills to one per half second.
        /// </summary>
        private static float s_ectoAt;

        internal static bool HideHud
        {
            get { return s_hideHud; }
            set { s_hideHud = value; ApplyHud(); }
        }

        internal static float Speed
        {
            get { return s_speed; }
            set
            {
                s_speed = value;
                // The value is stored even when no SystemTime instance exists to receive it.
                if (Singleton<SystemTime>.HasInstance()) SystemTime.SetDebugTimeMultiplier(value);
            }
        }

        // Reused every frame so the shields do not allocate.
        private static readonly List<Health> s_want = new List<Health>();
        private static readonly List<Health> s_drop = new List<Health>();

        internal static void Tick()
        {
            Shields();
            // Unscaled time keeps the half-second interval independent of Speed.
            if (EndlessEcto && Time.unscaledTime - s_ectoAt > 0.5f)
            {
                s_ectoAt = Time.unscaledTime;
                FillEcto();
            }
            if (s_hideHud) ApplyHud(); // a new GUIGame is built per room
        }

        // Leaving test mode must not leave the world in a test state.
        internal static void Reset()
        {
            // The switches are cleared before Shields runs, so it builds an empty wanted set and
            // releases every shield.
            UnlockAll = Hitboxes = FreezeAI = EndlessEcto = InvulnerableMonsters = InvulnerableHero = false;
            Shields();
            HideHud = false;
            if (s_speed != 1f) Speed = 1f;
        }

        private static void Shields()
        {
            // The wanted set is rebuilt each frame from active, alive players with a game object,
            // heroes or monsters by their matching switch.
            s_want.Clear();
            if (InvulnerableHero || InvulnerableMonsters)
            {
                if (Singleton<SystemPlayers>.HasInstance())
                    foreach (PlayerData pd in SystemPlayers.GetPlayers())
                    {
                        if (pd == null || !pd.IsActive || pd.GameObject == null || !pd.IsAlive) continue;
                        if ((pd.IsHero ? !InvulnerableHero : !InvulnerableMonsters)) continue;
                        Health h = pd.GameObject.GetComponent<Health>();
                        if (h != null) s_want.Add(h);
                    }
            }
            foreach (Health h in s_want) { h.StartInvincibility(Source); s_shielded.Add(h); }
            // Every wanted Health has just been added, so equal counts mean the shielded set holds
            // nothing else to release. Example: 3 wanted and 4 shielded means one player died or
            // left, and it is released below.
            if (s_shielded.Count == s_want.Count) return; // the common frames

            s_drop.Clear();
            // Entries are collected first because the set cannot change while it is being
            // enumerated.
            foreach (Health h in s_shielded) if (!s_want.Contains(h)) s_drop.Add(h);
            // A destroyed Health compares equal to null in Unity, so it leaves the set without a
            // call.
            foreach (Health h in s_drop) { s_shielded.Remove(h); if (h != null) h.StopInvincibility(Source); }
        }

        private static void FillEcto()
        {
            if (!Singleton<SystemPlayers>.HasInstance() || !Singleton<SystemLevel>.HasInstance()) return;
            foreach (PlayerData pd in SystemPlayers.GetPlayers())
            {
                // Only active players who are neither heroes nor alive receive 100 per fill.
                if (pd == null || !pd.IsActive || pd.IsHero || pd.IsAlive || pd.GameObject == null) continue;
                pd.OnEctoplasmCollected(100f);
            }
        }

        // A room change builds a new GUIGame, so hiding is applied once to each new one; showing
        // hands the hidden one back.
        private static void ApplyHud()
        {
            GUIGame gui = Singleton<SystemLevel>.HasInstance() ? SystemLevel.GetGUI() : null;
            if (s_hideHud)
            {
                // No level GUI yet, or this one is already hidden: nothing to do, so Tick can call
                // this every frame.
                if (gui == null || gui == s_hiddenOn) return;
                gui.Hide(Source, false);
                s_hiddenOn = gui;
            }
            else
            {
                // Only the GUI this code hid is shown again.
                if (s_hiddenOn != null) s_hiddenOn.Show(Source);
                s_hiddenOn = null;
            }
        }
    }
}
