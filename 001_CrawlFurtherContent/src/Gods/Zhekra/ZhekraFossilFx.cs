/*
 * Cracks armed fossils when their object is disabled, except during a deload. An empty brood
 * spawns the empty-crack effect. Otherwise it spawns the brood-crack effect plus one free larva
 * per brood count around the spot. ZhkGrace, a single DontDestroyOnLoad object made on first use,
 * then waits 0.5 s and protects larvae within 16 for 4 s.
 */
using System.Collections;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Zhekra
{
    /// <summary>An armed fossil cracks when it goes away, releasing its
    /// brood of larvae, which then get a short grace window.</summary>
    public class ZhkFossilFx : MonoBehaviour
    {
        public const float LarvaGrace = 4f;

        private int m_brood;
        private bool m_armed;
        private DamageSource m_src;

        /// <summary>
        /// Clearing m_src means that arming after Start leaves OnDisable to look the source up
        /// again.
        /// </summary>
        public void Arm(int brood) { m_brood = brood; m_armed = true; m_src = null; }

        private void Start() { m_src = FxFactory.SourceOf(gameObject); }

        private void OnDisable()
        {
            if (!m_armed || SystemMain.GetDeloadInProgress()) return;
            // Disarming first keeps a second disable from releasing the brood again.
            m_armed = false;
            Vector2 at = transform.position;
            DamageSource src = m_src ?? FxFactory.SourceOf(gameObject);
            if (m_brood <= 0)
            {
                if (ZhekraFx.CrackEmpty != null)
                    FxFactory.SpawnOwned(ZhekraFx.CrackEmpty, at, src, 0f);
                return;
            }
            if (ZhekraFx.CrackBrood != null)
                SystemPool.Spawn(ZhekraFx.CrackBrood, (Vector3)at);
            for (int i = 0; i < m_brood; i++)
            {
                if (ZhekraFx.LarvaFree == null) break;
                // Larvae sit 6 from the centre at 30, 150 and 270 degrees; a brood above three
                // repeats those angles, since i = 3 gives 390.
                Vector2 d = (Vector2)(Quaternion.Euler(0f, 0f, i * 120f + 30f) * Vector2.right) * 6f;
                FxFactory.SpawnOwned(ZhekraFx.LarvaFree, ModUtil.SafePoint(at, at + d, 6f), src, 0f);
            }
            ZhkGrace.After(at, 0.5f);
        }
    }

    /// <summary>A free-standing coroutine host that outlives the body.</summary>
    public class ZhkGrace : MonoBehaviour
    {
        public static void After(Vector2 at, float delay)
        {
            // The runner is created once and reused, so grace windows keep running after the
            // fossil is gone.
            if (s_runner == null)
            {
                GameObject go = new GameObject("ModZhkGrace");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_runner = go.AddComponent<ZhkGrace>();
            }
            s_runner.StartCoroutine(s_runner.Run(at, delay));
        }
        private static ZhkGrace s_runner;

        private IEnumerator Run(Vector2 at, float delay)
        {
            yield return new WaitForSeconds(delay);
            ZhkLarvaLife.ProtectAround(at, 16f, ZhkFossilFx.LarvaGrace);
        }
    }
}
