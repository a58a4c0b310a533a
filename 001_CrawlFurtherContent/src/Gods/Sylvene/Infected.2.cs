/*
 * Marks an object so that, if it dies within Duration seconds of the latest Infect call, a
 * shambler spawner appears at its position, owned by the stored damage source. Infect adds or
 * refreshes the component and restarts the window and the indicator. Update ends the mark on
 * expiry, or on the first frame the object has no living Health.
 */
using CrawlFurther.Monsters;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CrawlFurther.Content.Gods.Sylvene
{
    public class Infected : MonoBehaviour
    {
        public const float Duration = 10f;
        private float m_until;
        private bool m_on;
        private Health m_hp;
        private DamageSource m_src;

        public static void Infect(GameObject who, DamageSource src)
        {
            if (who == null)
            {
                return;
            }
            Infected i = who.GetComponent<Infected>() ?? who.AddComponent<Infected>();
            i.m_hp = who.GetComponent<Health>();
            i.m_src = src;
            i.m_until = Time.time + Duration;
            i.m_on = true;
            i.enabled = true;
            ModInd.Set(who, SylveneFx.StalkInd, true, Duration);
        }

        private void OnDisable() { m_on = false; }

        private void Update()
        {
            if (!m_on)
            {
                return;
            }
            // Expiry only stops the checks and does not touch the indicator, which was set with
            // the same Duration.
            if (Time.time > m_until)
            {
                m_on = false;
                return;
            }
            // A missing Health is treated as dead, so such an object spawns on its first update.
            if (m_hp != null && m_hp.IsAlive())
            {
                return;
            }
            m_on = false;
            ModInd.Set(gameObject, SylveneFx.StalkInd, false, 0f);
            if (SylveneFx.ShamblerSpawner != null)
            {
                FxFactory.SpawnOwned(SylveneFx.ShamblerSpawner, transform.position, m_src, 0f);
            }
        }
    }
}
