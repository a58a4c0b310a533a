/*
 * Infect adds or reuses the component on a host, caches its Health and starts or restarts a ten
 * second window with the stalk indicator shown. Update watches the host during the window. If the
 * host's Health reports death, Update spawns a shambler spawner at its position, once.
 */
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
    // an infection on a host for a while; if the host dies while infected it pops into a shambler
    public class Infected : MonoBehaviour {
        public const float Duration = 10.0f;

        float m_until;
        bool m_on;
        Health m_hp;
        DamageSource m_src;

        public static void Infect(GameObject who, DamageSource src) {
            if (who == null) return;
            var inf = who.GetComponent<Infected>() ?? who.AddComponent<Infected>();
            inf.m_hp = who.GetComponent<Health>();
            inf.m_src = src;
            inf.m_until = Time.time + Duration;
            inf.m_on = true;
            inf.enabled = true;
            ModInd.Set(who, SylveneFx.StalkInd, true, Duration);
        }

        void OnDisable() { m_on = false; }

        void Update() {
            if (!m_on) return;
            // After the window the infection lapses silently, and the indicator is left to its own
            // duration.
            if (Time.time > m_until) { m_on = false; return; }
            // A host without Health never pops; the infection only times out.
            if (m_hp != null && m_hp.IsAlive()) return;
            m_on = false;
            ModInd.Set(gameObject, SylveneFx.StalkInd, false);
            if (SylveneFx.ShamblerSpawner != null)
                FxFactory.SpawnOwned(SylveneFx.ShamblerSpawner, (Vector2)transform.position, m_src);
        }
    }
}
