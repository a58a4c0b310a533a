/*
 * Three pooled effect components from Jinx's fight. JinxPotFx counts down a bound time, then
 * spawns a burst, reports to its RollerPot through PotPaid and despawns; Bust breaks it without
 * reporting. JinxStrung is attached by PuppeteerStrings, stays held until its time runs out or the
 * holder dies or is disabled, and the hero-hit patch reads Held to scale damage by DamageTaken.
 * JinxTrapFx waits ArmTime, snaps once when the hero enters its box, and keeps a static live list
 * so Count can report active traps.
 */
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Jinx
{
    /// <summary>
    /// A pot bound to a <c>RollerPot</c>: when its time runs out it bursts and pays its owner.
    /// </summary>
    public class JinxPotFx : MonoBehaviour
    {
        RollerPot m_owner;
        float m_left;

        /// <summary>
        /// Until Bind runs, m_owner is null and Update does nothing, so the pot never bursts
        /// unbound.
        /// </summary>
        public void Bind(RollerPot owner, float seconds)
        {
            m_owner = owner;
            m_left = seconds;
        }

        void OnDisable()
        {
            m_owner = null;
        }

        void Update()
        {
            if (m_owner == null) return;
            m_left -= Time.deltaTime;
            if (m_left > 0f) return;
            // The owner is copied and cleared before paying, so this pot pays at most once.
            var owner = m_owner;
            m_owner = null;
            if (JinxFx.PotBurst != null) SystemPool.Spawn(JinxFx.PotBurst, transform.position);
            owner.PotPaid(this);
            SystemPool.Despawn(gameObject);
        }

        /// <summary>Break the pot without paying anyone.</summary>
        public void Bust()
        {
            m_owner = null;
            // When inactive or during a deload, only the owner link is cut, and nothing is spawned
            // or despawned.
            if (!gameObject.activeInHierarchy || SystemMain.GetDeloadInProgress()) return;
            if (JinxFx.PotBust != null) SystemPool.Spawn(JinxFx.PotBust, transform.position);
            SystemPool.Despawn(gameObject);
        }
    }

    /// <summary>
    /// Marks a creature held by <see cref="PuppeteerStrings"/>; shows the strung indicator while held.
    /// </summary>
    public class JinxStrung : MonoBehaviour
    {
        public const float DamageTaken = 0.7f;

        PuppeteerStrings m_holder;
        float m_until;
        bool m_shown;

        /// <summary>
        /// Expiry is checked on every read rather than by a timer: held at time 10 for 6s stays
        /// held until 16.
        /// </summary>
        public bool Held => m_holder != null && m_holder.Alive && m_holder.isActiveAndEnabled
            && Time.time < m_until;

        /// <summary>
        /// A null Holder lets PuppeteerStrings.LateUpdate drop this entry from its list.
        /// </summary>
        public PuppeteerStrings Holder => Held ? m_holder : null;

        public void Hold(PuppeteerStrings holder, float seconds)
        {
            m_holder = holder;
            m_until = Time.time + seconds;
            Show(true);
        }

        void Show(bool on)
        {
            if (on == m_shown) return;
            m_shown = on;
            if (JinxFx.Strung != null) ModInd.Set(gameObject, JinxFx.Strung, on, 0f);
        }

        void Update()
        {
            // The indicator is hidden only once, on the first frame after the hold lapses.
            if (m_shown && !Held)
            {
                Show(false);
                m_holder = null;
            }
        }

        void OnDisable()
        {
            m_holder = null;
            m_shown = false;
        }
    }

    /// <summary>
    /// A trap that arms after a moment and snaps when the hero comes within its box.
    /// </summary>
    public class JinxTrapFx : MonoBehaviour
    {
        public const float ArmTime = 0.3f;
        public const float ReachX = 8f;
        public const float ReachY = 5f;

        /// <summary>
        /// Shared by all traps; Count prunes destroyed or disabled entries before counting.
        /// </summary>
        static readonly List<JinxTrapFx> s_live = new List<JinxTrapFx>();

        float m_t;
        bool m_done;

        /// <summary>How many traps are live right now.</summary>
        public static int Count()
        {
            s_live.RemoveAll(x => x == null || !x.isActiveAndEnabled);
            return s_live.Count;
        }

        public void Arm()
        {
            m_t = 0f;
            m_done = false;
        }

        /// <summary>
        /// A pooled trap spawned again re-arms here, so it waits ArmTime once more.
        /// </summary>
        void OnEnable()
        {
            Arm();
            if (!s_live.Contains(this)) s_live.Add(this);
        }

        void OnDisable()
        {
            s_live.Remove(this);
        }

        void Update()
        {
            if (m_done) return;
            m_t += Time.deltaTime;
            if (m_t < ArmTime) return;
            var hero = ModUtil.Hero();
            if (hero == null) return;
            var off = (Vector2)hero.transform.position - (Vector2)transform.position;
            // The box is axis-aligned: an offset of (6, -4) snaps, (9, 0) does not.
            if (Mathf.Abs(off.x) > ReachX || Mathf.Abs(off.y) > ReachY) return;
            m_done = true;
            if (JinxFx.TrapSnap != null)
                FxFactory.SpawnOwned(JinxFx.TrapSnap, (Vector2)transform.position,
                    FxFactory.SourceOf(gameObject), 0f);
            SystemPool.Despawn(gameObject);
        }
    }
}
