using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
    /// <summary>
    /// A blow that has not moved: still for a beat, Jack wears two sand-ring
    /// indicators (up to three); his next punch is stronger for each ring, and swings.
    /// Movement quenches them. The windup is legible before it lands.
    /// </summary>
    public class JackWindUp : JinxBehaviour
    {
        public const float PerWind = 0.2f;
        public const float WindTime = 1f;
        public const int MaxWinds = 3;

        public static exSpriteAnimClip WindIdle;    // two indicators

        private int m_winds;
        private float m_still;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_winds = 0;
            m_still = 0f;
        }

        private void Update()
        {
            if (!Alive) return;
            bool still = Body.GetState() == global::Player.ePlayerState.Idle;
            m_still = still ? m_still + Time.deltaTime : 0f;
            if (Body.GetState() == global::Player.ePlayerState.Running && m_winds > 0) SetWinds(0);
            if (m_winds < MaxWinds && m_still >= WindTime)
            {
                m_still = 0f;
                SetWinds(m_winds + 1);
            }
        }

        private void SetWinds(int n)
        {
            m_winds = n;
            if (JinxFx.Wind != null)
                ModInd.Count(gameObject, JinxFx.Wind, n);
            SetStance(n > 0 ? WindIdle : null, null);
        }

        public override void OnAttackSpawned(GameObject fx, GameObject template)
        {
            if (template != JinxFx.JackPunch || m_winds <= 0) return;
            DamageEffect e = fx.GetComponent<DamageEffect>();
            if (e != null)
            {
                R.Set(e, "m_damage", R.Get<float>(e, "m_damage") + PerWind * m_winds);
                R.Set(e, "m_knockbackMultiplier", R.Get<float>(e, "m_knockbackMultiplier") * (1f + 0.4f * m_winds));
            }
            SetWinds(0);
        }
    }
}
