using System.Collections;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    // Her bell rite. She throws a bell toward the hero; it lands as a tide pool with the bell standing in it.
    // Until she walks back and lifts it (or MaxBare runs out) she fights bare: other clips, faster, and taking
    // more from the hero's hits.
    public class BellCast : BelBehaviour
    {
        public static exSpriteAnimClip BareIdle, BareRun, BareSpecial, LiftClip;
        public const float Flight = 0.8f, BareSpeed = 1.3f, BareTaken = 1.4f, LiftTime = 2f, Reach = 22f;
        public const float FightFirst = 1.5f, MaxBare = 8f;   // bare this long before heading back; lifted regardless after MaxBare

        private bool m_bare, m_lifting, m_landed;
        private float m_bareFor;
        private Vector2 m_bellAt;
        private GameObject m_bell;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_bare = false;
            m_lifting = false;
            m_landed = false;
            m_bell = null;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            DropBell();
        }

        // She throws it toward the hero, to a safe point on the floor.
        public void BelCastBell()
        {
            if (!Alive || m_bare) return;
            Vector2 at = Util.ModUtil.SafePoint(Me, HeroPos, 8f);   // close on her, clear of walls
            m_bellAt = at;
            SetBare(true);
            StartCoroutine(Fly(at, Own));
        }

        private IEnumerator Fly(Vector2 at, DamageSource src)
        {
            if (BelMoraFx.BellShadow != null) SystemPool.Spawn(BelMoraFx.BellShadow, at);
            if (BelMoraFx.CastBellFly != null) SystemPool.Spawn(BelMoraFx.CastBellFly, at);
            yield return new WaitForSeconds(Flight);
            if (!Alive) yield break;
            if (BelMoraFx.CastBellLand != null) FxFactory.SpawnOwned(BelMoraFx.CastBellLand, at, src);
            BelTide.Well(at, src);
            yield return new WaitForSeconds(0.3f);
            if (!Alive || !m_bare) yield break;
            if (BelMoraFx.BellStand != null) m_bell = FxFactory.SpawnOwned(BelMoraFx.BellStand, at, src);
            m_landed = true;
        }

        private void SetBare(bool bare)
        {
            m_bare = bare;
            m_bareFor = 0f;
            m_landed = false;
            SetStance(bare ? BareIdle : null, bare ? BareRun : null);
            NextBasic(bare ? 1 : 0);
            SetSpecialClip(bare ? BareSpecial : null);
            SpeedScale(bare ? BareSpeed : 1f);
            if (!bare) Steer(null);
        }

        // While bare she takes 40% more from the hero's hits.
        public override float HeroHitScale(DamageInfo d) { return m_bare ? BareTaken : 1f; }

        private void Update()
        {
            if (!Alive || !m_bare || m_lifting) return;
            m_bareFor += Time.deltaTime;
            Vector2 to = m_bellAt - Me;
            if (m_landed && Mathf.Abs(to.y) < 10f && to.magnitude < Reach || m_bareFor > MaxBare)
            {
                StartCoroutine(Lift());
                return;
            }
            // Once the bell is down and she has fought a while, she makes for a spot 16 to her side of it.
            if (m_landed && m_bareFor > FightFirst && !PlayerDriven && !InAttack)
            {
                Vector2 g = m_bellAt + new Vector2(Me.x <= m_bellAt.x ? -16f : 16f, 0f) - Me;
                Steer(g.sqrMagnitude > 4f ? g.normalized : (Vector2?)null);
            }
        }

        private IEnumerator Lift()
        {
            m_lifting = true;
            Steer(null);
            Monster.Face(m_bellAt);
            DropBell();
            Hold(LiftClip, LiftTime);
            yield return new WaitForSeconds(LiftTime - 0.2f);
            m_lifting = false;
            if (!Alive) yield break;
            SetBare(false);
        }

        public void BelLiftToll()
        {
            if (Alive && BelMoraFx.LiftToll != null)
                FxFactory.SpawnOwned(BelMoraFx.LiftToll, Feet, Own);
        }

        private void DropBell()
        {
            if (m_bell != null && m_bell.activeInHierarchy && !SystemMain.GetDeloadInProgress())
                SystemPool.Despawn(m_bell);
            m_bell = null;
        }
    }
}
