using BepInEx;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    // Gameplay behaviour on a spawned monster; content subclasses it and overrides the hooks.

    public abstract class VhorrulBehaviour : MonsterBehaviour
    {
        public const int AnointHits = 2;

        protected Player    Body  { get; private set; }
        protected Health    Hp    { get; private set; }
        protected PlayerMovement Move { get; private set; }
        protected exSpriteAnimation Anim { get; private set; }

        exSpriteAnimClip m_idle;
        exSpriteAnimClip m_run;

        protected override void Awake()
        {
            base.Awake();
            Body = GetComponent<Player>();
            Hp   = GetComponent<Health>();
            Move = GetComponent<PlayerMovement>();
            Anim = GetComponent<exSpriteAnimation>();
            if (Body != null)
            {
                m_idle = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
                m_run  = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
            }
        }

        // back to the base state whenever the object is (re)enabled
        protected virtual void OnEnable()
        {
            SetStance(null, null);
            SpeedScale(1f);
            SetAnointed(0);
        }
        protected virtual void OnDisable()
        {
            StopAllCoroutines();
            Steer(null);
        }

        // ---------------------------------------------------- live reads
        public bool Alive => Monster != null && Monster.Alive;
        protected Vector2 Me     => transform.position;
        protected Vector2 HeroPos => Monster.HeroPos;
        protected DamageSource Own => Monster.OwnSource();
        protected bool IsBot => Body != null && Body.GetIsAI();        // driven, not the local human
        protected bool InAttack => Body != null && Body.GetInAttackState();
        protected float HeroDist => (HeroPos - Me).magnitude;
        protected Vector2 Face
        {
            get
            {
                Vector2 f = Move != null ? Move.GetFaceDirection() : Vector2.right;
                return f.sqrMagnitude > 0.01f ? f.normalized : Vector2.right;
            }
        }
        protected static float AngleOf(Vector2 d) =>
            d.sqrMagnitude < 0.01f ? 0f : Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;

        // ---------------------------------------------------- wax and fire
        // whether the body stands in a healing wax puddle
        protected bool InWax => WaxPuddleFx.HealsAt(Me);

        // nearest registered fire source within `r`
        protected IgniterFx FireNear(float r) =>
            Registered<IgniterFx>.Nearest(Me, r);

        // ignite every active wax puddle within `radius`
        public void VhLightWax(float radius)
        {
            foreach (WaxPuddleFx w in Registered<WaxPuddleFx>.Snapshot())
                if (w != null && w.isActiveAndEnabled && (w.Pos - Me).sqrMagnitude <= radius * radius)
                    w.Ignite(Own);
        }
        public void VhNewLine() => WaxPuddleFx.NewLine(gameObject); // restart the wax trail
        public void VhFaceHero() => Monster.FaceHero();
        // register the clip on the animation if it is missing
        protected void Ensure(exSpriteAnimClip clip)
        {
            if (clip != null && Anim != null && Anim.GetAnimation(clip.name) == null)
                Anim.AddAnimation(clip);
        }

        // swap the idle/run clips; null restores the original ones
        protected void SetStance(exSpriteAnimClip idle, exSpriteAnimClip run)
        {
            if (Body == null) return;
            idle = idle ?? m_idle;  run = run ?? m_run;
            if (idle == null || run == null) return;

            var ci = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
            var cr = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
            if (ci == idle && cr == run) return;

            Ensure(idle); Ensure(run);
            R.Set(Body, "m_animationIdle", idle);
            R.Set(Body, "m_animationRun", run);
            // switch now if the old clip is playing - it would otherwise hold until the
            // next movement state change
            if (Anim == null || !gameObject.activeInHierarchy) return;
            Player.ePlayerState st = Body.GetState();
            if (st == Player.ePlayerState.kState_Idle && ci != null && Anim.IsPlaying(ci.name)) Anim.Play(idle.name);
            else if (st == Player.ePlayerState.kState_Run && cr != null && Anim.IsPlaying(cr.name)) Anim.Play(run.name);
        }

        // stun the body and play a clip for the duration
        protected void Hold(exSpriteAnimClip clip, float seconds)
        {
            if (Body == null || !Alive) return;
            Body.Stun(seconds, true);
            if (clip != null && Anim != null) { Ensure(clip); Anim.Play(clip.name); }
        }

        // scale movement through the speed multiplier; 1 resets it
        protected void SpeedScale(float k)
        {
            if (Move == null) return;
            if (Mathf.Abs(k - 1f) < 0.001f) Move.ResetSpeedMultiplier();
            else Move.SetSpeedMultiplier(k);
        }

        // steer a bot toward the target; null hands the input back
        bool m_steering;
        protected void Steer(Vector2? target)
        {
            if (Move == null) return;
            if (target != null && IsBot)
            {
                Vector2 d = target.Value - Me;
                Move.SetInputOverride(d.sqrMagnitude > 1f ? d.normalized : Vector2.zero);
                m_steering = true;
            }
            else if (m_steering) { Move.ResetInputOverride(); m_steering = false; }
        }

        // trigger an attack slot through the melee path; negative = none
        protected void Attack(int slot)
        {
            if (slot >= 0) SendMessage("AnimAttack", slot, SendMessageOptions.DontRequireReceiver);
        }

        protected void HurtSelf(float amount)
        {
            if (Hp == null || !Alive) return;
            Hp.Damage(new DamageInfo(amount, 0.2f, 0f, Vector2.up, new DamageSource(gameObject)), true);
        }

        protected void AddStatus(Status s, string name)
        {
            if (s != null && Body != null && Alive) Body.AddStatus(s, Own, name);
        }
        protected void RemoveStatus(Status s)
        {
            var sm = Body != null ? Body.GetStatusManager() : null;
            if (s != null && sm != null) sm.RemoveStatus(s);
        }
        protected bool HasStatus(Status s)
        {
            var sm = Body != null ? Body.GetStatusManager() : null;
            return s != null && sm != null && sm.GetHasStatusWithClass(s.m_class);
        }

        // --------------------------------------------------- anoint
        // hits left on the anointing mark; an indicator shows while it is positive
        public int Anointed { get; private set; }
        public void SetAnointed(int hits)
        {
            Anointed = Mathf.Max(0, hits);
            if (VhorrulPack.AnointInd != null)
                ModInd.Set(gameObject, VhorrulPack.AnointInd, Anointed > 0);
        }

        // ------------------------------------------------ hook points
        public virtual bool BlockHeroHit(DamageInfo d) => false;
        public virtual float HeroHitScale(DamageInfo d) => 1f;
        public virtual void OnHeroHit(DamageInfo d) { }
        public virtual void OnHitHero(DamageInfo d) { }
        public virtual void OnAttackSpawned(GameObject fx, GameObject template) { }

        // the hit came from a fast-moving projectile
        protected static bool IsShot(DamageInfo d)
        {
            GameObject s = d != null && d.m_source != null ? d.m_source.m_source : null;
            if (s == null) return false;
            var pm = s.GetComponent<ParticleMotion>();
            return pm != null && pm.enabled && pm.GetVelocity().sqrMagnitude > 400f;
        }

        // the damage source was spawned from `template`
        protected static bool From(DamageInfo d, GameObject template)
        {
            GameObject s = d != null && d.m_source != null ? d.m_source.m_source : null;
            return s != null && template != null && s.name.StartsWith(template.name);
        }
        // the damage carries the on-fire status or comes from an igniter
        protected static bool IsFire(DamageInfo d)
        {
            if (d == null) return false;
            if (d.m_status != null && VhorrulFx.OnFire != null && d.m_status.m_class == VhorrulFx.OnFire.m_class)
                return true;
            GameObject s = d.m_source != null ? d.m_source.m_source : null;
            return s != null && s.GetComponent<IgniterFx>() != null;
        }
    }

    // The generic monster: the base behaviour without additions.
    public class VhorrulMonster : VhorrulBehaviour { }
}
