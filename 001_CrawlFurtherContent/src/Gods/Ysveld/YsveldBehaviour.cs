using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    /// <summary>
    /// Support base for the Ysveld phases. It works on top of the normal
    /// <c>Attacks</c> template of the carrier <see cref="Player"/>, swapping its
    /// idle, run and special clips and restoring them when the carrier is enabled again.
    /// </summary>
    public abstract class YsveldBehaviour : MonsterBehaviour
    {
        private YsvMonster m_frost;
        private Attacks m_attacks;
        private exSpriteAnimClip m_idle, m_run, m_special;
        private AttackData m_specialData;

        /// <summary>The carrier <see cref="Player"/>.</summary>
        protected Player Body { get; private set; }
        protected Health Hp { get; private set; }
        protected PlayerMovement Move { get; private set; }
        protected exSpriteAnimation Anim { get; private set; }

        protected YsvMonster Frost
        {
            get
            {
                if (m_frost == null) m_frost = GetComponent<YsvMonster>();
                return m_frost;
            }
        }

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

        /// <summary>
        /// Base activation: restores the original stance and special clip and
        /// resets the next basic attack. A subclass that overrides this must call base.
        /// </summary>
        protected virtual void OnEnable()
        {
            SetStance(null, null);
            if (m_specialData != null && m_special != null)
            {
                m_specialData.m_animationFront = m_special;
            }
            m_specialData = null;
            NextBasic(0);
        }

        protected virtual void OnDisable() { StopAllCoroutines(); }

        public bool Alive => Monster != null && Monster.Alive;

        /// <summary>Pips on a landed hit. A specific encounter may raise or lower this.</summary>
        public virtual int PipsPerHit => 1;
        protected Vector2 Me => transform.position;
        protected Vector2 HeroPos => Monster.HeroPos;
        /// <summary>This monster's own damage source.</summary>
        protected DamageSource Own => Monster.OwnSource();
        protected bool OnIce => Frost != null && Frost.OnIce;

        /// <summary>Facing taken from the carrier's movement; right when there is none.</summary>
        protected Vector2 Face
        {
            get
            {
                var f = Move != null ? Move.GetFaceDirection() : Vector2.right;
                return f.sqrMagnitude > 0.01f ? f.normalized : Vector2.right;
            }
        }

        /// <summary>-1 = left, +1 = right. Never 0.</summary>
        protected float Side => Face.x < 0f ? -1f : 1f;
        /// <summary>Whether the carrier is in the original attack state.</summary>
        protected bool InAttack => Body != null && Body.GetInAttackState();

        /// <summary>Whether the carrier is idle or running.</summary>
        protected bool Standing
        {
            get
            {
                if (Body == null) return false;
                var s = Body.GetState();
                return s == Player.ePlayerState.Idle || s == Player.ePlayerState.Run;
            }
        }

        /// <summary>Adds the clip to the animation component if it is not there yet.</summary>
        protected void Ensure(exSpriteAnimClip clip)
        {
            if (clip != null && Anim != null && Anim.GetAnimation(clip.name) == null) Anim.AddAnimation(clip);
        }

        /// <summary>
        /// Replace the carrier's idle and run clips; null restores the originals.
        /// A clip currently playing for the matching state is switched at once.
        /// </summary>
        protected void SetStance(exSpriteAnimClip idle, exSpriteAnimClip run)
        {
            if (Body == null) return;
            idle = idle ?? m_idle;
            run = run ?? m_run;
            if (idle == null || run == null) return;
            var cur = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
            var curRun = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
            if (cur == idle && curRun == run) return;
            Ensure(idle);
            Ensure(run);
            R.Set(Body, "m_animationIdle", idle);
            R.Set(Body, "m_animationRun", run);
            var ps = Body.GetState();
            if (Anim == null || !gameObject.activeInHierarchy) return;
            if (ps == Player.ePlayerState.Idle && cur != null && Anim.IsPlaying(cur.name)) Anim.Play(idle.name);
            else if (ps == Player.ePlayerState.Run && curRun != null && Anim.IsPlaying(curRun.name)) Anim.Play(run.name);
        }

        /// <summary>Stun input and play a held pose.</summary>
        protected void Hold(exSpriteAnimClip clip, float seconds)
        {
            if (Body == null || !Alive) return;
            Body.Stun(seconds, true);
            if (clip != null && Anim != null) { Ensure(clip); Anim.Play(clip.name); }
        }

        /// <summary>
        /// A scripted flourish, only from a free stance. Returns whether it began.
        /// </summary>
        protected bool Flourish(exSpriteAnimClip clip)
        {
            if (Body == null || clip == null || !Alive || !Standing) return false;
            Body.StartStatusAnimation(clip);
            return true;
        }

        /// <summary>
        /// Force <c>Attacks</c> to the given combo slot for its next swing.
        /// </summary>
        protected void NextBasic(int index)
        {
            if (m_attacks != null) m_attacks.SetNextAttackOverride(index);
        }

        /// <summary>
        /// Replace the front clip of the stock special data and, on first use,
        /// remember the previous value for <see cref="OnEnable"/>. Null restores
        /// the original clip.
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

        /// <summary>
        /// Spawn a visual that carries this monster's own damage source.
        /// </summary>
        protected GameObject Spawn(GameObject tmpl, Vector2 at, float angle = 0f)
        {
            return tmpl != null ? FxFactory.SpawnOwned(tmpl, at, Own, angle) : null;
        }

        /// <summary>Replay a frame effect as pure visual. Only use for non-damaging frames.</summary>
        protected static GameObject Show(GameObject tmpl, Vector2 at)
        {
            return tmpl != null ? SystemPool.Spawn(tmpl, at) : null;
        }

        /// <summary>Override to nullify the <em>hero's</em> damage to this monster (immunity).</summary>
        public virtual bool BlockHeroHit(DamageInfo d) { return false; }

        /// <summary>Multiply the hero's per-pip damage to this monster (resistance).</summary>
        public virtual float HeroHitScale(DamageInfo d) { return 1f; }

        /// <summary>Called when the hero hits this monster, for reactive magic.</summary>
        public virtual void OnHeroHit(DamageInfo d) { }

        /// <summary>Called when an attack effect has been spawned from a template.</summary>
        public virtual void OnAttackSpawned(GameObject fx, GameObject template) { }

        protected static bool IsShot(DamageInfo d)
        {
            var src = d?.m_source != null ? d.m_source.m_source : null;
            if (src == null) return false;
            var pm = src.GetComponent<ParticleMotion>();
            return pm != null && pm.enabled && pm.GetVelocity().sqrMagnitude > 400f;
        }
    }
}
