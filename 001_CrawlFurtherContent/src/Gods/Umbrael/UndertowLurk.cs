/*
 * Gives an Umbrael monster two moves. Riptide pulls the hero in when he is within 90 units. Lurk
 * finds the nearest other live monster within 60 units and rides under it with ink, invincible and
 * without collision. The ride lasts 4 s, or 3 s alone, and ends early after two bites or if the
 * ally dies. The coroutine, BlockHeroHit and OnDisable share m_riding, m_under and m_ink, and
 * OnDisable tidies up a ride that is cut off.
 */
using System.Collections;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael {
	/// <summary>
	/// <b>Riptide</b> (C) pulls a nearby hero in. <b>Lurk</b> (V)
	/// goes under the nearest live monster within reach, or stays
	/// alone when there is none; while it rides it cannot be hit,
	/// and it bites the hero up to twice when he comes close, then
	/// surfaces.
	/// </summary>
	public class UndertowLurk : UmbraelBehaviour {
		public const float Reach = 60f;
		public const float Ride = 4f;
		public const float Alone = 3f;
		public const float BiteRange = 24f;
		public const float BiteGap = 0.7f;
		public static exSpriteAnimClip LurkClip;
		public static exSpriteAnimClip BiteClip;
		public static exSpriteAnimClip SurfaceClip;
		GameObject m_ink;
		Transform m_under;
		/// <summary>
		/// True for the whole Lurk coroutine; it blocks hero hits and stops a second Lurk from
		/// starting.
		/// </summary>
		bool m_riding;
		/// Passed to the Riptide pull.
		public const float Riptide = 150f;

		protected override void OnEnable() {
			base.OnEnable();
			m_riding = false;
			m_under = null;
		}

		/// Riptide. Pulls the hero in when he is within 90 units.
		public void ModUmbRiptide() {
			GameObject hero = ModUtil.Hero();
			// 90 * 90 = 8100 compared against the squared distance.
			if (!Alive || hero == null || ((Vector2)hero.transform.position - Me).sqrMagnitude > 90f * 90f) {
				return;
			}
			ModUtil.Pull(hero, Me, Riptide);
		}

		protected override void OnDisable() {
			base.OnDisable();
			DropInk();
			// Collision was turned off for the ride; turn it back on.
			if (m_riding && Body != null) {
				Body.AnimCollideOn();
			}
			m_riding = false;
		}

		private void DropInk() {
			if (m_ink != null) {
				// Ink attached to an ally is handed back through ModAttach.Drop; free ink goes
				// back to the pool only while it is active and no deload is running.
				if (m_under != null) {
					ModAttach.Drop(m_ink, m_under.gameObject);
				} else if (m_ink.activeInHierarchy && !SystemMain.GetDeloadInProgress()) {
					SystemPool.Despawn(m_ink);
				}
			}
			m_ink = null;
		}

		/// Hits from the hero are blocked while it rides.
		public override bool BlockHeroHit(DamageInfo d) {
			return m_riding;
		}

		/// Lurk. Goes under the nearest live monster within reach,
		/// or alone when none is near.
		public void ModUmbLurk() {
			if (m_riding) {
				return;
			}
			ModMonster best = null;
			// 3600 is Reach squared (60 * 60), and the test is strict, so a monster 60 or more
			// units away is ignored and best stays null for a lone lurk.
			float bestD = 3600f;
			foreach (ModMonster m in Object.FindObjectsOfType<ModMonster>()) {
				// Skips destroyed entries, this monster itself and dead ones.
				if (m == null || m == Monster || !m.Alive) { continue; }
				float d = ((Vector2)m.transform.position - Me).sqrMagnitude;
				if (d < bestD) {
					bestD = d;
					best = m;
				}
			}
			StartCoroutine(Lurk(best));
		}

		IEnumerator Lurk(ModMonster ally) {
			m_riding = true;
			BodyEvent("AnimStartInvincibility");
			BodyEvent("AnimCollideOff");
			m_under = ally != null ? ally.transform : null;
			if (UmbraelFx.InkUnder != null) {
				m_ink = ally != null
					? ModAttach.Spawn(UmbraelFx.InkUnder, ally.gameObject, Vector2.zero, -0.02f, true)
					: SystemPool.Spawn(UmbraelFx.InkUnder, Me);
			}
			// A shorter hunt when there is nothing to ride.
			float end = Time.time + (ally != null ? Ride : Alone);
			// Starting at zero lets the first bite land as soon as the hero is in range.
			float next = 0f;
			int bites = 0;
			bool looped = false;
			Hold(LurkClip, end - Time.time);
			while (Time.time < end && bites < 2 && Alive) {
				// end minus the ride length is the start time, so with Ride 4 and end = t0 + 4 the
				// ink switches to its loop once Time passes t0 + 0.2.
				if (!looped && m_ink != null
					&& Time.time > end - (ally != null ? Ride : Alone) + 0.2f) {
					UmbraelFx.Play(m_ink, UmbraelFx.InkLoop);
					looped = true;
				}
				// Bites happen only while riding an ally; a lone lurk just waits out its 3 s.
				if (ally != null) {
					if (!ally.Alive || !ally.gameObject.activeInHierarchy) { break; }
					// Stand just under it.
					ModUtil.Teleport(gameObject, (Vector2)ally.transform.position + new Vector2(0f, -1f));
					Vector2 hero = HeroPos - Me;
					// The hero must be within 24 units (squared 576), and bites are spaced at
					// least BiteGap 0.7 s apart.
					if (Time.time >= next && hero.sqrMagnitude < BiteRange * BiteRange) {
						next = Time.time + BiteGap;
						bites++; Monster.FaceHero();
						Hold(BiteClip, 0.45f);
						if (UmbraelFx.VenomBite != null) {
							// The venom spawns 8 units toward the hero and 8 up, turned to face
							// him.
							FxFactory.SpawnOwned(UmbraelFx.VenomBite, Me + hero.normalized * 8f + new Vector2(0f, 8f),
								Own, AngleTo(Me, HeroPos));
						}
						yield return new WaitForSeconds(0.45f);
						if (Time.time < end) { Hold(LurkClip, end - Time.time); }
						// The bite wait has already yielded, so the loop skips the frame yield.
						continue;
					}
				}
				yield return null;
			}
			if (m_ink != null) {
				UmbraelFx.Play(m_ink, UmbraelFx.InkFade);
			}
			// This gives the fade clip 0.25 s before the ink is dropped.
			yield return new WaitForSeconds(0.25f);
			DropInk();
			m_under = null;
			m_riding = false;
			BodyEvent("AnimStopInvincibility");
			BodyEvent("AnimCollideOn");
			// A monster that died during the ride does not play the surface clip.
			if (Alive) {
				Hold(SurfaceClip, 0.45f);
			}
		}
	}
}
