using CrawlFurther.Content.Gods.BelMora;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
	/// <summary>The Big spender, and a craps pass.
	/// ModJinxCraps: rolls two dice and throws both at the hero; each die
	/// hits for its own pips.
	/// A 2, 3 or 12 craps out: he is dazed for 1.2s.
	/// Doubles roll him again after a beat, three rolls at most.</summary>
	public class SnakeCraps : JinxBehaviour
	{
		public const float CrapTime = 1.2f;
		public const float PerPip = 0.2f; // damage per pip

		public static exSpriteAnimClip DazedClip; // crapped-out tell

		/// <summary>The mod wire. Each die's damage comes off its own pips.</summary>
		public void ModJinxCraps()
		{
			StopAllCoroutines(); // a fresh come-out replaces any running one
			StartCoroutine(Craps());
		}

		private System.Collections.IEnumerator Craps()
		{
			for (int roll = 0; roll < 3; roll++)
			{
				if (!Alive || JinxFx.SnakeDie == null) yield break;

				var at = ModUtil.SafePoint(Me, Me + new Vector2(Side * 12f, 1f), 2f);
				float fire = AngleTo(at, HeroPos);
				int a = Random.Range(1, 7), b = Random.Range(1, 7);
				Throw(at, fire - 7f, a);
				Throw(at, fire + 7f, b);

				int total = a + b;
				if (total == 2 || total == 3 || total == 12)
				{
					yield return new WaitForSeconds(0.25f);
					Hold(DazedClip, CrapTime);
					yield break;
				}
				if (a != b) yield break;                     // just the roll
				if (roll == 2) yield break;                  // cap it at three

				// doubles - roll again
				yield return new WaitForSeconds(0.45f);      // let the dice land
				SendMessage("ModWildCard", SendMessageOptions.DontRequireReceiver);
			}
		}

		private void Throw(Vector2 from, float angle, int pips)
		{
			var go = FxFactory.SpawnOwned(JinxFx.SnakeDie, from, Own, angle);
			if (go == null) return;

			var fx = go.GetComponent<DamageEffect>();
			if (fx != null) R.Set(fx, "m_damage", PerPip * pips);

			// red the high rolls
			var s = go.GetComponent<exSprite>();
			if (s != null) s.color = Color.Lerp(Color.white, new Color(1f, 0.55f, 0.4f), (pips - 1) / 5f);

			var read = go.GetComponent<RollReadout>() ?? go.AddComponent<RollReadout>();
			read.roll = pips; read.max = 6; read.fromSource = false;
		}
	}
}
