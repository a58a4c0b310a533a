using System;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
	/// <summary>
	/// The shared base for behaviours that sit on a Player body: what the game
	/// will let one fighter do to another, exposed as switches and hooks.
	/// <list type="bullet">
	///   <item>SetStance   - the body's idle/run overrides, re-played on swap</item>
	///   <item>Hold        - a committed animation under a stun of its length</item>
	///   <item>NextBasic   - force which swing the next basic attack throws</item>
	///   <item>SpeedScale  - the walk speed multiplier</item>
	///   <item>Steer       - the movement intent vector, clamped, or handed back</item>
	///   <item>Shift       - a blink that lands where the room allows</item>
	/// </list>
	/// <para>
	/// Damage to and from the hero is routed through the hooks below by
	/// Patch_BelMoraHits.
	/// </para>
	/// </summary>
	public abstract class BelBehaviour : MonsterBehaviour
	{
		protected Player Body { get; private set; }
		protected Health Hp { get; private set; }
		protected PlayerMovement Move { get; private set; }
		protected exSpriteAnimation Anim { get; private set; }
		protected exSprite Sprite { get; private set; }

		private Attacks m_attacks;
		private exSpriteAnimClip m_idle, m_run;        // the body's own
		private exSpriteAnimClip m_special;            // restored on re-enable
		private AttackData m_specialData;              // its animationFront
		private bool m_override;

		protected override void Awake()
		{
			base.Awake();
			Body = GetComponent<Player>();
			Hp = GetComponent<Health>();
			Move = GetComponent<PlayerMovement>();
			Anim = GetComponent<exSpriteAnimation>();
			Sprite = GetComponent<exSprite>();

			m_attacks = Body != null ? R.Get<Attacks>(Body, "m_playerAttacks") : null;
			if (Body != null)
			{
				m_idle = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
				m_run = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
			}
		}

		protected virtual void OnEnable()
		{
			SetStance(null, null);
			if (m_specialData != null && m_special != null) m_specialData.m_animationFront = m_special;
			m_specialData = null;
			NextBasic(0);
			SpeedScale(1f);
		}

		protected virtual void OnDisable()
		{
			StopAllCoroutines();
			Steer(null);
		}

		/// <summary>The body is ours and still in play.</summary>
		public bool Alive
		{
			get { return Monster != null && Monster.Alive; }
		}

		protected Vector2 Me
		{
			get { return transform.position; }
		}

		/// <summary>Where a target lands on the body: its position raised by
		/// the sprite's vertical offset.</summary>
		protected Vector2 Feet
		{
			get { return Me + new Vector2(0f, Sprite != null ? Sprite.offset.y + 2f : 0f); }
		}

		protected Vector2 HeroPos
		{
			get { return Monster.HeroPos; }
		}

		protected DamageSource Own
		{
			get { return Monster.OwnSource(); }
		}

		/// <summary>The way the body is pointing - where it walks, and where
		/// a shot from it comes out.</summary>
		protected Vector2 Face
		{
			get
			{
				Vector2 f = Move != null ? Move.GetFaceDirection() : Vector2.right;
				return f.sqrMagnitude > 0.01f ? f.normalized : Vector2.right; // 0,0 resets to +x
			}
		}

		protected bool InAttack
		{
			get { return Body != null && Body.GetInAttackState(); }
		}

		protected bool PlayerDriven
		{
			get
			{
				PlayerData d = Body != null ? Body.GetPlayerData() : null;
				return d != null && d.IsHuman;
			}
		}

		protected Vector2 ToHero()
		{
			Vector2 v = HeroPos - Me;
			return v.sqrMagnitude > 0.01f ? v.normalized : Face;
		}

		protected void Ensure(exSpriteAnimClip clip)
		{
			if (clip != null && Anim != null && Anim.GetAnimation(clip.name) == null) Anim.AddAnimation(clip);
		}

		/// <summary>
		/// The body's idle and run clips; null restores its own.
		/// Re-played in place, so a body caught mid-idle or mid-run switches
		/// to the new clip at once.
		/// </summary>
		protected void SetStance(exSpriteAnimClip idle, exSpriteAnimClip run)
		{
			if (Body == null) return;
			idle = idle ?? m_idle;
			run = run ?? m_run;
			if (idle == null || run == null) return;

			// nothing to do when the pair is already installed
			var curIdle = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
			var curRun = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
			if (curIdle == idle && curRun == run) return;

			Ensure(idle);
			Ensure(run);
			R.Set(Body, "m_animationIdle", idle);
			R.Set(Body, "m_animationRun", run);

			Player.ePlayerState state = Body.GetState();
			if (Anim == null || !gameObject.activeInHierarchy) return;
			if (state == Player.ePlayerState.IDLE && curIdle != null && Anim.IsPlaying(curIdle.name))
				Anim.Play(idle.name);
			else if (state == Player.ePlayerState.RUN && curRun != null && Anim.IsPlaying(curRun.name))
				Anim.Play(run.name);
		}

		/// <summary>
		/// A committed animation. The body is stunned for exactly its length,
		/// so the tell is played in full.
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

		/// <summary>Which swing the next basic press throws.</summary>
		protected void NextBasic(int index)
		{
			if (m_attacks != null) m_attacks.SetNextAttackOverride(index);
		}

		protected void SetSpecialClip(exSpriteAnimClip clip)
		{
			if (m_attacks == null || !m_attacks.GetInitialised()) return;

			// The special's data is cached once bound, with its original clip
			// kept for restoring.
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

		/// <summary>Scale how fast the body walks; 1 resets the multiplier.</summary>
		protected void SpeedScale(float k)
		{
			if (Move == null) return;
			if (Mathf.Abs(k - 1f) < 0.001f) Move.ResetSpeedMultiplier();
			else Move.SetSpeedMultiplier(k);
		}

		/// <summary>
		/// The movement the body asks for, clamped to unit length.
		/// Null hands steering back.
		/// </summary>
		protected void Steer(Vector2? input)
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

		/// <summary>
		/// Relocate, but never into a wall: SafePoint finds an open spot
		/// toward the target.
		/// </summary>
		protected void Shift(Vector2 delta)
		{
			Vector2 p = ModUtil.SafePoint(Me, Me + delta, 3f);
			ModUtil.Teleport(gameObject, p);
		}

		// ---- the hooks the damage patch calls ----------------------------

		/// <summary>Hero damage onto us about to land; multiply by this.</summary>
		public virtual float HeroHitScale(DamageInfo d) { return 1f; }

		/// <summary>Hero damage that landed.</summary>
		public virtual void OnHeroHit(DamageInfo d) { }

		/// <summary>Damage from us onto the hero about to land; multiply by this.</summary>
		public virtual float HitOnHeroScale(DamageInfo d) { return 1f; }

		/// <summary>Damage from us onto the hero that landed.</summary>
		public virtual void OnHitHero(DamageInfo d) { }

		/// <summary>One of our projectiles has just been spawned.</summary>
		public virtual void OnAttackSpawned(GameObject fx, GameObject template) { }

		/// <summary>The hit came from this projectile template.</summary>
		protected static bool HitFrom(DamageInfo d, GameObject template)
		{
			GameObject src = d != null && d.m_source != null ? d.m_source.m_source : null;
			return src != null && template != null && ModUtil.PrefabName(src) == template.name;
		}
	}

	/// <summary>
	/// The whole damage channel in two directions - the hero into a
	/// BelBehaviour body, and such a body into the hero - routed through
	/// its scaling and notification hooks.
	/// </summary>
	[HarmonyPatch(typeof(Health), "Damage", new Type[] { typeof(DamageInfo), typeof(bool) })]
	internal static class Patch_BelMoraHits
	{
		[HarmonyPriority(Priority.High)]
		private static bool Prefix(Health __instance, DamageInfo damage, bool hitFriendly, bool __runOriginal)
		{
			if (!__runOriginal) return false;
			if (damage == null || damage.m_source == null || damage.m_amount <= 0f || damage.m_isDamageFromStatus)
				return true;

			GameObject hero = ModUtil.Hero();
			if (hero == null || !__instance.IsAlive()) return true;

			if (__instance.gameObject == hero)
			{
				GameObject atk = damage.m_source.m_sourceOwner;
				var b = atk != null ? atk.GetComponent<BelBehaviour>() : null;
				if (b == null || !b.Alive) return true;
				if (!__instance.CanDamage(damage.m_source, hitFriendly)) return true;
				damage.m_amount *= b.HitOnHeroScale(damage);
				b.OnHitHero(damage);
				return true;
			}

			BelBehaviour hit = __instance.GetComponent<BelBehaviour>();
			if (hit == null || !hit.Alive || damage.m_source.m_sourceOwnerPlayer != hero) return true;
			if (!__instance.CanDamage(damage.m_source, hitFriendly)) return true;

			damage.m_amount *= hit.HeroHitScale(damage);
			hit.OnHeroHit(damage);
			return true;
		}
	}
}
