using System.Collections;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Umbrael
{
    // The nailshade learns: each nail that lands on the hero narrows the next.
    public class NailshadeNarrowing : UmbraelBehaviour
    {
        public static exSpriteAnimClip[] Idles, Runs;      // narrower on each landing
        private int m_level;             // 0, 1, 2  (2 = razor)
        private bool m_hit;

        protected override void OnEnable()
        {
            base.OnEnable();
            SetLevel(0);
            m_pinnedAt = -99f;           // a clean basis, and no pin waiting on a turn that never came
        }
        private void SetLevel(int level)
        {
            m_level = Mathf.Clamp(level, 0, 2);
            NextBasic(m_level);                         // a narrower nail is a narrower blow
            if (Idles != null && Runs != null) SetStance(m_level == 0 ? null : Idles[m_level], m_level == 0 ? null : Runs[m_level]);
        }
        public override void OnAttackSpawned(GameObject fx, GameObject template)
        {
            if (template != UmbraelFx.Nail) return;
            StopCoroutine("Judge");
            m_hit = false;
            StartCoroutine("Judge");
        }
        private IEnumerator Judge()
        {
            yield return new WaitForSeconds(0.5f);
            SetLevel(m_hit ? m_level + 1 : 0);
        }
        public override void OnHitHero(DamageInfo d)
        {
            if (From(d, UmbraelFx.Nail)) m_hit = true;
            else if (From(d, UmbraelFx.Pin)) m_pinnedAt = Time.time;
        }

        // A pin always comes with a turn; when it lands, where the nailshade stands is wrong.
        private float m_pinnedAt = -99f;
        public void ModUmbPinPounce()
        {
            if (Time.time - m_pinnedAt > 0.9f) return;
            GameObject hero = Util.ModUtil.Hero();
            if (hero == null) return;
            Vector2 h = hero.transform.position;
            Vector2 away = Me - h;
            if (away.sqrMagnitude < 1f) away = Vector2.left;
            Util.ModUtil.Teleport(gameObject, Util.ModUtil.SafePoint(h, h + away.normalized * 14f, 3f));
            Monster.FaceHero();
            m_pinnedAt = -99f;
        }
    }
}
