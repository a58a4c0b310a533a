/*
 * Every 0.2 seconds while alive, it fills marrow in each bone pile within 60 units and starts
 * tracking up to four of them. Each frame it redraws a line from the unit's chest to each tracked
 * pile. It clears and untracks piles that are gone, disabled or out of range, and all of them once
 * the unit dies. Disabling clears every line.
 */
namespace CrawlFurther.Content.Gods.Ossivar
{
    using System.Collections.Generic;
    using CrawlFurther.Monsters;
    using UnityEngine;

    public class WyrmMarrow : OssBehaviour
    {
        public const float Range = 60f;
        public const int MaxLines = 4;

        readonly Dictionary<BonePileFx, List<GameObject>> m_lines = new Dictionary<BonePileFx, List<GameObject>>();
        /// <summary>
        /// Removals are gathered here because the dictionary cannot change while it is enumerated.
        /// </summary>
        readonly List<BonePileFx> m_drop = new List<BonePileFx>();
        float m_scan;

        protected override void OnDisable()
        {
            base.OnDisable();
            foreach (var line in m_lines.Values) { OssFloor.Clear(line); }
            m_lines.Clear();
        }

        /// <summary>
        /// 2 units toward Side and 9 up from the unit's position.
        /// </summary>
        Vector2 Chest { get { return Me + new Vector2(Side * 2f, 9f); } }

        void Update()
        {
            m_scan -= Time.deltaTime;
            if (m_scan <= 0f && Alive)
            {
                m_scan = 0.2f;
                foreach (var pile in Registered<BonePileFx>.Snapshot())
                {
                    if (pile == null || (pile.Pos - Me).sqrMagnitude > Range * Range) { continue; }
                    pile.FillMarrow();
                    // Piles beyond the four-line cap still get their marrow filled; only the line
                    // is capped.
                    if (!m_lines.ContainsKey(pile) && m_lines.Count < MaxLines)
                    {
                        m_lines[pile] = new List<GameObject>();
                    }
                }
            }
            m_drop.Clear();
            foreach (var pair in m_lines)
            {
                var pile = pair.Key;
                if (!Alive || pile == null || !pile.isActiveAndEnabled || (pile.Pos - Me).sqrMagnitude > Range * Range)
                {
                    OssFloor.Clear(pair.Value); m_drop.Add(pile); continue;
                }
                // The line ends 2 units above the pile.
                OssFloor.Line(pair.Value, OssivarFx.MarrowLine, Chest, pile.Pos + new Vector2(0f, 2f), 6);
            }
            foreach (var pile in m_drop) { m_lines.Remove(pile); }
        }
    }
}
