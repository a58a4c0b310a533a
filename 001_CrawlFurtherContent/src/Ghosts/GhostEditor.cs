using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;
using CrawlFurther.Gods;
using CrawlFurther.Ghosts;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Ghosts
{
    /// <summary>Slot editor for a ghost: cycles each ghost part with a portrait preview, then shows the
    /// tier's power text. One instance per player.</summary>
    public class GhostEditor : ISlotEditor
    {
        private static readonly Dictionary<int, GhostEditor> s_by = new Dictionary<int, GhostEditor>();
        private SlotEditorUI m_ui;
        private int m_pid;
        private SlotTier m_tier;
        private Action m_done, m_cancel;
        private int[] m_before;

        /// <summary>The editor for <paramref name="panel"/>'s player, creating it on first use.</summary>
        public static ISlotEditor For(MenuDeitySelectPlayer panel)
        {
            int pid = panel != null ? R.Get<int>(panel, "m_playerId") : -1;
            GhostEditor e;
            if (!s_by.TryGetValue(pid, out e)) s_by[pid] = e = new GhostEditor();
            return e;
        }

        /// <summary>Whether this player's editor is currently open.</summary>
        public bool IsOpen { get { return m_ui != null && m_ui.IsOpen; } }
        /// <summary>Closes the editor.</summary>
        public void Close() { if (m_ui != null) m_ui.End(); }

        /// <summary>Opens the look page (portrait plus the ghost's part cycles) for <paramref name="tier"/>.
        /// The last look page moves on to <see cref="Power"/>; cancelling restores the ghost as it was.</summary>
        public void Open(MenuDeitySelectPlayer panel, int playerId, SlotTier tier, Action onDone, Action onCancel)
        {
            m_pid = playerId; m_tier = tier; m_done = onDone; m_cancel = onCancel;
            m_before = (int[])GhostCustom.Look(playerId, tier).Clone();
            m_ui = SlotEditorUI.For(panel);
            m_ui.Begin(panel, playerId, tier, tier == SlotTier.Gold ? "GOLD SPECTRE" : "SILVER SHADE");
            m_ui.onAbort = Cancel;
            Look();
        }

        private void Portrait()
        {
            m_ui.SetPortraitFrom(() => GhostCustom.PreviewClip(m_pid, m_tier));
        }
        private void Look() { LookPage(0); }
        private void LookPage(int page)
        {
            m_ui.Clear(); Portrait();
            int per = 2;   // two to a page
            int lo = page * per, hi = Mathf.Min(GhostCustom.PartCount, lo + per);
            for (int p = lo; p < hi; p++)
            {
                int part = p;
                m_ui.Add(new CrawlFurther.Gods.CycleRow {
                    y = -64f - (p - lo) * 13f,
                    label = GhostCustom.PartLabel(part),
                    count = () => GhostCustom.ChoiceCount(part),
                    get = () => GhostCustom.Get(m_pid, m_tier, part),
                    set = i => { GhostCustom.Set(m_pid, m_tier, part, i); Portrait(); },
                    name = i => GhostCustom.ChoiceName(part, i),
                });
            }
            bool more = hi < GhostCustom.PartCount;
            m_ui.Add(new CrawlFurther.Gods.ButtonRow {
                y = -108.5f,
                text = more ? "NEXT " + (page + 2) + "/" + ((GhostCustom.PartCount + per - 1) / per) : "POWER",
                onPress = () => { if (more) LookPage(page + 1); else Power(); },
            });
            m_ui.onBack = () => { if (page > 0) LookPage(page - 1); else Cancel(); };
        }

        private void Power()
        {
            m_ui.Clear(); Portrait();
            m_ui.Add(new CrawlFurther.Gods.InfoRow {
                y = -60.5f,
                line1 = () => GhostCustom.MechanicTitle(m_tier),
            });
            m_ui.Add(new CrawlFurther.Gods.InfoRow {
                y = -65f,
                paragraph = true, wrap = 46f,
                line1 = () => Sentences(GhostControls.Personalise(GhostCustom.MechanicText(m_tier),
                                                                   GhostControls.Name(m_pid))),
            });
            m_ui.Add(new CrawlFurther.Gods.ButtonRow {
                y = -108.5f,
                text = "DONE", onPress = Done,
            });
            m_ui.onBack = () => LookPage((GhostCustom.PartCount - 1) / 2);
        }

        /// <summary>Joins the non-empty trimmed lines of <paramref name="s"/> into one paragraph,
        /// separated by spaces, ending each with a full stop unless it already ends in punctuation.</summary>
        public static string Sentences(string s)
        {
            string[] lines = (s ?? "").Split('\n');
            var sb = new StringBuilder();
            foreach (string ln in lines)
            {
                string t = ln.Trim();
                if (t.Length == 0) continue;
                if (sb.Length > 0) sb.Append(' ');
                sb.Append(t);
                if (!(t.EndsWith(".") || t.EndsWith("!") || t.EndsWith("?"))) sb.Append('.');
            }
            return sb.ToString();
        }

        /// <summary>Backs out and puts the appearance back the way the editor opened on
        /// it, so escaping/cancelling doesn't leave half-settings behind.</summary>
        private void Cancel()
        {
            if (m_before == null) return;
            for (int i = 0; i < m_before.Length && i < GhostCustom.PartCount; i++) GhostCustom.Set(m_pid, m_tier, i, m_before[i]);
            m_before = null;
            Close();
            if (m_cancel != null) m_cancel();
        }
        private void Done() { m_before = null; Close(); if (m_done != null) m_done(); }
    }

    /// <summary>A ghost form definition whose id follows its form.</summary>
    public class GhostFormEntry : GhostFormDef
    {
        private GhostForm m_form;
        public GhostForm form
        {
            get { return m_form; }
            set { m_form = value; id = value.ToString(); }
        }
    }
}
