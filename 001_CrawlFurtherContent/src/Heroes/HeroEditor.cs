/*
 * Edits one hero slot's look and gear over a chain of pages in a shared slot editor UI, working on
 * a clone of the stored choice and writing it back only in Done. Editors are cached one per panel
 * player id, and Open must run before any page method because it sets the player, tier, callbacks,
 * working choice and UI. Look pages step through LookPages, then Gear shows a weapon page and, for
 * tiers that allow a spell, a spell page. Back handlers retrace that chain, and backing off the
 * first look page closes and cancels. Every change redraws the portrait from the working choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Gods;
using CrawlFurther.Heroes;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Heroes
{
    public class HeroEditor : ISlotEditor
    {
        /// <summary>
        /// Keyed by the panel's m_playerId. A null panel maps to -1, so all null panels share one
        /// editor.
        /// </summary>
        static readonly Dictionary<int, HeroEditor> s_by = new Dictionary<int, HeroEditor>();

        /// <summary>
        /// Returns the same editor for a given id on each call, creating it on first request.
        /// </summary>
        public static ISlotEditor For(MenuDeitySelectPlayer panel)
        {
            int id = panel != null ? R.Get<int>(panel, "m_playerId") : -1;
            HeroEditor e;
            if (!s_by.TryGetValue(id, out e)) s_by[id] = e = new HeroEditor();
            return e;
        }

        SlotEditorUI m_ui;
        int m_pid;
        SlotTier m_tier;
        Action m_done, m_cancel;
        HeroCustom.Choice m_c;

        static readonly string[][] LookPages =
        {
            new[] { "Outfit", "Colour", "Trim" },
            new[] { "Skin", "Hair" },
            new[] { "Head", "Face" },
        };

        public bool IsOpen { get { return m_ui != null && m_ui.IsOpen; } }
        public void Close() { if (m_ui != null) m_ui.End(); }
        public const float ButtonY = -108.5f;   // same row on both screens

        public void Open(MenuDeitySelectPlayer panel, int playerId, SlotTier tier,
                         Action onDone, Action onCancel)
        {
            m_pid = playerId; m_tier = tier; m_done = onDone; m_cancel = onCancel;
            // Cloned so that edits stay off the stored choice until Done calls Set. Cancelling
            // leaves the stored choice untouched.
            m_c = HeroCustom.Get(playerId, tier).Clone();
            m_ui = SlotEditorUI.For(panel);
            m_ui.Begin(panel, playerId, tier, tier == SlotTier.Gold ? "GOLD HERO" : "SILVER HERO");
            // Abort only runs the cancel callback. It does not close the UI or save.
            m_ui.onAbort = () => { if (m_cancel != null) m_cancel(); };

            Look(0);
        }

        void Portrait()
        {
            m_ui.SetPortraitFrom(() => HeroCustom.PortraitClip(m_c, m_pid, m_tier));
        }

        /// <summary>
        /// get clamps the saved look value into 0..Count-1, so an out-of-range saved index shows
        /// the nearest valid option. set writes the raw index and refreshes the portrait.
        /// </summary>
        CycleRow PartRow(string partId, float y)
        {
            int p = HeroCustom.PartIndex(partId);
            HeroCustom.Part part = HeroCustom.Parts[p];
            return new CycleRow
            {
                y = y, label = part.name,
                count = () => part.Count,
                get = () => Mathf.Clamp(m_c.look[p], 0, part.Count - 1),
                set = i => { m_c.look[p] = i; Portrait(); },
                name = i => part.options[i].name,
            };
        }

        void Look(int page)
        {
            m_ui.Clear();
            Portrait();
            string[] row = LookPages[page];
            for (int i = 0; i < row.Length; i++)
                m_ui.Add(PartRow(row[i], y: -64f - i * 13f));
            // With three pages, page 0 shows "NEXT 2/3" and page 1 shows "NEXT 3/3". The last page
            // shows GEAR, which leads into the gear pages.
            bool last = page == LookPages.Length - 1;
            m_ui.Add(new ButtonRow
            {
                y = ButtonY,
                text = last ? "GEAR" : "NEXT " + (page + 2) + "/" + LookPages.Length,
                onPress = () => { if (last) Gear(); else Look(page + 1); },
            });
            // On page 0, back closes the UI and then runs cancel. The working choice is discarded.
            m_ui.onBack = () => { if (page > 0) Look(page - 1); else { Close(); if (m_cancel != null) m_cancel(); } };
        }

        // Which gear the info sentences describe.
        int m_focusPick;
        /// <summary>
        /// Uses the weapon whenever the tier allows no spell, even if m_focusPick is 1.
        /// </summary>
        HeroCustom.Pick FocusedPick
        {
            get { return (m_focusPick == 1 && HeroCustom.AllowsSpell(m_tier))
                ? HeroCustom.SpellOf(m_c, m_tier) : HeroCustom.WeaponOf(m_c); }
        }

        void Gear() { Gear(0); }

        void Gear(int page)
        {
            m_ui.Clear();
            Portrait();
            bool spellPage = page == 1;
            // Set before the info rows are built, because their line1 closures read FocusedPick
            // each time they are drawn.
            m_focusPick = spellPage ? 1 : 0;

            if (!spellPage)
            {
            List<HeroCustom.Pick> weapons = HeroCustom.Weapons;
            m_ui.Add(new CycleRow
            {
                y = -64f, label = "WEAPON",
                count = () => weapons.Count,
                get = () => HeroCustom.WeaponIndex(m_c.weapon),
                set = index =>
                {
                    int cur = HeroCustom.WeaponIndex(m_c.weapon);
                    // The row hands over a target index, but the choice moves only one step toward
                    // it, in the direction Step picks.
                    m_c.StepWeapon(Step(cur, index, weapons.Count));
                    Portrait();
                },
                name = i => weapons[i].name,
                locked = i => !weapons[i].Available,
            });
            }
            else
            {
            List<HeroCustom.Pick> spells = HeroCustom.Spells;
            m_ui.Add(new CycleRow
            {
                y = -64f, label = "SPELL",
                count = () => spells.Count,
                get = () => HeroCustom.SpellIndex(m_c.spell),
                set = index =>
                {
                    int cur = HeroCustom.SpellIndex(m_c.spell);
                    m_c.StepSpell(Step(cur, index, spells.Count));
                    Portrait();
                },
                name = i => spells[i].name,
                locked = i => !spells[i].Available,
            });
            }

            m_ui.Add(new InfoRow
            {
                y = -73f,
                line1 = () => { var d = HeroCustom.TotalDebuff(m_c, m_tier); return d.IsEmpty ? "No stat cost" : "Total " + d.Text; },
            });
            m_ui.Add(new InfoRow
            {
                y = -77.5f, paragraph = true, wrap = 46,
                line1 = () => CrawlFurther.Content.Ghosts.GhostEditor.Sentences(FocusedPick.text),
            });

            // True only on the weapon page of a tier that allows a spell. Otherwise the button
            // finishes with DONE.
            bool more = !spellPage && HeroCustom.AllowsSpell(m_tier);
            m_ui.Add(new ButtonRow
            {
                y = ButtonY, text = more ? "SPELL" : "DONE",
                onPress = () => { if (more) Gear(1); else Done(); },
            });
            // Back from the weapon page returns to the last look page.
            m_ui.onBack = () => { if (spellPage) Gear(0); else Look(LookPages.Length - 1); };
        }

        /// <summary>
        /// Gives the direction of the shorter wrap-around path. For n=5, cur=4 and target=0, d=1,
        /// so it returns +1. For cur=0 and target=4, d=4 &gt; 2, so it returns -1. It returns 0
        /// when cur equals target. On even n, a tie with d == n/2 goes forward.
        /// </summary>
        static int Step(int cur, int target, int n)
        {
            int d = ((target - cur) % n + n) % n;
            return d == 0 ? 0 : (d <= n / 2 ? 1 : -1);
        }

        void Done()
        {
            // Saves before Close and the done callback, so the callback sees the new choice.
            HeroCustom.Set(m_pid, m_tier, m_c);
            Close();
            if (m_done != null) m_done();
        }
    }
}
