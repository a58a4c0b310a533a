using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Gods
{
    /// <summary>
    /// Per-player input gate: while a holder has a player, that player's input is blocked, and it stays blocked for one frame after being freed.
    ///
    /// The holder is the component, not the player; a destroyed holder no longer blocks.
    ///
    /// State is static; entries are per session and tiny.
    /// </summary>
    public static class PanelInput
    {
        static readonly Dictionary<int, object> s_busy = new Dictionary<int, object>();
        static readonly Dictionary<int, int> s_freed = new Dictionary<int, int>();

        public static void Hold(int pid, object who) => s_busy[pid] = who;

        public static void Free(int pid)
        {
            s_busy.Remove(pid);
            s_freed[pid] = Time.frameCount;
        }

        public static bool Blocked(int pid)
        {
            if (s_busy.TryGetValue(pid, out object who))
            {
                if (!Gone(who))
                    return true;
                // A dead holder is dropped.
                s_busy.Remove(pid);
            }
            if (!s_freed.TryGetValue(pid, out int at))
                return false;
            if (Time.frameCount - at <= 1)
                return true;
            s_freed.Remove(pid);
            return false;
        }

        /// <summary>
        /// True while any player is held, or was freed this frame or the last.
        /// </summary>
        public static bool Any
        {
            get
            {
                if (s_busy.Count > 0)
                {
                    List<int> stale = null;
                    foreach (KeyValuePair<int, object> kv in s_busy)
                        if (Gone(kv.Value))
                            (stale ?? (stale = new List<int>())).Add(kv.Key);
                    if (stale != null)
                        foreach (int k in stale)
                            s_busy.Remove(k);
                    if (s_busy.Count > 0)
                        return true;
                }
                if (s_freed.Count == 0)
                    return false;
                List<int> done = null;
                foreach (KeyValuePair<int, int> kv in s_freed)
                    if (Time.frameCount - kv.Value > 1)
                        (done ?? (done = new List<int>())).Add(kv.Key);
                if (done != null)
                    foreach (int k in done)
                        s_freed.Remove(k);
                return s_freed.Count > 0;
            }
        }

        static bool Gone(object who) => who == null || (who is UnityEngine.Object o && o == null);
    }
}
