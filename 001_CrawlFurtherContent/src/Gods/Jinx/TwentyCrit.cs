using CrawlFurther.Content.Gods.BelMora;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
	/// <summary>The Outcast, and his Critical Attack.
	/// Rolls d20 up front and shows it over his head.
	/// Below half health he rolls twice and keeps the better (advantage).
	/// 20 -> a crit burst around him.
	/// 2-19 -> d20/4 shards (round up), fanned toward the hero.
	/// 1 -> a fumble, and he is held for 1.2s.</summary>
	public class TwentyCrit : JinxBehaviour
	{
		public const float FumbleTime = 1.2f;
		public const float ShardSpread = 12f;

		public static exSpriteAnimClip FumbleClip; // held under him

		/// <summary>The mod wire: roll d20, telegraph, fire.</summary>
		public void ModJinxCrit()
		{
			if (!Alive) return;
			int roll = Random.Range(1, 21);

			// ADVANTAGE below half health: both dice shown, the better one fires
			bool adv = Hp != null && Hp.GetHealthCurrent() < Hp.GetHealthMax() * 0.5f;
			var head = FloatNumber.OverHead(gameObject, 2f);
			if (adv)
			{
				int second = Random.Range(1, 21);
				int hi = Mathf.Max(roll, second), lo = Mathf.Min(roll, second);
				FloatNumber.Roll(hi, 20, head + new Vector2(-7f, 0f), gameObject);
				FloatNumber.Roll(lo, 20, head + new Vector2(7f, 0f), gameObject);
				if (JinxFx.AdvantageStrike != null)
					SystemPool.Spawn(JinxFx.AdvantageStrike, head + new Vector2(7f, 4f));
				roll = hi;
			}
			else FloatNumber.Roll(roll, 20, head, gameObject);

			if (roll == 20)
			{
				if (JinxFx.CritBurst != null)
					FxFactory.SpawnOwned(JinxFx.CritBurst, Me, Own, 0f); // crit burst round the body
			}
			else if (roll == 1)
			{
				if (JinxFx.Fumble != null)
					SystemPool.Spawn(JinxFx.Fumble, Me + new Vector2(0f, 20f)); // floats, no DamageEffect
				Hold(FumbleClip, FumbleTime);
			}
			else if (JinxFx.D20Shard != null)
			{
				var at = Me + new Vector2(0f, ShardSpread); // shoulder height, not floor level
				int n = (roll + 3) / 4; // d20/4 shards, round up - 1 .. 5

				// fanned round the hero's body
				float aim = AngleTo(at, HeroPos + new Vector2(0f, 6f));
				for (int i = 0; i < n; i++)
					FxFactory.SpawnOwned(JinxFx.D20Shard, at, Own, aim + (i - (n - 1) * 0.5f) * ShardSpread);
			}
		}
	}
}
