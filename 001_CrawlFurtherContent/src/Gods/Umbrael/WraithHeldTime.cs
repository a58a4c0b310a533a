/*
 * Lets a wraith delay the hero's damage. Time Out opens a 3 s window in which HoldHitOnHero sums
 * and counts every hit. Meanwhile a sand glass above him steps through twelve drain frames,
 * switching to the held set once a hit is caught. Release shows a shadow at 2.5 s. At 3 s it
 * closes the window, drops the glass and spawns a column dealing base, sum and a share per hit.
 * Sandfall is a separate shadow and column of fixed 0.9 damage. m_until = -99 means nothing is
 * held.
 */
using System.Collections;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael {
	/// <summary>
	/// <b>Time Out</b> puts a glass on the hero that holds the hits
	/// he takes for 3 seconds; then a shadow marks where he stands
	/// and a column drops there for the base, the held damage and a
	/// share per held hit. <b>Sandfall</b> (V) shadows him and half
	/// a second later drops a column of fixed damage where he was.
	/// </summary>
	public class WraithHeldTime : UmbraelBehaviour {
		public const float Held = 3f;
		public const float Shadow = 0.5f;
		public const float PerHit = 0.2f;
		public const float Base = 0.5f;
		public const float GlassY = 26f;
		float m_held;
		int m_count;
		bool m_lit;
		GameObject m_glass;
		GameObject m_on;
		float m_start = -99f;
		float m_until = -99f;

		protected override void OnEnable() {
			base.OnEnable();
			m_until = -99f;
		}

		/// Time Out. A glass on the hero holds his hits.
		public void ModUmbTimeOut() {
			GameObject hero = ModUtil.Hero();
			if (hero == null) {
				return;
			}
			// A repeat cancels the pending release and drops the old glass, so the hold starts
			// fresh with nothing held.
			StopCoroutine("Release");
			DropGlass();
			m_on = hero;
			m_held = 0f;
			m_count = 0;
			m_lit = false;
			m_start = Time.time;
			m_until = m_start + Held;
			if (UmbraelFx.SandGlass != null) {
				// Rides the hero until it breaks.
				m_glass = ModAttach.Spawn(UmbraelFx.SandGlass, hero,
					new Vector2(0f, GlassY), 0.05f, true);
			}
			ShowFrame();
			StartCoroutine("Release");
		}
		void Update() {
			// The sand drains over the hold, one of twelve frames.
			if (m_glass != null) {
				ShowFrame();
			}
		}
		int m_frame = -1;
		void ShowFrame() {
			exSpriteAnimClip[] clips = m_lit
				? UmbraelFx.SandDrainHeld : UmbraelFx.SandDrain;
			if (clips == null) {
				return;
			}
			// The elapsed share of the hold picks one of 12 frames: 1.6 s in gives 1.6 / 3 * 12 =
			// 6.4, which is frame 6, clamped to 0..11.
			int f = Mathf.Clamp((int)((Time.time - m_start) / Held * 12f), 0, 11);
			// Adding 100 when lit makes the switch to the held clips replay even at the same frame
			// index.
			int key = f + (m_lit ? 100 : 0);
			if (key == m_frame) {
				return;
			}
			m_frame = key;
			UmbraelFx.Play(m_glass, clips[f]);
		}
		protected override void OnDisable() {
			base.OnDisable();
			DropGlass();
			m_until = -99f;
		}
		void DropGlass() {
			// The glass is handed back through the hero it rides on, and only when both are known.
			if (m_glass != null && m_on != null) {
				ModAttach.Drop(m_glass, m_on);
			}
			m_glass = null;
			m_frame = -1;
		}
		public override bool HoldHitOnHero(DamageInfo d) {
			// Inside the window every hit's amount and count accumulate and true is returned;
			// after m_until it returns false.
			if (Time.time > m_until) {
				return false;
			}
			m_held += d.m_amount;
			m_count++;
			m_lit = true; // the glass shows that a hit is held
			return true;
		}

		/// <summary>
		/// Sandfall (V). The shadow, then half a second later a
		/// column of fixed damage where the hero was.
		/// </summary>
		public const float SandfallHit = 0.9f;

		public void ModUmbSandfall() {
			if (!Alive || ModUtil.Hero() == null) {
				return;
			}
			// The hero's position is captured now, so the column falls where he stood even if he
			// moves away.
			StartCoroutine(Sandfall(ModUtil.Hero().transform.position));
		}

		IEnumerator Sandfall(Vector2 at) {
			if (UmbraelFx.SandShadow != null) {
				SystemPool.Spawn(UmbraelFx.SandShadow, at);
			}
			yield return new WaitForSeconds(Shadow);
			if (UmbraelFx.SandColumn == null) {
				yield break;
			}
			// The fixed hit, not what he has taken.
			GameObject col = FxFactory.SpawnOwned(UmbraelFx.SandColumn, at, Own, 0f);
			DamageEffect de = col != null ? col.GetComponent<DamageEffect>() : null;
			if (de != null) {
				R.Set(de, "m_damage", SandfallHit);
			}
		}
		IEnumerator Release() {
			// Held - Shadow = 2.5 s, then the 0.5 s shadow, so the column lands when the 3 s hold
			// ends.
			yield return new WaitForSeconds(Held - Shadow);
			// If the hero is gone or the wraith died, the hold just ends and the held damage is
			// discarded.
			if (m_on == null || !Alive) {
				m_until = -99f;
				DropGlass();
				yield break;
			}
			// The spot is fixed when the shadow appears, not when the column drops.
			Vector2 at = m_on.transform.position;
			if (UmbraelFx.SandShadow != null) {
				SystemPool.Spawn(UmbraelFx.SandShadow, at);
			}
			yield return new WaitForSeconds(Shadow);
			// The window closes before the column spawns, so hits after this point, the column's
			// included, are not held.
			m_until = -99f;
			DropGlass();
			if (UmbraelFx.SandColumn == null) {
				yield break;
			}
			GameObject col = FxFactory.SpawnOwned(UmbraelFx.SandColumn, at, Own, 0f);
			DamageEffect de = col != null ? col.GetComponent<DamageEffect>() : null;
			if (de != null) {
				// The base, everything held, and a share per held hit.
				R.Set(de, "m_damage", Base + m_held + PerHit * m_count);
			}
		}
	}
}
