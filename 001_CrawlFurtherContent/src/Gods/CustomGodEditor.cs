/*
 * Edits one player's custom god for a tier on a copy of the stored record: the first page picks
 * which deity's perk applies, and the second fills each starter slot with a monster from that
 * slot's pool. One editor is kept per player id and reused, and Open resets its working state.
 * Both pages are built as rows on a shared SlotEditorUI whose lambdas re-read the fields on
 * refresh. The record is stored and onDone called only through the DONE button. Backing out of the
 * perk page or aborting calls onCancel and leaves the stored record as it was.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Gods;
using CrawlFurther.UI;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods
{
    // Perk god first, then the starter monsters per slot.
    public class CustomGodEditor : ISlotEditor
    {
        /// <summary>
        /// Editors keyed by the panel's player id, created on first request and reused afterwards;
        /// a null panel maps to key -1.
        /// </summary>
        static readonly Dictionary<int, CustomGodEditor> s_by = new Dictionary<int, CustomGodEditor>();

        public static ISlotEditor For(MenuDeitySelectPlayer panel)
        {
            int pid = panel != null ? R.Get<int>(panel, "m_playerId") : -1;
            CustomGodEditor ed;
            if (!s_by.TryGetValue(pid, out ed)) s_by[pid] = ed = new CustomGodEditor();
            return ed;
        }

        SlotEditorUI m_ui;
        MenuDeitySelectPlayer m_panel;
        int m_pid;
        SlotTier m_tier;
        Action m_done, m_cancel;
        CustomGod.Record m_rec;
        List<Deity> m_gods;
        List<CustomGod.Starter> m_starters; // slot's pool, tier-coloured only
        int m_slot;
        GridRow m_grid;
        StripRow m_strip;
        /// <summary>
        /// Index into m_starters of the previewed monster; it may be -1 or out of range, so every
        /// reader bounds-checks it.
        /// </summary>
        int m_focusStarter;

        public bool IsOpen { get { return m_ui != null && m_ui.IsOpen; } }

        public void Open(MenuDeitySelectPlayer panel, int playerId, SlotTier tier, Action onDone, Action onCancel)
        {
            m_panel = panel; m_pid = playerId; m_tier = tier; m_done = onDone; m_cancel = onCancel;
            // A copy is edited so backing out leaves the stored record untouched until Done stores
            // it.
            m_rec = CustomGod.Get(playerId, tier).Copy();
            m_gods = CustomGod.PerkGods();
            m_starters = CustomGod.StartersFor(tier, 0);
            m_ui = SlotEditorUI.For(panel);
            m_ui.Begin(panel, playerId, tier, CustomGod.TierName(tier));
            // Abort only reports the cancel, while back on the perk page also closes the UI first.
            m_ui.onAbort = () => { if (m_cancel != null) m_cancel(); };
            PagePerk();
        }

        public void Close() { if (m_ui != null) m_ui.End(); }

        int PerkIndex
        {
            get
            {
                // Linear search by name that falls back to 0 when the record's perk names no
                // listed god, so the first god is shown but the record's perk stays unchanged
                // until the cycle row sets it.
                for (int i = 0; i < m_gods.Count; i++) if (m_gods[i].GetName() == m_rec.perk) return i;
                return 0;
            }
        }

        void PagePerk()
        {
            m_ui.Clear();
            // Nulling these lets SetSlot tell that the starters page is not built.
            m_grid = null; m_strip = null;
            m_ui.onBack = () => { Close(); if (m_cancel != null) m_cancel(); };
            // Guarded for an empty god list; the set lambda below indexes without that guard.
            m_ui.SetPortraitFrom(() => m_gods.Count > 0 ? m_gods[PerkIndex].GetPortraitAnim() : null);
            m_ui.Add(new CycleRow
            {
                y = -64f, label = "PERK OF", count = () => m_gods.Count, get = () => PerkIndex,
                set = i => { m_rec.perk = m_gods[i].GetName(); m_ui.SetPortraitFrom(() => m_gods[PerkIndex].GetPortraitAnim()); },
                name = i => m_gods[i].GetName().ToUpper()
            });
            m_ui.Add(new InfoRow
            {
                y = -73f, paragraph = true, wrap = 44f,
                line1 = () => m_gods.Count > 0 ? Sentence(CustomGod.PerkLine(m_gods[PerkIndex])) + " Only this perk applies." : ""
            });
            m_ui.Add(new ButtonRow { y = -108.5f, text = "MONSTERS", onPress = PageStarters });
        }

        int IndexOf(string prefab)
        {
            for (int i = 0; i < m_starters.Count; i++)
                if (m_starters[i].p.gameObject.name == prefab) return i;
            return -1;
        }

        /// <summary>
        /// Excludes the slot being edited, so its own current monster is never marked taken; used
        /// for the grid's taken mark and the ", taken" suffix.
        /// </summary>
        bool TakenElsewhere(int i)
        {
            string prefab = m_starters[i].p.gameObject.name;
            for (int k = 0; k < m_rec.starters.Count; k++)
                if (k != m_slot && m_rec.starters[k] == prefab) return true;
            return false;
        }

        void SetSlot(int k)
        {
            m_slot = k;
            // Each slot has its own pool, so the list is reloaded before any index into it is
            // used.
            m_starters = CustomGod.StartersFor(m_tier, k);
            // Index of the slot's current monster in the new pool, or -1 when the slot is unfilled
            // or its monster is not in this pool.
            int cur = k < m_rec.starters.Count ? IndexOf(m_rec.starters[k]) : -1;
            if (m_grid == null)
            {
                FocusStarter(cur); // preview only - focus stays wherever it was
                return;
            }
            m_grid.SetCursor(0);
            // With the grid focused or the slot empty, focus goes to 0; otherwise, while browsing
            // the strip, it shows the slot's current monster, e.g. index 3 if that is where it
            // sits in the pool.
            FocusStarter(m_ui.Focused == m_grid || cur < 0 ? 0 : cur);
        }

        /// <summary>
        /// Bounds-checked so -1 is allowed; only starters without a god can count as secret.
        /// </summary>
        bool IsSecretAt(int i)
        {
            return i >= 0 && i < m_starters.Count && m_starters[i].god == null &&
                   CustomGod.IsSecret(m_starters[i].p.gameObject.name);
        }

        void PageStarters()
        {
            m_ui.Clear();
            // The starters page always starts at slot 0 with that slot's pool.
            m_slot = 0;
            m_starters = CustomGod.StartersFor(m_tier, 0);
            int slots = CustomGod.Slots(m_tier);
            m_strip = m_ui.Add(new StripRow
            {
                y = -63f, slots = slots, scale = 0.7f, pitch = 8.5f,
                at = k => k < m_rec.starters.Count ? CustomGod.StarterByName(m_rec.starters[k]) : null,
                current = () => m_slot,
                select = k => SetSlot(k),
                onPress = () => { if (m_grid != null) { SetSlot(m_slot); m_ui.FocusRow(m_grid); m_grid.Enter(1); } }
            });
            m_grid = m_ui.Add(new GridRow
            {
                y = -75f, cols = 4, visibleRows = 2, scale = 0.8f, pitchX = 9.5f, pitchY = 10.8f,
                cursor = 0,
                count = () => m_starters.Count,
                monsterAt = i => m_starters[i].p,
                taken = TakenElsewhere,
                special = IsSecretAt,
                onFocus = FocusStarter,
                onPick = i =>
                {
                    while (m_rec.starters.Count <= m_slot) m_rec.starters.Add("");
                    m_rec.starters[m_slot] = m_starters[i].p.gameObject.name;
                    // After a pick the next slot opens, and after the last slot the UI moves on.
                    if (m_slot < slots - 1) SetSlot(m_slot + 1);
                    else m_ui.Next();
                }
            });
            m_ui.Add(new InfoRow
            {
                y = -94.5f,
                line1 = () => m_focusStarter >= 0 && m_focusStarter < m_starters.Count
                    ? SlotArt.MonsterName(m_starters[m_focusStarter].p.gameObject) : "",
                line2 = () => m_focusStarter >= 0 && m_focusStarter < m_starters.Count
                    ? (IsSecretAt(m_focusStarter) ? "the secret gold line"
                        : "of " + CustomGod.GodName(m_starters[m_focusStarter].god) + (TakenElsewhere(m_focusStarter) ? ", taken" : "")) : ""
            });
            // DONE stays disabled until CustomGod.Valid accepts the edited record.
            m_ui.Add(new ButtonRow { y = -108.5f, text = "DONE", enabled = Valid, onPress = Done });
            m_ui.onBack = () =>
            {
                // Back from the grid returns to the strip and re-runs SetSlot, which now previews
                // the slot's own monster; back from the strip returns to the perk page with edits
                // kept in the copy.
                if (m_ui.Focused == m_grid) { m_ui.FocusRow(m_strip); SetSlot(m_slot); }
                else PagePerk();
            };
            m_ui.FocusRow(m_grid);
            FocusStarter(m_grid.cursor);
        }

        void FocusStarter(int i)
        {
            m_focusStarter = i;
            // Body only; the title refocus rotates the whole root and would swing the portrait.
            m_ui.SetPreviewMonster(i >= 0 && i < m_starters.Count ? m_starters[i].p : null);
            // Refreshing all rows makes the info row re-read m_focusStarter.
            m_ui.RefreshAll();
        }

        static string Sentence(string s)
        {
            s = (s ?? "").Trim();
            // Null becomes "", "Gain gold" becomes "Gain gold.", and text already ending in "." or
            // "!" is kept.
            return s.Length == 0 || s.EndsWith(".") || s.EndsWith("!") ? s : s + ".";
        }

        bool Valid() { return CustomGod.Valid(m_rec); }

        void Done()
        {
            // Store comes before Close and the callback, so onDone sees the saved record.
            CustomGod.Store(m_rec);
            Close();
            if (m_done != null) m_done();
        }
    }
}
