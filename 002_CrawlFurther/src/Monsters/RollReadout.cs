using System.Collections.Generic;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    public abstract class RollSource : MonoBehaviour
    {
        /// <summary>The lucky roll of the last landing — 0 when this landing rolled nothing.</summary>
        public int lastRoll;
    }

    /// <summary>Shows a lucky damage roll at the victim a spawn hits, once per (spawn, victim); resets when enabled or re-spawned.</summary>
    public class RollReadout : MonoBehaviour
    {
        public int roll;
        public int max = 6;
        public bool fromSource;
        public bool besideHit;
        private readonly List<GameObject> m_shown = new List<GameObject>(4);

        private void OnEnable() { m_shown.Clear(); }
        private void MsgSetSpawner(DamageSource s) { m_shown.Clear(); }

        private int Value
        {
            get
            {
                if (!fromSource)
                    return roll;
                RollSource s = GetComponent<RollSource>();
                return s != null ? s.lastRoll : 0;
            }
        }

        private void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_victim == null || d.m_isDamageFromStatus)
                return;
            int r = Value;
            if (r <= 0)
                return;
            GameObject v = d.m_victim;
            for (int i = 0; i < m_shown.Count; i++)
                if (m_shown[i] == v)
                    return;
            if (m_shown.Count >= 8)
                m_shown.RemoveAt(0);
            m_shown.Add(v);
            if (besideHit)
            {
                // The damage number beside the body: to the right of it, level with the hit.
                Collider hb = ModUtil.Hurtbox(v);
                Vector2 at = transform.position;
                float x = hb != null ? hb.bounds.center.x : v.transform.position.x;
                float y = hb != null ? Mathf.Clamp(at.y, hb.bounds.min.y, hb.bounds.max.y) : at.y;
                FloatNumber.Roll(r, max, new Vector2(x + 12f, y + 11f), v);
            }
            else
            {
                FloatNumber.RollOver(v, r, max, 2f);
            }
        }
    }
}
