using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Weapons
{
    // =================================================================
    //  Signature effects
    //
    //  Every effect is a component on a spawned damage effect.  It is set
    //  up when the effect receives its spawner (MsgSetSpawner) and acts
    //  on its own swing only.
    // =================================================================

    // ------------------------------------------------------------------
    // Gravehook - Grudgestone marker
    // ------------------------------------------------------------------

    /// <summary>
    /// A slow drifting marker.  It curves toward the wielder's live marker
    /// and, on striking it, hits it with its own damage and is spent.  It
    /// dies on the first wall it meets, leaving a puff behind it.
    /// </summary>
    public class WpnGrudgeFx : MonoBehaviour
    {
        public const float Window = 8f;
        public const float BaseDamage = 0.95f;
        public const float Speed = 230f;
        public const float Turn = 420f;
        public const float Seek = 170f;

        private float m_heading;
        private float m_speed;
        private bool m_init;
        private WeaponRuntime m_rt;

        public void Reset()
        {
            m_init = false;
            m_rt = null;
            m_speed = Speed;
        }

        private void MsgSetSpawner(DamageSource s)
        {
            Reset();
            m_rt = s != null ? WeaponRuntime.On(s.m_sourceOwnerPlayer) : null;
        }

        private void Update()
        {
            if (!m_init)
            {
                m_heading = WpnUtil.Angle(WpnUtil.Facing(transform));
                m_init = true;
            }

            Vector2 pos = transform.position;

            // Curve toward the wielder's live marker when it is close enough.
            GameObject mark = m_rt != null ? m_rt.grudge : null;
            if (mark != null && WpnUtil.Alive(mark))
            {
                Vector2 to = (Vector2)mark.transform.position - pos;
                if (to.sqrMagnitude < Seek * Seek)
                    m_heading = Mathf.MoveTowardsAngle(
                        m_heading, WpnUtil.Angle(to), Turn * Time.deltaTime);
            }
            // It slows as it goes, so a mark that misses still hangs there.
            m_speed = Mathf.Max(120f, m_speed - 140f * Time.deltaTime);

            Vector2 dir = new Vector2(
                Mathf.Cos(m_heading * Mathf.Deg2Rad),
                Mathf.Sin(m_heading * Mathf.Deg2Rad));

            if (!ModUtil.Clear(pos, pos + dir * Mathf.Max(5f, m_speed * Time.deltaTime)))
            {
                WpnUtil.Spawn(WeaponFx.ImpWall("Grudgestone"), pos + dir * 4f, null);
                SystemPool.Despawn(gameObject);
                return;
            }

            pos += dir * m_speed * Time.deltaTime;
            transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        }

        private void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_victim == null || m_rt == null
                || d.m_victim != m_rt.grudge || !WpnUtil.Alive(d.m_victim)) return;

            WpnUtil.Hit(d.m_victim, d.m_amount, d.m_direction, 0.3f, null);
            SystemPool.Despawn(gameObject);
        }
    }

    // ------------------------------------------------------------------
    // Midas - Gilded Coda
    // ------------------------------------------------------------------

    /// <summary>
    /// Damage grows with the wielder's gold.  A hit that leaves a character
    /// dead pays the wielder a couple of coins, once per victim per swing.
    /// </summary>
    public class WpnMidasFx : MonoBehaviour
    {
        public const float Base = 0.55f;
        public const float PerGold = 0.0045f;
        public const float MaxBonus = 0.9f;
        public const int KillGold = 2;

        // Victims already paid out for this swing.
        private readonly HashSet<GameObject> m_paid = new HashSet<GameObject>();

        private PlayerData m_pd;

        private int m_tier;          // 0 none, 1 modest, 2 heavy purse
        private bool m_tierShown;

        public void Reset()
        {
            m_paid.Clear();
            m_pd = null;
            m_tier = 0;
            m_tierShown = false;
        }

        private void MsgSetSpawner(DamageSource s)
        {
            m_paid.Clear();
            m_pd = s != null ? s.m_sourcePlayer : null;

            float gold = m_pd != null ? m_pd.Gold : 0f;
            float bonus = Mathf.Min(MaxBonus, gold * PerGold);
            DamageEffect e = GetComponent<DamageEffect>();
            WpnUtil.SetDamage(e, Base + bonus);

            // A heavier purse picks a stronger animation for the swing.
            m_tier = bonus >= 0.66f * MaxBonus ? 2 : bonus >= 0.33f * MaxBonus ? 1 : 0;
            m_tierShown = false;
        }

        private void Update()
        {
            if (m_tierShown) return;
            m_tierShown = true;

            exSpriteAnimClip clip = m_tier > 0 ? WeaponFx.MidasTiers[m_tier] : null;
            exSpriteAnimation anim = GetComponent<exSpriteAnimation>();
            if (clip != null && anim != null) anim.Play(clip);
        }

        private void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_victim == null || m_pd == null
                || WpnUtil.Alive(d.m_victim)) return;
            if (!m_paid.Add(d.m_victim)) return;
            if (d.m_victim.GetComponent<Player>() == null || m_pd.GameData == null) return;

            m_pd.GameData.OnGoldCollected(KillGold);
            WpnUtil.Spawn(WeaponFx.MidasGold,
                (Vector2)d.m_victim.transform.position + new Vector2(0f, 8f), null);
        }
    }

    // ------------------------------------------------------------------
    // Lance - charged thrust
    // ------------------------------------------------------------------

    /// <summary>
    /// A thrust that, when the wielder has a charge ready, spends it for more
    /// damage and knockback and shows a spark at the tip.
    /// </summary>
    public class WpnChargeFx : MonoBehaviour
    {
        public const float RunNeeded = 0.5f;
        public const float Grace = 0.3f;
        public const float Mult = 1.8f;
        public const float Knock = 2.6f;

        private bool m_charge;
        private bool m_shown;

        private void MsgSetSpawner(DamageSource s)
        {
            WeaponRuntime rt = s != null ? WeaponRuntime.On(s.m_sourceOwnerPlayer) : null;
            m_charge = rt != null && rt.ConsumeCharge();
            m_shown = false;

            DamageEffect e = GetComponent<DamageEffect>();
            WpnUtil.SetDamage(e, m_charge ? Mult : 1f);
            WpnUtil.SetKnock(e, m_charge ? Knock : 0.8f);
        }

        private void Update()
        {
            if (!m_charge || m_shown) return;
            m_shown = true;

            // The spark sits at the tip.
            Vector2 f = WpnUtil.Facing(transform);
            WpnUtil.Spawn(WeaponFx.LanceCharge,
                (Vector2)transform.position + f * 4f, null, WpnUtil.Angle(f));
        }
    }

    // ------------------------------------------------------------------
    // Lash - extended reach
    // ------------------------------------------------------------------

    /// <summary>
    /// Spawns the whip's tip effect once per swing, out along the facing
    /// direction past the reach of the plain whip.
    /// </summary>
    public class WpnLashFx : MonoBehaviour
    {
        public const float BodyDamage = 0.45f;
        public const float TipDamage = 1.2f;
        public const float BodyX = 19f;
        public const float TipX = 38f;

        private bool m_done;

        public void Reset() { m_done = false; }
        private void MsgSetSpawner(DamageSource s) { m_done = false; }

        private void Update()
        {
            if (m_done) return;
            m_done = true;

            Vector2 f = WpnUtil.Facing(transform);
            Vector2 at = (Vector2)transform.position;
            WpnUtil.Spawn(WeaponFx.LashTip, at + f * TipX,
                CrawlFurther.Monsters.FxFactory.SourceOf(gameObject), WpnUtil.Angle(f));
        }
    }

    // ------------------------------------------------------------------
    // Kunai - Shinobi hunt
    // ------------------------------------------------------------------

    /// <summary>
    /// A thrown star.  Whatever it hits is marked for a short while; a hunt
    /// slash that lands on a marked character in that time deals a bonus hit.
    /// The mark lives on the character, not on this effect.
    /// </summary>
    public class WpnKunaiFx : MonoBehaviour
    {
        private void MsgOnAttackContact(DamageInfo d)
        {
            if (d != null && d.m_victim != null) WpnHuntMark.Add(d.m_victim);
        }
    }

    /// <summary>
    /// The swing that reaps a marked character: it consumes the mark and
    /// lands an extra hit scaled from its own damage.
    /// </summary>
    public class WpnHuntSlashFx : MonoBehaviour
    {
        public const float Bonus = 0.7f;

        private void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_victim == null || d.m_source == null) return;
            if (!WpnHuntMark.Consume(d.m_victim)) return;

            WpnUtil.Spawn(WeaponFx.KunaiPop,
                (Vector2)d.m_victim.transform.position + new Vector2(0f, 8f), null);
            WpnUtil.Hit(d.m_victim, WpnUtil.Scaled(d.m_source.m_damageMod, Bonus),
                d.m_direction, 0.5f, null);
        }
    }

    /// <summary>
    /// A short-lived mark on a character; one per victim, consumed by the
    /// hunt slash.  Its visual follows the victim.
    /// </summary>
    public class WpnHuntMark : MonoBehaviour
    {
        public const float Duration = 3f;

        private float m_until;
        private GameObject m_fx;

        /// <summary>
        /// Marks a character.  The mark lives on the character, so any star
        /// can light it and any hunt slash can reap it.
        /// </summary>
        public static void Add(GameObject v)
        {
            // Only living characters can be marked.
            if (!WpnUtil.Alive(v) || v.GetComponent<Player>() == null) return;

            // One mark per victim at a time; a fresh hit opens the window again
            // from now.  The visual follows the victim, so one copy.
            WpnHuntMark m = v.GetComponent<WpnHuntMark>() ?? v.AddComponent<WpnHuntMark>();
            m.m_until = Time.time + WpnHuntMark.Duration;
            m.m_fx = WpnFollowFx.Refresh(m.m_fx, WeaponFx.KunaiMark, v,
                                         new Vector2(0f, 9f));
        }

        /// <summary>
        /// Whether `v` is marked right now; consuming the mark takes it away.
        /// </summary>
        public static bool Consume(GameObject v)
        {
            WpnHuntMark m = v.GetComponent<WpnHuntMark>();
            if (m == null || Time.time > m.m_until) return false;
            m.Clear();
            return true;
        }

        private void Update()
        {
            if (m_fx != null && Time.time > m_until) Clear();
        }

        private void Clear()
        {
            m_until = 0f;
            if (m_fx != null && m_fx.activeInHierarchy) SystemPool.Despawn(m_fx);
            m_fx = null;
        }

        private void OnDisable() { Clear(); }
    }
}
