/*
 * Tracks held rods, starting at two. While under three, every 0.1 seconds it picks up the nearest
 * rod node within 11 units that is over half a second old, removing it and updating the stance for
 * the new count. Each held rod adds 0.15 to the smash attack's damage. KrnVolley throws every held
 * rod in a ring around the hero and empties the count; with none held it spawns one volley in
 * front instead.
 */
namespace CrawlFurther.Content.Gods.Kaurn
{
    using CrawlFurther.Monsters;
    using CrawlFurther.Util;
    using UnityEngine;

    public class ForgemasterCollector : KaurnBehaviour
    {
        public const int MaxRods = 3;
        public const int StartRods = 2;
        public const float Reach = 11f;
        public const float Bonus = 0.15f;
        public const float Swing = 1.3f;
        public const float Ring = 22f;

        /// <summary>
        /// Indexed by rod count, 0 to 3, hence four entries.
        /// </summary>
        public static readonly exSpriteAnimClip[] RodIdle = new exSpriteAnimClip[4];
        public static readonly exSpriteAnimClip[] RodRun = new exSpriteAnimClip[4];

        int m_rods;
        float m_scan;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_rods = StartRods;
            m_scan = 0f;
        }

        void Show() { SetStance(RodIdle[m_rods], RodRun[m_rods]); }

        void Update()
        {
            m_scan -= Time.deltaTime;
            // Scanning stops at full capacity or death, and otherwise runs only every 0.1 seconds.
            if (m_scan > 0f || m_rods >= MaxRods || !Alive) { return; }
            m_scan = 0.1f;
            KrnNode rod = Registered<KrnNode>.Nearest(Me, Reach,
                n => n.IsRod && Time.time - n.born > 0.5f);
            if (rod == null) { return; }
            rod.Remove();
            m_rods++;
            // The pickup calls Unit.Pop before refreshing the stance.
            Unit.Pop();
            Show();
        }

        public override void OnAttackSpawned(GameObject fx, GameObject template)
        {
            if (template == KaurnFx.MasterSmash)
            {
                // Example: 2 rods give 1.3 + 0.3 = 1.6; 3 rods give 1.75.
                FxFactory.SetDamage(fx, Swing + Bonus * m_rods);
            }
        }

        public void KrnVolley()
        {
            if (m_rods == 0)
            {
                if (KaurnFx.RodVolley != null) { FxFactory.SpawnOwned(KaurnFx.RodVolley, Me + Face * 9f, Own, 0f); }
                return;
            }
            Vector2 at = HeroPos;
            // A random start angle with even spacing: with 3 rods, 120 degrees apart.
            float offset = Random.Range(0f, 360f);
            for (int i = 0; i < m_rods; i++)
            {
                float angle = (offset + i * 360f / m_rods) * Mathf.Deg2Rad;
                // The ring has radius 22, squashed vertically by 0.6, and each spot passes through
                // SafePoint from the hero's position.
                Vector2 spot = ModUtil.SafePoint(at, at + new Vector2(Mathf.Cos(angle),
                    Mathf.Sin(angle) * 0.6f) * Ring);
                GameObject go = KaurnFx.ThrownRod != null
                    ? FxFactory.SpawnOwned(KaurnFx.ThrownRod, Me + new Vector2(-3f * Side, 30f), Own, 0f) : null;
                KrnLobFx lob = go != null ? go.GetComponent<KrnLobFx>() : null;
                // A rod with no lob component is skipped, yet the count still drops to zero after
                // the loop.
                if (lob == null) { continue; }
                lob.target = spot;
                lob.land = KaurnFx.RodLand;
                lob.land2 = KaurnFx.RodVolley;
                // Landings are staggered by 0.06 seconds: 0.5, 0.56, 0.62.
                lob.time = 0.5f + i * 0.06f;
            }
            m_rods = 0;
            Show();
        }
    }
}
