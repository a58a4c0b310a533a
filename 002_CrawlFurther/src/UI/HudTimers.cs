/*
 * Stores keyed countdown entries per player, which HudTimerView reads every frame. Set adds or
 * updates an entry and ensures the view exists; a non-positive time removes the entry instead.
 * Version increases on additions, removals, and changes to what a row shows: its icon, paused flag
 * or displayed second.
 */
using System.Collections.Generic;
using CrawlFurther.Art;
using UnityEngine;

namespace CrawlFurther.UI
{
    /// <summary>
    /// Timers shown beside each player's HUD.
    /// </summary>
    public static class HudTimers
    {
        internal sealed class Entry
        {
            public string key;
            public float seconds;
            public SpriteSheet icon;
            public bool paused;
        }

        /// <summary>
        /// Exactly four lists; player ids outside 0 to 3 are ignored by every method here.
        /// </summary>
        internal static readonly List<Entry>[] Players =
        {
            new List<Entry>(), new List<Entry>(), new List<Entry>(), new List<Entry>(),
        };
        internal static int Version;

        public static bool Any
        {
            get
            {
                foreach (var l in Players)
                    if (l.Count > 0)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Keys are unique per player, so a repeated key updates the existing entry.
        /// </summary>
        public static void Set(int playerId, string key, float secondsLeft, SpriteSheet icon = null, bool paused = false)
        {
            if (playerId < 0 || playerId >= Players.Length || string.IsNullOrEmpty(key))
                return;
            if (secondsLeft <= 0f)
            {
                Clear(playerId, key);
                return;
            }
            var list = Players[playerId];
            var e = list.Find(x => x.key == key);
            if (e == null)
            {
                e = new Entry { key = key };
                list.Add(e);
                ++Version;
            }
            // Example: going from 3.4 to 3.1 still shows 4, so Version is unchanged; going from
            // 3.1 to 2.9 shows 3 instead of 4, so Version increases.
            if (!ReferenceEquals(e.icon, icon) || e.paused != paused || Shown(e.seconds) != Shown(secondsLeft))
                ++Version;
            e.seconds = secondsLeft;
            e.icon = icon;
            e.paused = paused;
            HudTimerView.Ensure();
        }

        /// <summary>Shown seconds are rounded up.</summary>
        internal static int Shown(float seconds)
        {
            // For example, 0.2 shows 1, so a timer never shows 0 before Set clears it.
            return Mathf.CeilToInt(seconds);
        }

        public static void Clear(int playerId, string key)
        {
            if (playerId < 0 || playerId >= Players.Length)
                return;
            if (Players[playerId].RemoveAll(x => x.key == key) > 0)
                ++Version;
        }

        public static void Clear(int playerId)
        {
            // Clearing an already empty list leaves Version unchanged.
            if (playerId < 0 || playerId >= Players.Length || Players[playerId].Count == 0)
                return;
            Players[playerId].Clear();
            ++Version;
        }

        public static void ClearAll()
        {
            for (int i = 0; i < Players.Length; ++i)
                Clear(i);
        }
    }
}
