/*
 * Grows a wax coat on the enemy in up to three layers by absorbing nearby wax puddles the hero
 * does not own. It loses one layer at a time to fire, either a fire effect within range or a fire
 * hit from the hero. Each layer changes the stance clips and adds to the fist's damage. The
 * topple's shadow length, lunge distance, hit slot and trail of puddles are all chosen by the
 * current layer count.
 */
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Wax accretes by wading: 0,1,2,3 layers, each a perk and a frame, never below its floor.</summary>
    public class ColossusAccrete : VhorrulBehaviour
    {
        public const int MaxLayers = 3;
        public const float FistPerLayer = 0.10f;   // 0 / 10 / 20 / 30 %
        public const float SoakRange = 10f;
        public const float MeltCooldown = 1f;      // at most one melt per second
        public static exSpriteAnimClip[] Idles = new exSpriteAnimClip[4], Runs = new exSpriteAnimClip[4];
        public static int[] ToppleSlots = new int[0];
        private int m_layers;
        private float m_melt;                      // melt cooldown
        private float m_t;

        public int Layers { get { return m_layers; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_layers = 0;
            m_melt = 0f;
        }

        private void Update()
        {
            if (!Alive) return;
            m_melt -= Time.deltaTime;
            m_t -= Time.deltaTime;
            if (m_t > 0f) return;
            m_t = 0.1f;
            // Melting is checked before soaking and shares the one-second cooldown with OnHeroHit,
            // so fire beside wax costs a layer rather than adding one.
            if (m_layers > 0 && m_melt <= 0f && FireNear(SoakRange) != null) { MeltOne(); return; }
            if (m_layers >= MaxLayers || InAttack) return;
            var puddle = Registered<WaxPuddleFx>.Nearest(Me, SoakRange, p => !p.heroOwned);
            if (puddle == null) return;
            // The puddle leaves the registry before it is despawned, so later Nearest calls over
            // All no longer find it.
            Registered<WaxPuddleFx>.All.Remove(puddle);
            SystemPool.Despawn(puddle.gameObject);
            SetLayers(m_layers + 1);
        }

        private void SetLayers(int n)
        {
            m_layers = Mathf.Clamp(n, 0, MaxLayers);
            // Layer 0 uses no stance clips, so only slots 1 to 3 of Idles and Runs are ever read.
            SetStance(m_layers > 0 ? Idles[m_layers] : null, m_layers > 0 ? Runs[m_layers] : null);
        }

        private void MeltOne()
        {
            m_melt = MeltCooldown;
            SetLayers(m_layers - 1);
            if (VhorrulFx.BurningPool != null)
                FxFactory.SpawnOwned(VhorrulFx.BurningPool, Me, Own, 0f);
        }

        // ---------------- attacks ----------------

        /// <summary>The topple's shadow, one length per layer.</summary>
        public void VhToppleShadow()
        {
            if (VhorrulFx.ToppleShadow == null) return;
            var shadow = FxFactory.SpawnOwned(VhorrulFx.ToppleShadow, Me + new Vector2(0f, 1f),
                                              Own, AngleOf(Face));
            var a = shadow != null ? shadow.GetComponent<exSpriteAnimation>() : null;
            var c = m_layers < VhorrulFx.ShadowLengths.Length ? VhorrulFx.ShadowLengths[m_layers] : null;
            if (a != null && c != null) { if (a.GetAnimation(c.name) == null) a.AddAnimation(c); a.Play(c.name); }
        }

        public void VhToppleLand()
        {
            if (!Alive) return;
            // Example: two layers give reach 48; the enemy moves 34 ahead through SafePoint, then
            // puddles drop at -34 and -22 behind its new spot, back along its path. With no layers
            // the only puddle is at -14.
            float reach = 28f + SoakRange * m_layers;
            var dir = Face;
            if (m_layers < ToppleSlots.Length) Attack(ToppleSlots[m_layers]);
            ModUtil.Teleport(gameObject, ModUtil.SafePoint(Me, Me + dir * (reach - 14f), 6f));
            AddStatus(VhorrulFx.Prone, "vhprone");
            if (VhorrulFx.WaxPuddle == null) return;
            for (float x = -reach + 14f; x <= -12f; x += 12f)
                FxFactory.SpawnOwned(VhorrulFx.WaxPuddle, Me + dir * x, Own, 0f);
        }

        public override void OnHitHero(DamageInfo d)
        {
            if (From(d, VhorrulFx.ColossusFist))
                d.m_amount += FistPerLayer * m_layers;
        }

        public override void OnHeroHit(DamageInfo d)
        {
            if (m_layers > 0 && m_melt <= 0f && IsFire(d)) MeltOne();
        }
    }
}
