/*
 * LoomSpool shows a visible spool that winds up to three times; when full it switches to basic 1,
 * and spawning PinLash unwinds it. YsvPinFx pins the hero through YsvRime when its attack makes
 * contact with her. MatronWrap listens to YsvRime.Pinned: a pin within Reach wraps the hero,
 * sticks her to the floor after a delay, and charges the matron. The charge lasts Charge seconds,
 * or ends sooner when DoubleImpale is spawned or the matron dies.
 */
using System.Collections;
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    /// <summary>Winds up to three times at the spool end; the pin lash unwinds it.</summary>
    public class LoomSpool : YsveldBehaviour
    {
        public const int Full = 3;

        static readonly Vector2 Spool = new Vector2(14f, 21f);

        public static GameObject PinLash;

        /// <summary>
        /// Wind stage reached, from 0 to Full; m_show is the spawned visual for the current stage.
        /// </summary>
        int m_wound;
        GameObject m_show;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_wound = 0;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Hide();
        }

        /// <summary>
        /// The spool sits 14 units ahead along Side and 21 units up.
        /// </summary>
        public Vector2 SpoolPoint { get { return Me + new Vector2(Spool.x * Side, Spool.y); } }
        public void Wind()
        {
            if (m_wound >= Full) return;
            m_wound++;
            Hide();
            // Stage n shows SpoolShow[n - 1], replacing the previous stage's visual.
            GameObject show = YsveldFx.SpoolShow[m_wound - 1];
            if (show != null) m_show = SystemPool.Spawn(show, SpoolPoint);
            if (m_wound >= Full) NextBasic(1);
        }

        void Hide()
        {
            if (m_show != null) { SystemPool.Despawn(m_show); m_show = null; }
        }

        public override void OnAttackSpawned(GameObject fx, GameObject template)
        {
            if (template != PinLash) return;
            m_wound = 0;
            Hide();
            NextBasic(0);
        }

        void LateUpdate()
        {
            if (m_show == null) return;
            if (!Alive || !m_show.activeInHierarchy) { Hide(); return; }
            Vector2 at = SpoolPoint;
            // Follows the monster each frame, placed 0.05 below the monster's z.
            m_show.transform.position = new Vector3(at.x, at.y, transform.position.z - 0.05f);
        }
    }

    /// <summary>Pins the hero when the attack makes contact with her.</summary>
    public class YsvPinFx : MonoBehaviour
    {
        void MsgOnAttackContact(DamageInfo d)
        {
            GameObject hero = ModUtil.Hero();
            // Only contact with the current hero pins; contact with anything else is ignored.
            if (d == null || hero == null || d.m_victim != hero) return;
            YsvRime.Of(hero).Pin(d.m_source);
        }
    }

    /// <summary>Wraps a pinned hero nearby, sticks her to the floor, and charges until the double impale.</summary>
    public class MatronWrap : YsveldBehaviour
    {
        public const float Reach = 60f;
        public const float PinTime = 1.2f;
        public const float Charge = 6f;

        public static exSpriteAnimClip WrapIdle, WrapRun;
        public static GameObject DoubleImpale;

        float m_charged;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_charged = 0f;
            YsvRime.Pinned += OnPinned;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            YsvRime.Pinned -= OnPinned;
        }

        void OnPinned(GameObject hero, DamageSource src)
        {
            // A pin farther away than Reach (3600 when squared) is ignored.
            if (!Alive || hero == null || ((Vector2)hero.transform.position - Me).sqrMagnitude > Reach * Reach) return;
            GameObject wrap = YsveldFx.Wrap != null
                ? ModAttach.Spawn(YsveldFx.Wrap, hero, Vector2.zero, 0.03f) : null;
            // A new pin restarts the charge at Charge seconds, even while one is already running.
            StartCoroutine(Wrapped(hero, wrap));
            m_charged = Charge;
            SetStance(WrapIdle, WrapRun);
            NextBasic(1);
        }

        IEnumerator Wrapped(GameObject hero, GameObject wrap)
        {
            yield return new WaitForSeconds(0.4f);        // The thread lands before she is caught.
            Player player = hero != null ? hero.GetComponent<Player>() : null;
            Status stuck = FxFactory.GetStatus("StatusStuckToFloor");
            if (player != null && stuck != null) player.AddStatus(stuck, Own, "modysvwrap");
            // PinTime is 1.2 seconds in total, so the wrap visual stays on for 0.8 seconds after
            // the status is added.
            yield return new WaitForSeconds(PinTime - 0.4f);
            if (wrap != null) ModAttach.Drop(wrap, hero);
        }

        public override void OnAttackSpawned(GameObject fx, GameObject template)
        {
            if (template != DoubleImpale) return;
            m_charged = 0f;
            Unwrap();
        }

        void Unwrap()
        {
            SetStance(null, null);
            NextBasic(0);
        }

        void Update()
        {
            if (m_charged <= 0f) return;
            m_charged -= Time.deltaTime;
            // Death also ends the charge, on the next frame.
            if (m_charged <= 0f || !Alive) { m_charged = 0f; Unwrap(); }
        }
    }
}
