using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    /// <summary>
    /// Diver of Bel-Mora: when its hook lands clear of the hero and far enough
    /// off, it bites in as an anchor and the diver hauls itself along the
    /// chain, shouldering whatever it passes.
    /// </summary>
    public class DiverAnchor : BelBehaviour
    {
        public const float Stay = 3f, Speed = 120f, Arrive = 10f;
        public static exSpriteAnimClip HaulClip;

        GameObject m_hook, m_anchor;
        Vector2 m_hookAt, m_anchorAt;
        float m_haulLeft, m_hit;
        public const float HitEvery = 0.3f;
        readonly BelLine m_chain = new BelLine();

        protected override void OnEnable()
        {
            base.OnEnable();
            m_hook = null;
            m_anchor = null;
            m_haulLeft = 0f;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EndHaul();
        }

        public override void OnAttackSpawned(GameObject fx, GameObject template)
        {
            if (template == BelMoraFx.Hook)
            {
                m_hook = fx;
                m_hookAt = fx.transform.position;
            }
        }

        void Update()
        {
            if (!Alive)
            {
                EndHaul();
                return;
            }

            // The chain is out already while the hook is still on its way to the
            // hero, so it has to be laid from where the hook is once there is one.
            if (m_hook != null)
            {
                if (m_hook.activeInHierarchy)
                {
                    m_hookAt = m_hook.transform.position;
                    m_chain.Lay(BelMoraFx.ChainLink, Me + new Vector2(0f, Arrive), m_hookAt, 3f, false, 0f);
                }
                else
                {
                    m_hook = null;
                    m_chain.Clear();
                    Landed();
                }
            }

            if (m_haulLeft <= 0f)
            {
                return;
            }
            m_haulLeft -= Time.deltaTime;
            Vector2 to = m_anchorAt - Me;
            if (m_haulLeft <= 0f || to.sqrMagnitude < 100f || (m_anchor != null && !m_anchor.activeInHierarchy))
            {
                EndHaul();
                return;
            }
            Vector2 step = to.normalized * Mathf.Min(Speed * Time.deltaTime, to.magnitude);
            if (!ModUtil.Clear(Me, Me + step * 2f))
            {
                EndHaul();
                return;
            }
            ModUtil.Teleport(gameObject, Me + step);
            Monster.Face(m_anchorAt);
            m_chain.Lay(BelMoraFx.ChainLink, Me + new Vector2(0f, Arrive), m_anchorAt + new Vector2(0f, 4f), 3f, false, 0f);

            m_hit -= Time.deltaTime;
            if (m_hit <= 0f && BelMoraFx.AnchorShoulder != null)
            {
                m_hit = HitEvery;
                FxFactory.SpawnOwned(BelMoraFx.AnchorShoulder, Me + to.normalized * 8f, Own, 0f);
            }
        }

        void Landed()
        {
            GameObject hero = ModUtil.Hero();
            // A hook that comes down on the hero does not anchor.
            if (hero != null && ((Vector2)hero.transform.position - m_hookAt).sqrMagnitude < 256f)
            {
                return;
            }
            if (BelMoraFx.AnchorBite == null || (m_hookAt - Me).sqrMagnitude < 900f)
            {
                return;
            }
            m_anchorAt = m_hookAt;
            m_anchor = FxFactory.SpawnOwned(BelMoraFx.AnchorBite, m_anchorAt, Own, 0f);
            m_haulLeft = Stay;
            m_hit = 0f;
            Hold(HaulClip, Stay);
        }

        void EndHaul()
        {
            if (m_haulLeft > 0f && Body != null && Alive)
            {
                Body.Stun(0f, true);
            }
            m_haulLeft = 0f;
            m_chain.Clear();
            if (m_anchor != null && m_anchor.activeInHierarchy && !SystemMain.GetDeloadInProgress())
            {
                SystemPool.Despawn(m_anchor);
            }
            m_anchor = null;
        }
    }
}
