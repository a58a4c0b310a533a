/*
 * Keeps a pooled bush trailing behind the behemoth and swings it as a whip. Update spawns it
 * lazily and eases it toward 20 units behind the heading, clamped to 26. It also watches a
 * smoothed speed and a sampled heading for a hard brake or a sharp turn. Those events, Q and the
 * slam run the Swing coroutine, which pulls the bush taut, spawns the hit, hides it for 0.25 s and
 * sets it behind again. m_swinging stops placement and new swings meanwhile; m_ready spaces swings
 * by 1.4 s.
 */
using System.Collections;
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
	/// <summary>
	/// The behemoth drags a bush on a rope: it trails 20 units
	/// behind its heading. A sharp turn or a hard brake swings the
	/// bush as a whip, with a cooldown between swings. Q whips the
	/// bush on demand; the slam swings it with the big hit.
	/// </summary>
	public class BehemothBush : SylveneBehaviour {
		public const float Trail = 20f;
		public const float TautTime = 0.15f;
		public const float Cooldown = 1.4f;
		public const float TurnDeg = 80f;
		GameObject m_bush;
		exSpriteAnimation m_bushAnim;
		exSprite m_bushSprite;
		/// <summary>
		/// This is the bush's logical position, which Place writes to its transform.
		/// </summary>
		Vector2 m_bushPos;
		/// <summary>
		/// The heading is resampled every 0.12 s while moving, so a turn is measured against a
		/// slightly older direction.
		/// </summary>
		Vector2 m_lastDir;
		float m_lastSpeed;
		/// <summary>
		/// Earliest time an automatic swing may fire; each swing sets it 1.4 s ahead.
		/// </summary>
		float m_ready;
		float m_turnClock;
		bool m_swinging;

		protected override void OnEnable() {
			base.OnEnable();
			m_bush = null;
			m_swinging = false;
			m_ready = 0f;
			m_lastSpeed = 0f;
			m_lastDir = Vector2.zero;
		}

		protected override void OnDisable() {
			base.OnDisable();
			DropBush();
		}

		void Update() {
			// A dead behemoth despawns its bush and does nothing more.
			if (!Alive) {
				DropBush();
				return;
			}
			// Spawning is retried every frame until the pool yields a bush.
			if (m_bush == null) {
				SpawnBush();
			}
			if (m_bush == null) {
				return;
			}
			Vector2 vel = Move != null ? Move.GetVelocity() : Vector2.zero;
			float speed = vel.magnitude;
			// Below 1 unit of speed the last sampled heading is used, or -Face if none has been
			// sampled yet.
			Vector2 dir = speed > 1f ? vel / speed : (m_lastDir.sqrMagnitude > 0f ? m_lastDir : -Face);
			if (!m_swinging) {
				// With the exponential factor the bush closes about 9.5% of the gap per frame at
				// 60 fps (1 - e^-0.1), the same rate per second at any frame rate.
				Vector2 goal = Me - dir * Trail;
				// The bush follows its place behind, smoothed.
				m_bushPos = Vector2.Lerp(m_bushPos, goal, 1f - Mathf.Exp(-6f * Time.deltaTime));
				// It never trails farther than the rope.
				if ((m_bushPos - Me).magnitude > 26f) {
					// The rope allows 6 units of lag past Trail before the bush is pulled in.
					m_bushPos = Me
						+ (m_bushPos - Me).normalized * 26f;
				}
				Place();
				// Automatic swings wait for the cooldown and never start during an attack.
				if (Time.time >= m_ready && !InAttack) {
					// A brake is a smoothed speed above 35 that drops below 8 now; a turn is speed
					// above 30 with the heading more than 80 degrees off the sample.
					bool brake = m_lastSpeed > 35f && speed < 8f;
					bool turn = speed > 30f && m_lastDir.sqrMagnitude > 0f
						&& Vector2.Angle(m_lastDir, dir) > TurnDeg;
					if (brake || turn) {
						StartCoroutine(Swing(SylveneFx.BushSwing));
					}
				}
			}
			if (speed > 1f) {
				m_turnClock += Time.deltaTime;
				if (m_turnClock > 0.12f) {
					m_lastDir = dir;
					m_turnClock = 0f;
				}
			}
			// Half-step smoothing: running at 40 then stopping leaves 40 for this frame's brake
			// test, then 20, 10 and 5, so a single stop fires one brake.
			m_lastSpeed = Mathf.Lerp(m_lastSpeed, speed, 0.5f);
		}

		/// <summary>
		/// Q. Whips the bush.
		/// </summary>
		public void ModSylBushWhip() {
			if (!Alive || m_bush == null) {
				return;
			}
			if (m_swinging) {
				return;
			}
			// m_swinging is false here, so no swing is cut off by stopping every coroutine.
			StopAllCoroutines();
			StartCoroutine(Swing(SylveneFx.BushSwing));
		}

		/// <summary>
		/// The slam: the same swing with the big hit.
		/// </summary>
		public void ModSylBushSlam() {
			if (!Alive || m_bush == null) {
				return;
			}
			if (m_swinging) {
				return;
			}
			StopAllCoroutines();
			StartCoroutine(Swing(SylveneFx.BushSwingBig));
		}

		IEnumerator Swing(GameObject hit) {
			m_swinging = true;
			// The cooldown counts from the start of the swing, not its end.
			m_ready = Time.time + Cooldown;
			if (m_bushAnim != null && SylveneFx.BushTaut != null) {
				m_bushAnim.Play(SylveneFx.BushTaut);
			}
			yield return new WaitForSeconds(TautTime);
			// If the monster dies while taut, the swing ends; Update despawns the bush on the next
			// frame.
			if (!Alive) {
				m_swinging = false;
				yield break;
			}
			if (hit != null) {
				// The hit spawns at the monster, turned 180 degrees when Side is negative.
				FxFactory.SpawnOwned(hit, Me, Own, Side < 0f ? 180f : 0f);
			}
			// The bush hides while the lash is out and comes back
			// behind the monster afterwards.
			if (m_bushSprite != null) {
				m_bushSprite.enabled = false;
			}
			yield return new WaitForSeconds(0.25f);
			// After the lash the bush is reset straight behind the facing, 20 units back.
			m_bushPos = Me - Face * Trail;
			if (m_bushSprite != null) {
				m_bushSprite.enabled = true;
			}
			if (m_bushAnim != null && SylveneFx.BushDrag != null) {
				m_bushAnim.Play(SylveneFx.BushDrag);
			}
			Place();
			m_swinging = false;
		}

		void SpawnBush() {
			if (SylveneFx.Bush == null) {
				return;
			}
			m_bushPos = Me - Face * Trail;
			m_bush = SystemPool.Spawn(SylveneFx.Bush, m_bushPos);
			if (m_bush == null) {
				return;
			}
			// The taut clip has to be on the bush's own animation
			// before it can be played there.
			m_bushAnim = m_bush.GetComponent<exSpriteAnimation>();
			m_bushSprite = m_bush.GetComponent<exSprite>();
			if (m_bushSprite != null) {
				m_bushSprite.enabled = true;
			}
			if (m_bushAnim != null) {
				if (SylveneFx.BushTaut != null
					&& m_bushAnim.GetAnimation(SylveneFx.BushTaut.name) == null) {
					m_bushAnim.AddAnimation(SylveneFx.BushTaut);
				}
				if (SylveneFx.BushDrag != null) {
					m_bushAnim.Play(SylveneFx.BushDrag);
				}
			}
			Place();
		}

		void Place() {
			if (m_bush == null) {
				return;
			}
			Vector3 p = m_bush.transform.position;
			m_bush.transform.position = new Vector3(m_bushPos.x, m_bushPos.y, p.z);
			// Flip it by which side of the monster it is on.
			Vector3 s = m_bush.transform.localScale;
			// A bush left of the monster keeps positive scale and one to the right is mirrored;
			// Abs keeps the size of its x scale.
			float flip = Me.x >= m_bushPos.x ? 1f : -1f;
			m_bush.transform.localScale = new Vector3(Mathf.Abs(s.x) * flip, s.y, s.z);
		}

		void DropBush() {
			if (m_bush == null) {
				return;
			}
			GameObject b = m_bush;
			// The field is cleared first; the bush goes back to the pool only while active and no
			// deload is running.
			m_bush = null;
			if (b.activeInHierarchy && !SystemMain.GetDeloadInProgress()) {
				SystemPool.Despawn(b);
			}
		}
	}
}
