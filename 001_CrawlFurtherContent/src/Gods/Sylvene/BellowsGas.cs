/*
 * Gives the behemoth gas throws and a gas lane. The lobs spawn a pooled bladder at his snout,
 * offset ahead by Mouth and mirrored by Side. Each bladder's BladderFx gets the target and owner;
 * the pair throws two, off to either side of the hero. The lane spawns up to five gas tiles along
 * his facing and stops at the first blocked spot.
 */
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Sylvene {
	/// <summary>
	/// Behemoth's gas (V): a bladder is thrown from his snout at
	/// where the hero is. The pair throws two, one to either side
	/// of the hero. Q lays a lane of gas tiles along his heading.
	/// </summary>
	public class BellowsGas : SylveneBehaviour {
		public const int LaneTiles = 5;
		public const float TileStep = 12f;
		/// <summary>
		/// The snout sits 14 units ahead; its x is multiplied by Side to face either way.
		/// </summary>
		static readonly Vector2 Mouth = new Vector2(14f, 0f);

		public void ModSylLob() {
			if (!Alive || SylveneFx.Bladder == null) {
				return;
			}
			Vector2 at = ModUtil.SafePoint(Me, Me
				+ new Vector2(Mouth.x * Side, Mouth.y), 3f);
			GameObject b = SystemPool.Spawn(SylveneFx.Bladder, at);
			BladderFx bf = b != null ? b.GetComponent<BladderFx>() : null;
			if (bf != null) {
				// The target is the hero's position at the moment of the throw.
				bf.Throw(HeroPos, Own);
			}
		}

		/// <summary>
		/// Two bladders, 16 units to either side of the hero across
		/// the line of the throw.
		/// </summary>
		public void ModSylLobPair() {
			if (!Alive || SylveneFx.Bladder == null) {
				return;
			}
			Vector2 at = ModUtil.SafePoint(Me, Me
				+ new Vector2(Mouth.x * Side, Mouth.y), 3f);
			Vector2 to = HeroPos - at;
			Vector2 side = to.sqrMagnitude > 1f
				? new Vector2(-to.y, to.x).normalized : Vector2.up;
			foreach (float e in new[] { -1f, 1f }) {
				GameObject b = SystemPool.Spawn(SylveneFx.Bladder, at);
				BladderFx bf = b != null ? b.GetComponent<BladderFx>() : null;
				if (bf != null) {
					// With the hero straight to the right, side is up, so the bladders land 16
					// units above and 16 below him.
					bf.Throw(HeroPos + side * (16f * e), Own);
				}
			}
		}

		/// <summary>
		/// Q. The gas lane: tiles along his heading, 12 units apart.
		/// </summary>
		public void ModSylLane() {
			if (!Alive || SylveneFx.GasTile == null) {
				return;
			}
			Vector2 dir = Face;
			for (int i = 0; i < LaneTiles; i++) {
				// Tiles fall at 10, 22, 34, 46 and 58 units out.
				Vector2 at = Me + dir * (10f + TileStep * i);
				// The lane stops at a wall.
				if (!ModUtil.Clear(Me, at)) {
					break;
				}
				FxFactory.SpawnOwned(SylveneFx.GasTile, at, Own, 0f);
			}
		}
	}
}
