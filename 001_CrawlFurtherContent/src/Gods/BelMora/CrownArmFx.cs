using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    /// <summary>
    /// A shed arm on the floor with the hero. Left alone it swims to brine,
    /// where it becomes an arm again; strike it and it dies. It also goes away
    /// after a while, or when its crown is gone.
    /// </summary>
    public class CrownArmFx : MonoBehaviour
    {
        public const float Speed = 25f, Life = 9f, Seek = 220f;

        public CrownRegrowth Owner;

        float m_age;
        bool m_done;

        public void Arm()
        {
            m_age = 0f;
            m_done = false;
            Owner = null;
        }

        void OnEnable()
        {
            m_age = 0f;
            m_done = false;
        }

        void Update()
        {
            if (m_done)
            {
                return;
            }
            m_age += Time.deltaTime;
            Vector2 me = transform.position;

            if (Owner == null || !Owner.Alive || m_age > Life)
            {
                End(BelMoraFx.ArmDie);
                return;
            }
            if (HeroStrikes.Near(me, 7f))
            {
                End(BelMoraFx.ArmDie);
                return;
            }
            if (BelWater.InBrine(me))
            {
                End(BelMoraFx.ArmGrow);
                Owner.ArmHome();
                return;
            }

            BelPool pool;
            if (!BelWater.Nearest(me, Seek, out pool))
            {
                return;
            }
            Vector2 toward = pool.Pos - me;
            Vector2 step = me + toward.normalized * Mathf.Min(Speed * Time.deltaTime, toward.magnitude);
            // Stop rather than step through a wall.
            if (!ModUtil.Clear(me, step))
            {
                return;
            }
            transform.position = new Vector3(step.x, step.y, transform.position.z);
            Vector3 s = transform.localScale;
            transform.localScale = new Vector3(toward.x < 0f ? -Mathf.Abs(s.x) : Mathf.Abs(s.x), s.y, s.z);
        }

        void End(GameObject fx)
        {
            m_done = true;
            if (fx != null)
            {
                SystemPool.Spawn(fx, transform.position);
            }
            SystemPool.Despawn(gameObject);
        }
    }
}
