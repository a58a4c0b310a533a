/*
 * Runs the eye's blackout attack as one coroutine: it spawns the blackout, holds the shut clip for
 * 3 s, then the crack clip for 0.5 s, then flashes. A life check follows each wait, so a dead eye
 * never flashes. Only a hero within Radius of the starting spot who is moving fast is dazed.
 */
using System.Collections;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael {
	/// <summary>
	/// <b>Lights Out</b> (V): the eye shuts under a blackout, shows
	/// a warning crack, then opens with a flash. A hero close by who
	/// is moving fast at that moment is dazed.
	/// </summary>
	public class UnblinkingEye : UmbraelBehaviour {
		public const float Dark = 3.5f;
		public const float Warn = 0.5f;
		public const float Radius = 90f;
		public static exSpriteAnimClip ShutClip;
		public static exSpriteAnimClip CrackClip;
		/// Lights Out.
		public void ModUmbLightsOut() {
			// Stopping by name first makes a second trigger restart the sequence from the
			// blackout, so two runs never overlap.
			StopCoroutine("LightsOut");
			StartCoroutine("LightsOut");
		}
		IEnumerator LightsOut() {
			// The position is captured once, so the flash and the range test use where the eye
			// stood when the blackout began.
			Vector2 at = Me;
			if (UmbraelFx.Blackout != null) {
				FxFactory.SpawnOwned(UmbraelFx.Blackout, at, Own, 0f);
			}
			// The two waits add up to Dark: 3 + 0.5 = 3.5 s.
			Hold(ShutClip, 3f);
			yield return new WaitForSeconds(3f);
			if (!Alive) { yield break; }
			Hold(CrackClip, Warn);
			yield return new WaitForSeconds(Warn);
			if (!Alive) { yield break; }
			if (UmbraelFx.EyeFlash != null) {
				SystemPool.Spawn(UmbraelFx.EyeFlash, at);
			}
			GameObject hero = ModUtil.Hero();
			// The squared distance is compared with 90 * 90 = 8100, which avoids a square root.
			if (hero == null || ((Vector2)hero.transform.position - at).sqrMagnitude > Radius * Radius) {
				yield break;
			}
			Rigidbody body = hero.GetComponent<Rigidbody>();
			// A squared speed above 25 means moving faster than 5 units per second, so a hero
			// standing still is spared.
			bool flying = body != null && body.velocity.sqrMagnitude > 25f;
			Player p = hero.GetComponent<Player>();
			if (flying && p != null && ModStatus.Daze != null) {
				p.AddStatus(ModStatus.Daze, Own, "umbeyeopens");
			}
		}
	}
}
