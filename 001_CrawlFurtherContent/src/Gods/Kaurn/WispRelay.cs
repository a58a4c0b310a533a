using HarmonyLib;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// Wisp relay: sets its unit's link range and switches to the linked stance while it is
    /// part of a conduction link.
    /// </summary>
    public class WispRelay : KaurnBehaviour
    {
        public const float Reach = 110f;

        public static exSpriteAnimClip LinkedIdle;
        public static exSpriteAnimClip LinkedRun;

        private bool m_lit;
        private float m_check;

        protected override void OnEnable()
        {
            base.OnEnable();
            Unit.linkRange = Reach;
            m_lit = false;
            m_check = 0f;
        }

        private void Update()
        {
            m_check -= Time.deltaTime;
            if (m_check > 0f) return;
            m_check = 0.15f;
            bool linked = KaurnConduction.Linked(Unit);
            if (linked == m_lit) return;
            m_lit = linked;
            SetStance(linked ? LinkedIdle : null, linked ? LinkedRun : null);
        }
    }
}
