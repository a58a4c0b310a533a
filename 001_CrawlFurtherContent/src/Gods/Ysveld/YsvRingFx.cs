using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    // Arms a fan spawner as a pinwheel ring: spawns `count` satellites around the mouth at a small
    // radius and, after centreDelay, a centre bloom (centreDelay < 0 spawns no centre).
    public class YsvRingFx : MonoBehaviour
    {
        private GameObject m_tmpl;
        private int m_count;
        private float m_radius;
        private float m_centreDelay;
        private bool m_done;

        // Cold Read: one satellite plus one per Rime pip on the hero (at most 4), with a PipFlash
        // over the hero when it has pips.
        private bool m_coldRead;

        public void Setup(GameObject tmpl, int count, float radius, float centreDelay, bool coldRead = false)
        {
            m_tmpl = tmpl;
            m_count = count;
            m_radius = radius;
            m_centreDelay = centreDelay;
            m_coldRead = coldRead;
            m_done = false;
        }

        private void OnEnable() { m_done = false; }

        private void Update()
        {
            if (m_done || m_tmpl == null) return;
            m_done = true;
            DamageSource src = FxFactory.SourceOf(gameObject);
            Vector2 c = transform.position;
            int n = m_count;
            if (m_coldRead)
            {
                GameObject hero = ModUtil.Hero();
                int pips = YsvRime.On(hero);
                n = Mathf.Min(4, 1 + pips);
                if (pips > 0 && hero != null && YsveldFx.PipFlash != null)
                    SystemPool.Spawn(YsveldFx.PipFlash, FloatNumber.OverHead(hero, 4f));
            }
            float jitter = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < n; i++)
            {
                float a = (jitter + i * 360f / n) * Mathf.Deg2Rad;
                Vector2 p = c + new Vector2(Mathf.Cos(a) * (n == 1 ? 0f : m_radius), Mathf.Sin(a) * (n == 1 ? 0f : m_radius) * 0.7f); // ring is flattened to hug the ground; a lone satellite sits at the centre
                FxFactory.SpawnOwned(m_tmpl, ModUtil.SafePoint(c, p, 6f), src);
            }
            if (m_centreDelay >= 0f) StartCoroutine(Centre(c, src));
        }

        private System.Collections.IEnumerator Centre(Vector2 c, DamageSource src)
        {
            yield return new WaitForSeconds(m_centreDelay);
            if (m_tmpl != null) FxFactory.SpawnOwned(m_tmpl, c, src);
        }
    }
}
