using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    /// <summary>
    ///  Lays floor marks along the path the effect travels, one every Gap units,
    ///  up to Max, for its short life.
    /// </summary>
    public class YsvWakeFx : MonoBehaviour
    {
        public const float Gap = 10f;
        public const float Life = 0.45f;
        public const int Max = 5;
        Vector2 m_last;
        int m_laid;
        float m_age;
        bool m_started;

        void OnEnable() { m_started = false; m_laid = 0; m_age = 0f; }

        void Update()
        {
            var at = (Vector2)transform.position;
            if (!m_started)
            {
                m_started = true;
                m_last = at;
                Lay(at);
                return;
            }
            m_age += Time.deltaTime;
            if (m_age > Life || m_laid >= Max) return;
            if ((at - m_last).sqrMagnitude < Gap * Gap) return;
            m_last = at;
            Lay(at);
        }

        void Lay(Vector2 p)
        {
            m_laid++;
            YsvFloor.Lay(p, -1, 6.5f, 0);
            YsvUtil.Floor(YsveldFx.WakeStreak, p);
        }
    }
}
