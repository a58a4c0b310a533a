/*
 * Shared base for the god's monsters, which fight through the Player, Health, PlayerMovement and
 * exSpriteAnimation parts on their own object. Awake caches those parts and the body's idle, run
 * and death clips. OnEnable then puts the stance, death clip, special swing, next basic attack and
 * speed back to their defaults, so a subclass can change any of them and have it undone on the
 * next enable. The helpers swap clips, hold poses, step through clear space and hurt the hero, and
 * the virtual hooks at the end return neutral values until a subclass overrides them.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // What Ossivar's creations share: the body's fighting components, its stance and special clips,
    // its speed and the hooks on the blows it takes and deals.
    public abstract class OssBehaviour : MonsterBehaviour
    {
        /// <summary>
        /// Null when there is no Player, and then NextBasic and SetSpecialClip do nothing.
        /// </summary>
        Attacks m_attacks;
        /// <summary>
        /// m_idle, m_run and m_dead are set in Awake and act as the fallbacks for SetStance and
        /// OnEnable; m_special is set only by the first successful SetSpecialClip.
        /// </summary>
        exSpriteAnimClip m_idle, m_run, m_dead, m_special;
        /// <summary>
        /// Stays null until SetSpecialClip first fetches it, so OnEnable only restores the special
        /// swing after a subclass has swapped it at least once.
        /// </summary>
        AttackData m_specialData;
        protected Player Body { get; private set; }
        protected Health Hp { get; private set; }
        protected PlayerMovement Move { get; private set; }
        protected exSpriteAnimation Anim { get; private set; }

        protected override void Awake()
        {
            // The base runs first, before any sibling parts are cached here.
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
                m_dead = R.Get<exSpriteAnimClip>(Body, "m_animationDead");
            }
        }

        protected virtual void OnEnable()
        {
            // Passing nulls puts back the idle and run clips held in m_idle and m_run.
            SetStance(null, null);
            if (Body != null && m_dead != null) R.Set(Body, "m_animationDead", m_dead);
            if (m_specialData != null && m_special != null) m_specialData.m_animationFront = m_special;
            // Index 0 goes to the attacks override, and calling it on every enable stops a
            // previous override from carrying over.
            NextBasic(0);
            // Exactly 1 takes the ResetSpeedMultiplier branch in SpeedScale, not
            // SetSpeedMultiplier.
            SpeedScale(1f);
        }

        // Disabling a behaviour does not stop its coroutines.
        protected virtual void OnDisable() { StopAllCoroutines(); }

        /// <summary>
        /// Both the monster wrapper and the Health part must report alive.
        /// </summary>
        public bool Alive => Monster != null && Monster.Alive
            && Hp != null && Hp.IsAlive();

        protected Vector2 Me => transform.position;
        protected Vector2 HeroPos => Monster.HeroPos;
        protected DamageSource Own => Monster.OwnSource();
        protected static GameObject Hero { get { return ModUtil.Hero(); } }

        protected Vector2 Face
        {
            get
            {
                Vector2 f = Move != null ? Move.GetFaceDirection() : Vector2.right;
                // Very short facing vectors (length up to 0.1, e.g. (0.05, 0)) fall back to right,
                // like a missing Move.
                return f.sqrMagnitude > 0.01f ? f.normalized : Vector2.right;
            }
        }

        /// <summary>
        /// A facing x of exactly 0 counts as right (+1).
        /// </summary>
        protected float Side { get { return Face.x >= 0f ? 1f : -1f; } }
        protected bool InAttack => Body != null && Body.GetInAttackState();

        /// <summary>
        /// Degrees counter-clockwise from +x; for example (0, 1) gives 90, and near-zero vectors
        /// give 0. Dir is the inverse: Dir(90) is about (0, 1).
        /// </summary>
        protected static float AngleOf(Vector2 d) { return d.sqrMagnitude < 0.0001f ? 0f : Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg; }
        protected static Vector2 Dir(float degrees) { float r = degrees * Mathf.Deg2Rad; return new Vector2(Mathf.Cos(r), Mathf.Sin(r)); }

        protected static bool HeroBleeding
        {
            get { var h = Hero; var p = h != null ? h.GetComponent<Player>() : null; return p != null && p.GetBleeding(); }
        }
        protected static float HeroHealth
        {
            // Fraction of maximum health, e.g. 30 of 120 gives 0.25; a missing hero, a missing
            // Health or a max of 0 or less gives 1.
            get { var h = Hero; var hp = h != null ? h.GetComponent<Health>() : null; return hp == null || hp.GetHealthMax() <= 0f ? 1f : hp.GetHealthCurrent() / hp.GetHealthMax(); }
        }

        // Damage and knockback away from this monster, plus an optional status, owned by this monster.
        public void HurtHero(float amount, float knock = 0f, Status status = null)
        {
            GameObject h = Hero;
            Health hp = h != null ? h.GetComponent<Health>() : null;
            // A missing or dead hero takes nothing, and then no status is added either.
            if (hp == null || !hp.IsAlive()) return;
            Vector2 to = (Vector2)h.transform.position - Me;
            // Knockback points from this monster to the hero; if they overlap within 0.1 units,
            // the monster's facing is used instead.
            hp.Damage(new DamageInfo(amount, knock, 0f, to.sqrMagnitude > 0.01f ? to.normalized : Face, Own), false);
            if (status != null)
            {
                Player p = h.GetComponent<Player>();
                if (p != null) p.AddStatus(status, Own, "oss");
            }
        }

        // True when the damage was struck by this prefab (template-check, exact prefab name).
        protected static bool From(DamageInfo d, GameObject template)
        {
            // The object that struck, taken from inside the damage's source.
            GameObject s = d != null && d.m_source != null ? d.m_source.m_source : null;
            return s != null && template != null && ModUtil.PrefabName(s) == template.name;
        }

        protected void Ensure(exSpriteAnimClip clip)
        {
            // Clips are found by name, so a different clip that shares a name with one already
            // registered is not added.
            if (clip != null && Anim != null && Anim.GetAnimation(clip.name) == null) Anim.AddAnimation(clip);
        }

        protected void Play(exSpriteAnimClip clip)
        {
            if (clip == null || Anim == null) return;
            Ensure(clip);
            Anim.Play(clip.name);
        }

        // Swaps the idle and run clips (null restores the originals), restarting whichever old one is playing.
        protected void SetStance(exSpriteAnimClip idle, exSpriteAnimClip run)
        {
            if (Body == null) return;
            idle = idle ?? m_idle;
            run = run ?? m_run;
            // The swap only goes ahead if both clips resolve, even after the fallbacks.
            if (idle == null || run == null) return;
            exSpriteAnimClip oldIdle = R.Get<exSpriteAnimClip>(Body, "m_animationIdle"),
                             oldRun = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
            // Returns early when nothing changes, so the playing clip is not restarted.
            if (oldIdle == idle && oldRun == run) return;
            Ensure(idle);
            Ensure(run);
            R.Set(Body, "m_animationIdle", idle);
            R.Set(Body, "m_animationRun", run);
            // The clip fields are already written here, so an inactive object still picks up the
            // new stance later.
            if (Anim == null || !gameObject.activeInHierarchy) return;
            Player.ePlayerState s = Body.GetState();
            // Only restarts when the old stance clip is the one actually playing, so an attack or
            // other clip is not cut off.
            if (s == Player.ePlayerState.Idle && oldIdle != null && Anim.IsPlaying(oldIdle.name))
                Anim.Play(idle.name);
            else if (s == Player.ePlayerState.Run && oldRun != null && Anim.IsPlaying(oldRun.name))
                Anim.Play(run.name);
        }

        // The death clip. Restored on enable.
        protected void SetDeathClip(exSpriteAnimClip clip)
        {
            if (Body == null || clip == null) return;
            Ensure(clip);
            R.Set(Body, "m_animationDead", clip);
        }

        protected void Hold(exSpriteAnimClip clip, float seconds)
        {
            // Does nothing once the monster is dead.
            if (Body == null || !Alive) return;
            Body.Stun(seconds, true);
            Play(clip);
        }

        protected void NextBasic(int index)
        {
            if (m_attacks != null) m_attacks.SetNextAttackOverride(index);
        }

        // The special's swing; null restores the original.
        protected void SetSpecialClip(exSpriteAnimClip clip)
        {
            if (m_attacks == null) return;
            // The first call stores the original front swing in m_special, so a later call with
            // null can restore it. If no data is found, the next call tries again.
            if (m_specialData == null)
            {
                m_specialData = m_attacks.GetSpecialAttackData();
                if (m_specialData == null) return;
                m_special = m_specialData.m_animationFront;
            }
            clip = clip ?? m_special;
            Ensure(clip);
            m_specialData.m_animationFront = clip;
        }

        protected void SpeedScale(float k)
        {
            if (Move == null) return;
            // Values within 0.001 of 1 reset the multiplier rather than setting something like
            // 1.0004.
            if (Mathf.Abs(k - 1f) < 0.001f) Move.ResetSpeedMultiplier(); else Move.SetSpeedMultiplier(k);
        }

        // Steps only when the way there, plus a margin, is clear.
        protected bool Slide(Vector2 step)
        {
            Vector2 start = Me;
            // Clearance is checked 5 units past the target, e.g. a step of (10, 0) checks from
            // start to start + (15, 0). A zero step normalizes to zero, so only the start point is
            // checked.
            if (!ModUtil.Clear(start, start + step + step.normalized * 5f)) return false;
            ModUtil.Teleport(gameObject, start + step);
            return true;
        }

        /// <summary>
        /// Neutral defaults: no block, a scale of 1, and no action; subclasses override only the
        /// ones they need.
        /// </summary>
        public virtual bool BlockHeroHit(DamageInfo d) { return false; }
        public virtual float HeroHitScale(DamageInfo d) { return 1f; }

        public virtual void BeforeDamage(DamageInfo d) { }

        public virtual float HitHeroScale(DamageInfo d) { return 1f; }
        public virtual void OnHitHero(DamageInfo d) { }
        public virtual void OnAttackSpawned(GameObject fx, GameObject template) { }
    }
}
