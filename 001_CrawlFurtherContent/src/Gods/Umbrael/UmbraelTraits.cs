/*
 * Builds the trait set for Umbrael's monsters by pointing the hidden test at DarknessFx.Covers and
 * adding UmbraelMonster to the set.
 */
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Umbrael {
	/// <summary>
	/// Umbrael's monster traits: her monsters are hidden wherever
	/// the dark covers them.
	/// </summary>
	public class UmbraelTraits : MonsterTraits {
		public UmbraelTraits() {
			hiddenAt = DarknessFx.Covers;
			Add<UmbraelMonster>();
		}
	}
}
