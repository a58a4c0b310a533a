/*
 * Gives Kaurn monster behaviours a shared base that drives a Player-based body through its
 * existing components. Awake caches the Player, Health, PlayerMovement, sprite animation and a
 * KaurnUnit, adding the KaurnUnit if it is absent, and records the body's default idle and run
 * clips. Subclasses then call the protected helpers to swap stance and special-attack clips, hold
 * the body in a stun, steer it, scale its speed or teleport it by its feet. OnEnable and OnDisable
 * put clips, speed and input back to their defaults, so a re-enabled behaviour starts from the
 * same state.
 */
using BepInEx;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    public abstract class KaurnBehaviour : MonsterBehaviour
    {
        protected Player Body { get; private set; }
        protected Health Hp { get; private set; }
        protected PlayerMovement Move { get; private set; }
        protected exSpriteAnimation Anim { get; private set; }

        protected KaurnUnit Unit { get; private set; }

        /// <summary>
        /// Default idle and run clips captured in Awake. SetStance falls back to them when given
        /// null, so they must be read before any stance swap.
        /// </summary>
        private exSpriteAnimClip m_idle;
        private exSpriteAnimClip m_run;
        /// <summary>
        /// True only while this behaviour has an input override active, so Steer(null) resets only
        /// an override it set itself.
        /// </summary>
        private bool m_override;

        /// <summary>
        /// The original special-attack front clip and the AttackData it came from, kept so
        /// SetSpecialClip(null) can put it back. Both are refreshed when the AttackData instance
        /// changes.
        /// </summary>
        private exSpriteAnimClip m_special;
        private AttackData m_specialData;

        protected override void Awake()
        {
            base.Awake();
            Body = GetComponent<Player>();
            Hp = GetComponent<Health>();
            Move = GetComponent<PlayerMovement>();
            Anim = GetComponent<exSpriteAnimation>();
            // Me and Place depend on a KaurnUnit for the feet position, so one is added when
            // missing.
            Unit = GetComponent<KaurnUnit>() ?? gameObject.AddComponent<KaurnUnit>();

            if (Body != null)
            {
                m_idle = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
                m_run = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
            }
        }

        protected virtual void OnEnable()
        {
            // Null arguments restore the defaults from Awake, and a speed factor of 1 clears any
            // multiplier, undoing changes left from a previous enable.
            SetStance(null, null);
            SpeedScale(1f);
        }

        protected virtual void OnDisable()
        {
            // The input override is cleared after coroutines stop, so an interrupted steering
            // routine cannot leave a stale direction applied.
            StopAllCoroutines();
            Steer(null);
        }

        public bool Alive => Monster != null && Monster.Alive;

        /// <summary>
        /// Feet position from the KaurnUnit, or the transform position when there is none.
        /// </summary>
        protected Vector2 Me => Unit != null ? Unit.FeetPos : (Vector2)transform.position;
        protected Vector2 HeroPos => Monster.HeroPos;
        protected DamageSource Own => Monster.OwnSource();

        protected bool InAttack => Body != null && Body.GetInAttackState();

        protected Vector2 Face
        {
            get
            {
                // Falls back to facing right when there is no movement component or the direction
                // is shorter than 0.1 (squared length 0.01), so callers always get a unit vector.
                Vector2 fd = Move != null ? Move.GetFaceDirection() : Vector2.right;
                return fd.sqrMagnitude > 0.01f ? fd.normalized : Vector2.right;
            }
        }

        /// <summary>
        /// A zero x counts as facing right and gives 1.
        /// </summary>
        protected float Side => Face.x >= 0f ? 1f : -1f;

        protected void Ensure(exSpriteAnimClip clip)
        {
            // Adds the clip to the animation component only when no clip of that name is
            // registered, so repeated calls add nothing.
            if (clip != null && Anim != null && Anim.GetAnimation(clip.name) == null) Anim.AddAnimation(clip);
        }

        protected void SetStance(exSpriteAnimClip idle, exSpriteAnimClip run)
        {
            if (Body == null) return;
            // Null selects the defaults. If either default is also missing, the swap is abandoned.
            idle = idle ?? m_idle;
            run = run ?? m_run;
            if (idle == null || run == null) return;

            exSpriteAnimClip curIdle = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
            exSpriteAnimClip curRun = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
            // Nothing is done when both clips already match, which avoids restarting the playing
            // animation.
            if (curIdle == idle && curRun == run) return;

            Ensure(idle);
            Ensure(run);
            R.Set(Body, "m_animationIdle", idle);
            R.Set(Body, "m_animationRun", run);

            Player.ePlayerState state = Body.GetState();
            if (Anim == null || !gameObject.activeInHierarchy) return;
            // Switches the playing clip immediately only when the old one is still playing for the
            // matching state: old idle while Striving, old run while Running. Otherwise only the
            // stored clips change.
            if (state == Player.ePlayerState.Striving && curIdle != null && Anim.IsPlaying(curIdle.name)) Anim.Play(idle.name);
            else if (state == Player.ePlayerState.Running && curRun != null && Anim.IsPlaying(curRun.name)) Anim.Play(run.name);
        }

        protected void Hold(exSpriteAnimClip clip, float seconds)
        {
            if (Body == null || !Alive) return;
            // Stuns the body for the given seconds and plays the clip. Does nothing once the
            // monster is dead.
            Body.Stun(seconds, true);
            if (clip != null && Anim != null) { Ensure(clip); Anim.Play(clip.name); }
        }

        protected void Release()
        {
            // Ends a Hold early by storing 0.01 under m_stunTime, and only while the body is
            // actually stunned.
            if (Body != null && Body.GetState() == Player.ePlayerState.Stunned) R.Set(Body, "m_stunTime", 0.01f);
        }

        protected void NextBasic(int index)
        {
            Attacks a = Body != null ? R.Get<Attacks>(Body, "m_playerAttacks") : null;
            // Forces which basic attack runs next. The call is skipped when no Attacks object is
            // found.
            if (a != null) a.SetNextAttackOverride(index);
        }

        protected void SetSpecialClip(exSpriteAnimClip clip)
        {
            Attacks a = Body != null ? R.Get<Attacks>(Body, "m_playerAttacks") : null;
            if (a == null || !a.GetInitialised()) return;
            AttackData sd = a.GetSpecialAttackData();
            if (sd == null) return;
            // Captures the original clip once per AttackData instance, before any override is
            // written into it.
            if (m_special == null || m_specialData != sd) { m_specialData = sd; m_special = sd.m_animationFront; }
            // Null restores the captured original. A clip that already matches returns without
            // change.
            clip = clip ?? m_special;
            if (sd.m_animationFront == clip) return;

            Ensure(clip);
            sd.m_animationFront = clip;
        }

        protected void SpeedScale(float k)
        {
            if (Move == null) return;
            // Values within 0.001 of 1 reset the multiplier instead of setting it; for example,
            // 1.0004 resets.
            if (Mathf.Abs(k - 1f) < 0.001f) Move.ResetSpeedMultiplier();
            else Move.SetSpeedMultiplier(k);
        }

        protected void Steer(Vector2? input)
        {
            if (Move == null) return;
            // Input is clamped to length 1, so (3, 4) becomes (0.6, 0.8). Null clears only an
            // override this behaviour set.
            if (input.HasValue) { Move.SetInputOverride(Vector2.ClampMagnitude(input.Value, 1f)); m_override = true; }
            else if (m_override) { Move.ResetInputOverride(); m_override = false; }
        }

        protected void Place(Vector2 feet)
        {
            // Converts a feet target into a transform target by removing the feet offset. If the
            // feet sit 3 below the pivot, Place((10, 0)) teleports the object to (10, 3).
            ModUtil.Teleport(gameObject, feet - (Me - (Vector2)transform.position));
        }

        /// <summary>
        /// Hook with no default action, for subclasses to react to a spawned attack effect and its
        /// template.
        /// </summary>
        public virtual void OnAttackSpawned(GameObject fx, GameObject template)
        {
        }
    }
}
