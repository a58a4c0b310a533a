using CrawlFurther;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
    /// <summary>
    /// The Jinx toolkit: facing, aim predicates, arm-change accounting, timed holds,
    /// flourishes, stance and speed.
    /// </summary>
    public abstract class JinxBehaviour : MonsterBehaviour
    {
        // ---------- cached body ----------

        private Attacks m_attacks;
        private exSpriteAnimClip m_idle, m_run, m_special;
        private AttackData m_specialData;
        private bool m_override;

        protected Player Body { get; private set; }
        protected Health Hp { get; private set; }
        protected PlayerMovement Move { get; private set; }
        protected exSpriteAnimation Anim { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Body = GetComponent<Player>();
            Hp = GetComponent<Health>();
            Move = GetComponent<PlayerMovement>();
            Anim = GetComponent<exSpriteAnimation>();
            m_attacks = Body != null ? R.Get<Attacks>(Body, "m_playerAttacks") : null;
            if (Body != null)
            {
                m_idle = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
                m_run = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
            }
        }

        // Every life starts from rest at authored baselines.
        protected virtual void OnEnable()
        {
            SetStance(null, null);
            if (m_specialData != null && m_special != null) m_specialData.m_animationFront = m_special;
            m_specialData = null; // re-read the component's current credit
            NextBasic(0);
            SpeedScale(1f);
        }

        // Death and removal releases every claim.
        protected virtual void OnDisable()
        {
            StopAllCoroutines();
            Steer(null);
        }

        // ---------- facing & aim ----------

        public bool Alive { get { return Monster != null && Monster.Alive; } }
        protected Vector2 Me { get { return transform.position; } }
        protected Vector2 HeroPos { get { return Monster.HeroPos; } }
        protected DamageSource Own { get { return Monster.OwnSource(); } }

        /// <summary>The hero's current facing (PlayerMovement.m_faceDirection).</summary>
        protected Vector2 Face
        {
            get
            {
                Vector2 f = Move != null ? Move.GetFaceDirection() : Vector2.right;
                return f.sqrMagnitude > 0.01f ? f.normalized : Vector2.right;
            }
        }

        protected float Side { get { return Face.x >= 0f ? 1f : -1f; } }

        /// <summary>This body's angle toward a world point (the turn-then-act step).</summary>
        protected static float AngleTo(Vector2 from, Vector2 to)
        {
            Vector2 d = to - from;
            return d.sqrMagnitude < 0.01f ? 0f : Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
        }

        /// <summary>The player is mid-swing — the only legal arm-change window.</summary>
        protected bool InAttack { get { return Body != null && Body.GetInAttackState(); } }

        /// <summary>
        /// Is the HERO facing within degrees of me, and within range (but not on top of me)?
        /// </summary>
        protected bool HeroAimsAtMe(float degrees, float range)
        {
            GameObject hero = ModUtil.Hero();
            Player p = hero != null ? hero.GetComponent<Player>() : null;
            if (p == null) return false;
            Vector2 toMe = Me - (Vector2)hero.transform.position;
            if (toMe.sqrMagnitude > range * range || toMe.sqrMagnitude < 1f) return false; // too far, or on top of it
            return Mathf.Abs(Mathf.DeltaAngle(Mathf.Atan2(toMe.y, toMe.x) * Mathf.Rad2Deg, p.GetFaceAngle())) <= degrees;
        }

        // ---------- stance (the time-standing mask, composed as data) ----------

        protected void Ensure(exSpriteAnimClip clip)
        {
            if (clip != null && Anim != null && Anim.GetAnimation(clip.name) == null)
                Anim.AddAnimation(clip);
        }

        protected void SetStance(exSpriteAnimClip idle, exSpriteAnimClip run)
        {
            if (Body == null) return;
            idle = idle ?? m_idle;
            run = run ?? m_run;
            if (idle == null || run == null) return;
            exSpriteAnimClip oldIdle = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
            exSpriteAnimClip oldRun = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
            if (oldIdle == idle && oldRun == run) return;
            Ensure(idle);
            Ensure(run);
            R.Set(Body, "m_animationIdle", idle);
            R.Set(Body, "m_animationRun", run);
            Player.ePlayerState s = Body.GetState();
            if (Anim == null || !gameObject.activeInHierarchy) return;
            if (s == Player.ePlayerState.Idle && oldIdle != null && Anim.IsPlaying(oldIdle.name))
                Anim.Play(idle.name);
            else if (s == Player.ePlayerState.Running && oldRun != null && Anim.IsPlaying(oldRun.name))
                Anim.Play(run.name);
        }

        // ---------- timed hold ----------

        /// <summary>
        /// Freeze in play for a beat: the game's own stun plus a held pose.
        /// </summary>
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

        /// <summary>A one-shot theatrical beat: idle and run only, never a held move.</summary>
        protected void Flourish(exSpriteAnimClip clip)
        {
            if (Body == null || clip == null || !Alive) return;
            Player.ePlayerState s = Body.GetState();
            if (s == Player.ePlayerState.Idle || s == Player.ePlayerState.Running)
                Body.StartStatusAnimation(clip);
        }

        // ---------- arm change as accounting ----------

        protected void NextBasic(int index)
        {
            if (m_attacks != null) m_attacks.SetNextAttackOverride(index);
        }

        /// <summary>
        /// The special clip switch as accounting: remember the component's own clip the
        /// first time, then write the new one (null restores the original).
        /// </summary>
        protected void SetSpecialClip(exSpriteAnimClip clip)
        {
            if (m_attacks == null || !m_attacks.GetInitialised()) return;
            if (m_specialData == null)
            {
                m_specialData = m_attacks.GetSpecialAttackData();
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
            if (Mathf.Abs(k - 1f) < 0.001f) Move.ResetSpeedMultiplier(); // return to the component's own base
            else Move.SetSpeedMultiplier(k);
        }

        /// <summary>Override the stick with a direction; null releases the override.</summary>
        protected void Steer(System.Nullable<Vector2> input)
        {
            if (Move == null) return;
            if (input.HasValue)
            {
                Move.SetInputOverride(Vector2.ClampMagnitude(input.Value, 1f));
                m_override = true;
            }
            else if (m_override)
            {
                Move.ResetInputOverride();
                m_override = false;
            }
        }

        // ---------- the incoming shaping surface ----------

        public virtual bool BlockHeroHit(DamageInfo d) { return false; }
        public virtual float HeroHitScale(DamageInfo d) { return 1f; }
        public virtual void OnHeroHit(DamageInfo d) { }

        // ---------- the outgoing hook ----------

        // Per-family damage scaling, applied when a prefab attack is Instantiated.
        public virtual void OnAttackSpawned(GameObject fx, GameObject template) { }

        // ---------- projectile kind ----------

        /// <summary>Fast moving pieces are shots; slow ones are not.</summary>
        protected static bool IsShot(DamageInfo d)
        {
            GameObject piece = d != null && d.m_source != null ? d.m_source.m_source : null;
            if (piece == null) return false;
            var motion = piece.GetComponent<ParticleMotion>();
            return motion != null && motion.enabled && motion.GetVelocity().sqrMagnitude > 20f * 20f;
        }
    }
}
