using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    /// <summary>Snatch a nearby ward (or else a bone pile) and carry it over the arena, dropping it right by the hero.</summary>
    public class RocAirlift : OssBehaviour
    {
        public const float Grab = 40f;
        public const float Carry = 1.5f;
        public const float Fly = 110f;
        public const float Close = 10f;

        public static exSpriteAnimClip CarryClip;
        public static exSpriteAnimClip DropClip;

        private GameObject m_ally;
        private BonePileFx m_pile;
        private GameObject m_shadow;
        private float m_t;
        private float m_grabAt;
        private bool m_carrying;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_carrying = false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Let(false);
        }

        /// <summary>Grab trigger: snatch the nearest living ward within reach, else the nearest bone pile.</summary>
        public void OssGrab()
        {
            if (!Alive) return;

            Let(false);
            m_grabAt = Time.time;

            // 1. A ward is the preferred prize.
            float best = Grab * Grab;

            foreach (OssivarMonster o in FindObjectsOfType<OssivarMonster>())
            {
                if (o == null || o.gameObject == gameObject || !o.isActiveAndEnabled) continue;

                Health he = o.GetComponent<Health>();

                if (he == null || !he.IsAlive() || o.GetComponent<RocAirlift>() != null) continue;

                float d = ((Vector2)o.transform.position - Me).sqrMagnitude;

                if (d < best) { best = d; m_ally = o.gameObject; }
            }

            // 2. Nobody about: take a bone pile up by the talons and drop it by the hero
            if (m_ally == null)
            {
                m_pile = Registered<BonePileFx>.Nearest(Me, Grab, delegate (BonePileFx p) { return !p.Locked; });

                if (m_pile != null) m_pile.Locked = true; // others leave it alone until it's let go
            }

            if (m_ally != null)
            {
                Health h = m_ally.GetComponent<Health>();
                if (h != null) h.StartInvincibility("ossroc"); // carried, not targetable

                Player pl = m_ally.GetComponent<Player>();
                if (pl != null) pl.Stun(2f, true);
            }
        }

        /// <summary>Carry trigger: fly the prize over the arena.</summary>
        public void OssCarry()
        {
            if (!Alive || (m_ally == null && m_pile == null)) { SendMessage("AnimRun", SendMessageOptions.DontRequireReceiver); return; }

            m_carrying = true;
            m_t = 0f;
            Play(CarryClip);

            if (OssivarFx.DropShadow != null && Hero != null)
                m_shadow = ModAttach.Spawn(OssivarFx.DropShadow, Hero, Vector2.zero, -0.05f, true);
        }

        private void Update()
        {
            if (!m_carrying)
            {
                // Grab swing ended with nothing carried: stand down
                if ((m_ally != null || m_pile != null) && Time.time - m_grabAt > 2f) Let(false);

                return;
            }

            if (!Alive) { Let(false); return; }

            m_t += Time.deltaTime;

            Vector2 to = HeroPos - Me;

            if (to.sqrMagnitude > 1f)
            {
                Monster.FaceHero();
                Slide(to.normalized * Mathf.Min(to.magnitude, Fly * Time.deltaTime));
            }

            // The prize comes along just beneath the talons
            if (m_ally != null && m_ally.activeInHierarchy)
                ModUtil.Teleport(m_ally, Me + new Vector2(0f, -1f));
            else if (m_pile != null && m_pile.isActiveAndEnabled)
                m_pile.transform.position = new Vector3(Me.x, Me.y - 1f, m_pile.transform.position.z);

            if (to.magnitude < Close || m_t > Carry) Let(true);
        }

        /// <summary>Drop the carried prize safely beside the hero, or just let go where the roc is if `drop` is false (the stand-down).</summary>
        private void Let(bool drop)
        {
            if (!m_carrying && m_ally == null && m_pile == null) return;

            bool carried = m_carrying;
            m_carrying = false;

            if (m_shadow != null)
            {
                if (Hero != null) ModAttach.Drop(m_shadow, Hero);
                if (m_shadow.activeInHierarchy) SystemPool.Despawn(m_shadow);
                m_shadow = null;
            }

            Vector2 at = drop && Hero != null ? ModUtil.SafePoint(Me, HeroPos + new Vector2(Side * -4f, 0f), 4f) : Me;

            if (m_ally != null)
            {
                if (carried && m_ally.activeInHierarchy) ModUtil.Teleport(m_ally, at);

                Health h = m_ally.GetComponent<Health>();
                if (h != null) h.StopInvincibility("ossroc");

                ModMonster mm = m_ally.GetComponent<ModMonster>();
                if (drop && mm != null) mm.ModGainPlates(1); // a dropped ward gains a plate
            }

            if (m_pile != null)
            {
                m_pile.Locked = false;

                if (carried && m_pile.isActiveAndEnabled) m_pile.transform.position = new Vector3(at.x, at.y, m_pile.transform.position.z);
            }

            if (drop)
            {
                if (m_ally != null || m_pile != null)
                {
                    if (OssivarFx.RocDrop != null) FxFactory.SpawnOwned(OssivarFx.RocDrop, at, Own, 0f);
                    if (Alive) Play(DropClip);
                }
            }

            m_ally = null;
            m_pile = null;
        }

    }
}
