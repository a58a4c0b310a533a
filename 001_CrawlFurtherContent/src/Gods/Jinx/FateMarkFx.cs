using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Jinx
{
    // Jinx's mark effect for Fan of Fate: for half a second it tracks the
    // hero, then at Delay it shows the tarot card of its fate and lands the
    // matching effect — a three-knife rain, a confetti cluster, or the Star
    // heal around the thrower.
    public class FateMarkFx : MonoBehaviour
    {
        public const float Delay = 0.92f;
        public const float TrackTime = 0.5f;

        private float m_t;
        private bool m_done;
        private int m_fate = -1;

        public void Arm()
        {
            m_t = 0f;
            m_done = false;
            m_fate = -1;
        }

        // Fixes the fate instead of rolling it when the mark lands.
        public void Seal(int fate)
        {
            m_fate = fate;
        }

        private void OnEnable()
        {
            Arm();
        }

        private void Update()
        {
            if (m_done) return;
            m_t += Time.deltaTime;

            if (m_t < TrackTime)
            {
                GameObject hero = ModUtil.Hero();
                if (hero != null)
                {
                    Vector2 p = Vector2.MoveTowards(transform.position, hero.transform.position, 120f * Time.deltaTime);
                    transform.position = new Vector3(p.x, p.y, transform.position.z);
                }
                return;
            }

            if (m_t < Delay) return;
            m_done = true;

            Vector2 sealPos = transform.position;
            DamageSource src = FxFactory.SourceOf(gameObject);
            int fate = m_fate >= 0 ? m_fate : Random.Range(0, 3);
            if (JinxFx.Tarot != null && JinxFx.Tarot[fate] != null)
                SystemPool.Spawn(JinxFx.Tarot[fate], sealPos + new Vector2(0f, 4f));

            switch (fate)
            {
                case 0:
                    // the three-knife rain
                    if (JinxFx.KnifeRain != null)
                    {
                        Vector2[] off = { Vector2.zero, new Vector2(-9f, 3f), new Vector2(9f, -3f) };
                        for (int i = 0; i < 3; i++)
                            FxFactory.SpawnOwned(JinxFx.KnifeRain, ModUtil.SafePoint(sealPos, sealPos + off[i], 2f), src, 0f);
                    }
                    break;
                case 1:
                    // the confetti (try-your-luck) cluster
                    if (JinxFx.ConfettiPop != null)
                    {
                        Vector2[] off = { Vector2.zero, new Vector2(-12f, 0f), new Vector2(12f, 0f) };
                        for (int i = 0; i < 3; i++)
                            FxFactory.SpawnOwned(JinxFx.ConfettiPop, ModUtil.SafePoint(sealPos, sealPos + off[i], 2f), src, 0f);
                    }
                    break;
                default:
                    Star(src);
                    break;
            }
        }

        // The Star: the thrower heals a full point, other living players
        // within 60u of the thrower half a point. The hero and ghosts are
        // skipped.
        private static void Star(DamageSource src)
        {
            GameObject thrower = src != null ? src.m_sourceOwner : null;
            if (thrower == null) return;
            Vector2 throwerPos = thrower.transform.position;
            Player[] players = Object.FindObjectsOfType<Player>();
            for (int i = 0; i < players.Length; i++)
            {
                Player p = players[i];
                if (p == null || p.gameObject == ModUtil.Hero() || ModUtil.IsGhost(p)) continue;
                Health ph = p.GetComponent<Health>();
                if (ph == null || !ph.IsAlive()) continue;
                bool caster = p.gameObject == thrower;
                if (!caster && ((Vector2)p.transform.position - throwerPos).sqrMagnitude > 60f * 60f) continue;
                ph.Heal(caster ? 1f : 0.5f);
                ModInd.Heal(p.gameObject);
            }
        }
    }
}
