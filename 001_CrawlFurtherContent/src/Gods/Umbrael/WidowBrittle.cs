/*
 * Lets a widow make the hero brittle. Her web move drops the web effect where he stands, and any
 * hit from her fang or web glazes him in the static Brittle state. Brittle keeps one target and
 * one deadline. Strike, called on a later hit, adds 0.6 once if that hit lands within 3 s, then
 * ends the glaze.
 */
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael {
	/// <summary>
	/// <b>Glaze Web</b> (V) lays her glass where the hero is. When
	/// her fang or the web hits him he turns brittle, and his next
	/// hit within a few seconds takes 0.6 more.
	/// </summary>
	public class WidowBrittle : UmbraelBehaviour {
		public void ModUmbGlazeWeb() {
			GameObject hero = ModUtil.Hero();
			if (hero != null && UmbraelFx.GlazeWeb != null) {
				FxFactory.SpawnOwned(UmbraelFx.GlazeWeb, hero.transform.position, Own, 0f);
			}
		}

		public override void OnHitHero(DamageInfo d) {
			if (From(d, UmbraelFx.WidowFang) || From(d, UmbraelFx.GlazeWeb)) {
				Brittle.Glaze(ModUtil.Hero());
			}
		}
	}

	/// The shared brittle state. Public so any other monster's
	/// move can glaze him the same way.
	public static class Brittle {
		public const float Seconds = 3f;
		public const float Crack = 0.6f;
		/// <summary>
		/// Only one hero and one deadline are kept; a new Glaze overwrites them and restarts the 3
		/// s.
		/// </summary>
		static float s_until;
		static GameObject s_on;

		public static void Glaze(GameObject hero) {
			if (hero == null) {
				return;
			}
			s_until = Time.time + Seconds;
			s_on = hero;
			ModInd.Set(hero, UmbraelFx.GlazeInd, true, Seconds);
		}

		/// Called before damage lands: while he is glazed, adds the
		/// crack to this one hit and ends the glaze.
		public static void Strike(GameObject hero, DamageInfo d) {
			// Glazed at t = 10 gives s_until = 13: a hit at 12.5 gains 0.6, while a hit at 13.1 is
			// left alone.
			if (hero != s_on || Time.time > s_until) {
				return;
			}
			// Zeroing the deadline makes the crack apply to a single hit only.
			s_until = 0f;
			d.m_amount += Crack;
			ModInd.Set(hero, UmbraelFx.GlazeInd, false, 0f);
			if (UmbraelFx.GlazeCrack != null) {
				SystemPool.Spawn(UmbraelFx.GlazeCrack, hero.transform.position);
			}
		}
	}
}
