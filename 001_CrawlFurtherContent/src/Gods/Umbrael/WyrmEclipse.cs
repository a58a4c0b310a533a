/*
 * Runs the wyrm's eclipse as one coroutine. It sets a disc stance, scales speed by 1.3, calls
 * NextBasic(1) and attaches a corona. It then spawns a corona hit every half second for three
 * seconds. At the end it resets stance, speed and NextBasic and spawns a burst. OnDisable detaches
 * the corona if the wyrm leaves partway.
 */
using System.Collections;
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Umbrael {
	/// <summary>
	/// <b>Eclipse</b> (V): for three seconds the wyrm moves faster
	/// under a corona that hits around it every half second; when
	/// it ends, its speed goes back to normal and it bursts.
	/// </summary>
	public class WyrmEclipse : UmbraelBehaviour {
		public const float Length = 3f;
		public const float Pulse = 0.5f;
		public const float Haste = 1.3f;
		public static exSpriteAnimClip DiscClip;
		public static exSpriteAnimClip BurstClip;
		GameObject m_corona;
		protected override void OnDisable() {
			base.OnDisable();
			// The corona leaves with it.
			DropCorona();
		}
		void DropCorona() {
			if (m_corona != null) {
				ModAttach.Drop(m_corona, gameObject);
			}
			m_corona = null;
		}
		/// Eclipse.
		public void ModUmbEclipse() {
			// Stopping by name first means a repeat restarts the eclipse rather than running two.
			StopCoroutine("Eclipse");
			DropCorona();
			StartCoroutine("Eclipse");
		}
		IEnumerator Eclipse() {
			SetStance(DiscClip, DiscClip);
			SpeedScale(Haste);
			NextBasic(1);
			if (UmbraelFx.Corona != null) {
				// The corona rides the monster itself.
				m_corona = ModAttach.Spawn(UmbraelFx.Corona,
					gameObject, Vector2.zero, 0.05f, true);
			}
			// Hits come at t = 0, 0.5 and on to 2.5: six pulses over three seconds.
			for (float t = 0f; t < Length; t += Pulse) {
				if (UmbraelFx.CoronaHit != null && Alive) {
					FxFactory.SpawnOwned(UmbraelFx.CoronaHit, Me, Own, 0f);
				}
				yield return new WaitForSeconds(Pulse);
				if (!Alive) {
					// Death mid-eclipse only drops the corona and ends without the burst.
					DropCorona();
					yield break;
				}
			}
			DropCorona();
			SetStance(null, null);
			SpeedScale(1f);
			NextBasic(0);
			Hold(BurstClip, 0.5f);
			if (UmbraelFx.EclipseBurst != null) {
				FxFactory.SpawnOwned(UmbraelFx.EclipseBurst, Me, Own, 0f);
			}
		}
	}
}
