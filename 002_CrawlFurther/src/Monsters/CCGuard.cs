using HarmonyLib;
using UnityEngine;
using CrawlFurther.Compat;
using CrawlFurther.Util;

namespace CrawlFurther.Monsters
{
    // the first allowed action opens a 1.2s window; when it closes, slow, root and
    // daze are removed and further actions are refused for 3s
    internal class CCGuard : MonoBehaviour
    {
        private float m_windowEnd = -1f, m_immuneUntil = -1f;
        private Player m_player;

        private void Awake() { m_player = GetComponent<Player>(); }
        private void OnEnable() { m_windowEnd = -1f; m_immuneUntil = -1f; }

        public bool Allow()
        {
            float now = Time.time;
            if (now < m_immuneUntil) return false;
            if (m_windowEnd < 0f) m_windowEnd = now + 1.2f; // open the window
            return true;
        }

        private void Update()
        {
            if (m_windowEnd < 0f || Time.time < m_windowEnd) return;
            m_windowEnd = -1f;
            m_immuneUntil = Time.time + 3f;
            if (m_player == null) return;
            var m = m_player.GetStatusManager(); if (m == null) return;
            foreach (var s in new Status[] { ModStatus.Slow, ModStatus.Root, ModStatus.Daze })
                if (s != null) m.RemoveStatus(s);
        }
    }
}
