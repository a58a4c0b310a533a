/*
 * Raises a pane between the witch and the hero that turns projectiles. The V move places it
 * halfway to the hero, at most 28 units out. Each frame every pane tests the witch's registered
 * bolts and the hero's nearby shots against its glass box. Bolts are turned at the hero and hero
 * shots are reversed. Each bolt's list and each pane's set make every turn happen only once per
 * pane.
 */
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael {
	/// <summary>
	/// Twilightwitch's looking glass (V). It stands a pane between
	/// her and the hero. Her own bolts that reach it are turned at
	/// the hero; the hero's shots that reach it are sent back.
	/// </summary>
	public class WitchLookingGlass : UmbraelBehaviour {
		public const float Reach = 28f;
		public void ModUmbStandingMirror() {
			if (UmbraelFx.Pane == null) {
				return;
			}
			Vector2 to = HeroPos - Me;
			// Half the distance, capped: a hero 40 away puts the pane at 20, and one 100 away puts
			// it at 28.
			float d = Mathf.Min(Reach, to.magnitude * 0.5f);
			// When the hero is within 1 unit the facing is used, so a near-zero vector is never
			// normalised.
			Vector2 at = ModUtil.SafePoint(Me, Me + (to.sqrMagnitude > 1f
				? to.normalized : Face) * d, 4f);
			FxFactory.SpawnOwned(UmbraelFx.Pane, at, Own, 0f);
		}
	}

	/// <summary>
	/// Her bolts. Each keeps the panes that have already turned
	/// it, so a pane turns a bolt only once.
	/// </summary>
	public class WitchBoltFx : Registered<WitchBoltFx> {
		/// <summary>
		/// This is cleared on enable, so a reused bolt can be turned again.
		/// </summary>
		public readonly System.Collections.Generic.List<MirrorPaneFx> bounced = new System.Collections.Generic.List<MirrorPaneFx>();
		protected override void OnEnable() {
			base.OnEnable();
			bounced.Clear();
		}
	}

	public class MirrorPaneFx : Registered<MirrorPaneFx> {
		public const float HalfWidth = 8f;
		/// Top of the glass above its base; shots turn only below it.
		public const float GlassTop = 18f;
		float m_flashUntil;
		public void Arm() {
			// Clearing the turned set and the flash timer lets a reused pane work from scratch.
			m_turned.Clear();
			m_flashUntil = 0f;
		}
		protected override void OnEnable() {
			base.OnEnable();
			Arm();
		}
		bool OnGlass(Vector2 p) {
			Vector2 to = p - Pos;
			// The box spans 8 units to each side and runs from 3 below the base to 18 above it: an
			// offset of (5, 10) turns a shot, (0, 20) passes over.
			return Mathf.Abs(to.x) <= HalfWidth && to.y >= -3f && to.y <= GlassTop;
		}
		void Flash() {
			// Flashes are limited to one per 0.2 s even when many shots turn at once.
			if (UmbraelFx.PaneFlash == null || Time.time < m_flashUntil) {
				return;
			}
			SystemPool.Spawn(UmbraelFx.PaneFlash, Pos);
			m_flashUntil = Time.time + 0.2f;
		}
		void Update() {
			GameObject hero = ModUtil.Hero();
			if (hero == null) {
				return;
			}
			// Bolts aim 8 units above the hero's position.
			Vector2 aim = (Vector2)hero.transform.position + new Vector2(0f, 8f);
			for (int i = 0; i < Registered<WitchBoltFx>.All.Count; i++) {
				WitchBoltFx b = Registered<WitchBoltFx>.All[i];
				if (b == null || b.bounced.Contains(this) || !OnGlass(b.Pos)) {
					continue;
				}
				b.bounced.Add(this);
				HeroShots.Turn(b.GetComponent<ParticleMotion>(), aim - b.Pos);
				Flash();
			}
			// Hero shots near the middle of the glass are gathered into the reused m_near list.
			m_turned.RemoveWhere(m => m == null || !m.gameObject.activeInHierarchy);
			HeroShots.Near(Pos + new Vector2(0f, 9f), GlassTop, m_near);
			foreach (ParticleMotion m in m_near) {
				if (m_turned.Contains(m) || !OnGlass(m.transform.position)) {
					continue;
				}
				m_turned.Add(m);
				// A reversed shot can still be inside the box on the next frame; the set keeps it
				// from being flipped back.
				HeroShots.Turn(m, -m.GetVelocity());
				Flash();
			}
		}
		readonly System.Collections.Generic.List<ParticleMotion> m_near = new System.Collections.Generic.List<ParticleMotion>();
		readonly System.Collections.Generic.HashSet<ParticleMotion> m_turned = new System.Collections.Generic.HashSet<ParticleMotion>();
	}
}
