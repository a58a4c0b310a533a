/*
 * Every 0.2 seconds it checks whether HeroHealth is below 0.5. On a change it scales speed by 1.25
 * and attaches a ring to the hero, or undoes both. While watching, the rake attack's status chance
 * is 1; otherwise it is 0.3. The plummet calls go up, down, then land. Up marks a spot at most 160
 * units away, makes the unit invincible and shows a shadow. Down teleports to the mark, and land
 * ends the invincibility, which a 1.2 second timer also ends.
 */
namespace CrawlFurther.Content.Gods.Ossivar
{
    using CrawlFurther.Monsters;
    using CrawlFurther.Util;
    using UnityEngine;

    public class VultureWatch : OssBehaviour
    {
        public const float Faster = 1.25f;
        public const float Below = 0.5f;
        public const float Reach = 160f;

        bool m_watch;
        GameObject m_ring;
        Vector2 m_mark;
        float m_check;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_watch = false;
            m_check = 0f;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            DropRing();
            // Ends the invincibility if the unit is disabled mid-plummet.
            if (Hp != null) { Hp.StopInvincibility("ossplummet"); }
        }

        void DropRing()
        {
            GameObject hero = Hero;
            if (m_ring != null)
            {
                // The ring is detached from the hero before it goes back to the pool.
                if (hero != null) { ModAttach.Drop(m_ring, hero); }
                if (m_ring.activeInHierarchy) { SystemPool.Despawn(m_ring); }
            }
            m_ring = null;
        }

        void Update()
        {
            m_check -= Time.deltaTime;
            if (m_check > 0f) { return; }
            m_check = 0.2f;
            // With no hero or a dead unit, the watch turns off.
            bool on = Alive && Hero != null && HeroHealth < Below;
            if (on == m_watch) { return; }
            m_watch = on;
            SpeedScale(on ? Faster : 1f);
            if (on && OssivarFx.WatchRing != null)
            {
                m_ring = ModAttach.Spawn(OssivarFx.WatchRing, Hero, Vector2.zero, -0.05f, true);
            }
            else { DropRing(); }
        }

        public override void OnAttackSpawned(GameObject fx, GameObject template)
        {
            if (template != OssivarFx.VultureRake) { return; }
            DamageEffect dmg = fx.GetComponent<DamageEffect>();
            if (dmg != null) { R.Set(dmg, "m_statusChance", m_watch ? 1f : 0.3f); }
        }

        public void OssPlummetUp()
        {
            if (!Alive) { return; }
            Vector2 offset = HeroPos - Me;
            // Without a hero the mark is 60 units straight ahead.
            if (Hero == null) { offset = Face * 60f; }
            // Example: a hero 200 away is clamped to 160 units along the same direction.
            if (offset.sqrMagnitude > Reach * Reach) { offset = offset.normalized * Reach; }
            m_mark = ModUtil.SafePoint(Me, Me + offset);
            if (Hp != null) { Hp.StartInvincibility("ossplummet"); }
            if (OssivarFx.DiveShadow != null) { SystemPool.Spawn(OssivarFx.DiveShadow, m_mark); }
            // The timer ends the invincibility even if the land call never comes.
            StartCoroutine(Safety());
        }

        public void OssPlummetDown()
        {
            // Uses the mark from the latest up call.
            if (Alive) { ModUtil.Teleport(gameObject, m_mark); }
        }

        public void OssPlummetLand()
        {
            if (Hp != null) { Hp.StopInvincibility("ossplummet"); }
        }

        System.Collections.IEnumerator Safety()
        {
            yield return new WaitForSeconds(1.2f);
            if (Hp != null) { Hp.StopInvincibility("ossplummet"); }
        }
    }
}
