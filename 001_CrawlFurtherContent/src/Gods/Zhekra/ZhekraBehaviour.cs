/*
 * Provides the shared base for pack behaviours that drive a borrowed Player body. Awake caches the
 * body's components and its authored idle and run clips. OnEnable puts back the stance, the
 * special clip and the basic-attack index, and OnDisable stops coroutines and hands steering back.
 * A special-clip request made before the attack controller reports initialised is held in
 * m_pending and m_hasPending, and LateUpdate applies it once GetInitialised turns true; on that
 * edge LateUpdate also re-sends the basic-attack index. MsgOnAttackContact passes only hero
 * contacts to OnHeroContact, and a Harmony prefix on Health.Damage raises ModZhkMantis damage by
 * 40 percent against targets carrying ModZhkAcid.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Zhekra
{
    /// Common play of the pack: borrowed body control, the stance-swap
    /// choke point (never the animation arrays), steering, threat reading.
    public abstract class ZhkBehaviour : MonsterBehaviour
    {
        protected Player Body { get; private set; }
        protected Health Hp { get; private set; }
        protected PlayerMovement Move { get; private set; }
        protected exSpriteAnimation Anim { get; private set; }

        /// <summary>
        /// Stays null when there is no Player body, and every attack call below checks it before
        /// use.
        /// </summary>
        private Attacks m_attacks;
        /// <summary>
        /// m_idle and m_run hold the clips captured in Awake; SetStance falls back to them whenever
        /// it is passed null.
        /// </summary>
        private exSpriteAnimClip m_idle;
        private exSpriteAnimClip m_run;
        /// <summary>
        /// The authored special front clip, captured on the first SetSpecialClip call that finds an
        /// initialised controller.
        /// </summary>
        private exSpriteAnimClip m_special;
        /// <summary>
        /// The special attack data whose m_animationFront gets overwritten; OnEnable writes
        /// m_special back into it before dropping the reference.
        /// </summary>
        private AttackData m_specialData;
        /// <summary>
        /// True only while Steer has set an input override, so Steer(null) calls ResetInputOverride
        /// at most once per override.
        /// </summary>
        private bool m_override;

        protected override void Awake()
        {
            base.Awake();
            Body = GetComponent<Player>();
            Hp = GetComponent<Health>();
            Move = GetComponent<PlayerMovement>();
            Anim = GetComponent<exSpriteAnimation>();
            m_attacks = Body ? R.Get<Attacks>(Body, "m_playerAttacks") : null;
            if (Body)
            {
                m_idle = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
                m_run = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
            }
        }

        /// <summary>
        /// The previous frame's initialised state, used by LateUpdate to find the false-to-true
        /// edge; clearing it on enable makes a re-enable re-send the basic index.
        /// </summary>
        bool m_wasInit;
        protected virtual void OnEnable()
        {
            m_wasInit = false;
            m_hasPending = false;
            m_pending = null;
            // Null, null restores the Awake clips through SetStance's fallback.
            SetStance(null, null);
            // Puts the authored front clip back into the special attack data; m_special itself
            // stays cached for later swaps.
            if (m_specialData != null && m_special != null)
                m_specialData.m_animationFront = m_special;
            m_specialData = null;
            NextBasic(0);
            SpeedScale(1f);
        }

        protected virtual void OnDisable()
        {
            StopAllCoroutines();
            // Releases the input override only if this behaviour set one.
            Steer(null);
        }

        public bool Alive { get { return Monster != null && Monster.Alive; } }
        protected Vector2 Me { get { return transform.position; } }
        protected Vector2 HeroPos { get { return Monster.HeroPos; } }
        protected DamageSource Own { get { return Monster.OwnSource(); } }

        protected Vector2 Face
        {
            get
            {
                Vector2 f = Move ? Move.GetFaceDirection() : Vector2.right;
                // A facing shorter than 0.1 (squared 0.01) falls back to right, so callers always
                // get a unit vector.
                return f.sqrMagnitude > 0.01f ? f.normalized : Vector2.right;
            }
        }

        protected float Side { get { return transform.localScale.x >= 0f ? 1f : -1f; } }

        protected static float AngleTo(Vector2 from, Vector2 to)
        {
            Vector2 d = to - from;
            // Gives degrees counter-clockwise from +x in the range -180 to 180, e.g. from (0,0) to
            // (0,5) gives 90; points closer than 0.1 give 0.
            return d.sqrMagnitude < 0.01f ? 0f : Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
        }

        /// The body is mid-windup/strike on its own state machine.
        protected bool InAttack { get { return Body && Body.GetInAttackState(); } }

        /// Distance to the hero; effectively infinite when there is none.
        protected float HeroDist
        {
            get
            {
                GameObject hero = ModUtil.Hero();
                // 9999 stands in for no hero, so any range test against it fails.
                return hero != null ? (((Vector2)hero.transform.position) - Me).magnitude : 9999f;
            }
        }

        // -- bond awareness -----------------------------------------

        /// The hero carries the mark status.
        public static bool HeroMarked()
        {
            GameObject hero = ModUtil.Hero();
            Player p = hero != null ? hero.GetComponent<Player>() : null;
            PlayerStatusManager s = p != null ? p.GetStatusManager() : null;
            return s != null && s.GetHasStatusWithClass("ModZhkMark");
        }

        /// The acid corrosion status currently eats the hero.
        public static bool HeroCorroded()
        {
            GameObject hero = ModUtil.Hero();
            Player p = hero != null ? hero.GetComponent<Player>() : null;
            PlayerStatusManager s = p != null ? p.GetStatusManager() : null;
            return s != null && s.GetHasStatusWithClass("ModZhkAcid");
        }

        /// Other living kin of the registry within a radius.
        protected List<ZhkBrain> Kin(Vector2 at, float radius)
        {
            var list = new List<ZhkBrain>();
            // Allocates a new list on each call; entries are filtered for null, self and dead
            // brains.
            foreach (var r in Registered<ZhkBrain>.Snapshot())
            {
                if (r == null || r.gameObject == gameObject || !r.Alive) continue;
                // Compares squared distances and includes the edge, e.g. radius 64 accepts up to
                // 4096.
                if ((r.Pos - at).sqrMagnitude <= radius * radius)
                    list.Add(r);
            }
            return list;
        }

        /// An extra clip the prefab does not carry, added once on first need.
        protected void Ensure(exSpriteAnimClip clip)
        {
            // The check is by clip name, so a different clip object with an already present name
            // is not added.
            if (clip != null && Anim != null && Anim.GetAnimation(clip.name) == null)
                Anim.AddAnimation(clip);
        }

        // -- borrowed body control ----------------------------------

        /// THE choke point: swaps the borrowed stance clips without ever
        /// touching the shared AnimationData arrays.
        protected void SetStance(exSpriteAnimClip idle, exSpriteAnimClip run)
        {
            if (Body == null) return;
            idle = idle ?? m_idle;
            run = run ?? m_run;
            // If Awake captured no clips and null is passed, the stance is left as it is.
            if (idle == null || run == null) return;
            exSpriteAnimClip oldIdle = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
            exSpriteAnimClip oldRun = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
            // Returning when nothing changed keeps repeated calls from replaying the animation.
            if (oldIdle == idle && oldRun == run) return;
            Ensure(idle);
            Ensure(run);
            R.Set(Body, "m_animationIdle", idle);
            R.Set(Body, "m_animationRun", run);
            // The base only re-plays a stance clip on a state CHANGE, so
            // a swap mid-stance must be re-applied by hand.
            Player.ePlayerState st = Body.GetState();
            if (Anim == null || !gameObject.activeInHierarchy) return;
            // Replays only when the old stance clip is the one playing, so a status or attack
            // animation in progress is not cut off.
            if (st == Player.ePlayerState.Idle && oldIdle != null
                && Anim.IsPlaying(oldIdle.name))
                Anim.Play(idle.name);
            else if (st == Player.ePlayerState.Run && oldRun != null
                && Anim.IsPlaying(oldRun.name))
                Anim.Play(run.name);
        }

        /// Progresses through staged stance pairs instead of one flat loop.
        protected void Stage(exSpriteAnimClip[] idles, exSpriteAnimClip[] runs, int i)
        {
            if (idles == null || runs == null || idles.Length == 0) return;
            // runs is indexed with the same clamped i, so it needs at least idles.Length entries;
            // e.g. i = 5 with three idles picks index 2.
            i = Mathf.Clamp(i, 0, idles.Length - 1);
            SetStance(idles[i], runs[i]);
        }

        /// Stuns the body, optionally with a held animation.
        protected void Hold(exSpriteAnimClip clip, float seconds)
        {
            if (Body == null || !Alive) return;
            Body.Stun(seconds, true);
            if (clip != null && Anim != null)
            {
                Ensure(clip);
                Anim.Play(clip.name);
            }
        }

        /// Flavour pose: plays a status animation in place while idle
        /// or running.
        protected bool Flourish(exSpriteAnimClip clip)
        {
            if (Body == null || clip == null || !Alive) return false;
            Player.ePlayerState st = Body.GetState();
            // Returns false in any other state, such as an attack or a stun, so a caller can try
            // again later.
            if (st != Player.ePlayerState.Idle && st != Player.ePlayerState.Run)
                return false;
            Body.StartStatusAnimation(clip);
            return true;
        }

        protected void NextBasic(int index)
        {
            // Stored so LateUpdate can re-send it once the attack controller initialises.
            m_basic = index;
            if (m_attacks != null) m_attacks.SetNextAttackOverride(index);
        }

        // -- special-slot clip swapping -----------------------------

        private int m_basic;
        private bool m_hasPending;
        private exSpriteAnimClip m_pending;

        protected virtual void LateUpdate()
        {
            // Once the attack controller is up, re-apply the basic attack
            // request and any special clip that was waiting for it.
            bool init = m_attacks != null && m_attacks.GetInitialised();
            if (init && !m_wasInit)
            {
                m_attacks.SetNextAttackOverride(m_basic);
                // Re-arms the last requested clip on each initialisation edge, so a controller
                // that initialises again gets the swap reapplied.
                if (!m_hasPending) m_hasPending = m_pending != null;
            }
            m_wasInit = init;
            if (init && m_hasPending)
            {
                // Clearing the flag before the call is enough, because SetSpecialClip sets it
                // again only while the controller is not initialised.
                m_hasPending = false;
                SetSpecialClip(m_pending);
            }
        }

        protected void SetSpecialClip(exSpriteAnimClip clip)
        {
            // Swaps the special attack's front animation; null restores
            // the authored one, which is put back on enable as well.
            m_pending = clip;
            if (m_attacks == null || !m_attacks.GetInitialised())
            {
                m_hasPending = true;
                return;
            }
            if (m_specialData == null)
            {
                m_specialData = m_attacks.GetSpecialAttackData();
                // With no special data the request stays in m_pending, but no retry flag is set.
                if (m_specialData == null) return;
                if (m_special == null) m_special = m_specialData.m_animationFront;
            }
            clip = clip ?? m_special;
            Ensure(clip);
            m_specialData.m_animationFront = clip;
        }

        protected void SpeedScale(float k)
        {
            if (Move == null) return;
            // Values within 0.001 of 1 reset the multiplier instead of setting a factor of 1.
            if (Mathf.Abs(k - 1f) < 0.001f) Move.ResetSpeedMultiplier();
            else Move.SetSpeedMultiplier(k);
        }

        // -- steering -----------------------------------------------

        /// Pass null to hand steering back to the player.
        protected void Steer(Vector2? input)
        {
            if (Move == null) return;
            if (input.HasValue)
            {
                // Clamps to length 1, e.g. (3,4) becomes (0.6,0.8); shorter vectors pass through
                // unchanged.
                Move.SetInputOverride(Vector2.ClampMagnitude(input.Value, 1f));
                m_override = true;
            }
            else if (m_override)
            {
                Move.ResetInputOverride();
                m_override = false;
            }
        }

        protected void HealSelf(float amount)
        {
            if (!Alive) return;
            Monster.Heal(amount);
        }

        // -- hero hit hooks -----------------------------------------

        public virtual bool BlockHeroHit(DamageInfo d) { return false; }
        public virtual float HeroHitScale(DamageInfo d) { return 1f; }
        public virtual void OnHeroHit(DamageInfo d) { }

        // -- attack contact with the hero ---------------------------

        protected virtual void OnHeroContact(DamageInfo d, string effect) { }

        protected void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_source == null || d.m_source.m_source == null
                || !Alive) return;
            if (d.m_victim == null || d.m_victim != ModUtil.Hero()) return;
            // The prefab name of the hitting object is passed as the effect, so overrides can tell
            // which attack landed.
            OnHeroContact(d, ModUtil.PrefabName(d.m_source.m_source));
        }

        /// A moving projectile rather than a melee blade.
        protected static bool IsShot(DamageInfo d)
        {
            GameObject src = d != null && d.m_source != null
                ? d.m_source.m_source : null;
            if (src == null) return false;
            ParticleMotion pm = src.GetComponent<ParticleMotion>();
            // A squared velocity of 400 means a speed above 20; a disabled motion component counts
            // as not a shot.
            return pm != null && pm.enabled && pm.GetVelocity().sqrMagnitude > 400f;
        }
    }

    /// Mantis hits deal extra damage to targets eaten by acid.
    [HarmonyPatch(typeof(Health), "Damage", new Type[] { typeof(DamageInfo), typeof(bool) })]
    internal static class Patch_ZhekraMantisExecute
    {
        // Runs before Health.Damage, so the scaled m_amount is what gets applied, e.g. 10 becomes
        // 14; status damage, non-positive amounts and self-hits are left alone, and the empty
        // catch lets Damage run even if this check throws.
        private static void Prefix(Health __instance, DamageInfo damage)
        {
            try
            {
                if (damage == null || damage.m_isDamageFromStatus || damage.m_amount <= 0f
                    || damage.m_source == null) return;
                GameObject owner = damage.m_source.m_sourceOwnerPlayer;
                if (owner == null || owner == __instance.gameObject
                    || ModUtil.PrefabName(owner) != "ModZhkMantis") return;
                Player p = __instance.GetComponent<Player>();
                PlayerStatusManager s = p != null ? p.GetStatusManager() : null;
                if (s != null && s.GetHasStatusWithClass("ModZhkAcid"))
                    damage.m_amount *= 1.4f;
            }
            catch { }
        }
    }
}
