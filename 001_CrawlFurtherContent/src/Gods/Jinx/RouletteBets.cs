using CrawlFurther.Content.Gods.BelMora;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
	/// <summary>The Cheat, and his roulette wagers.
	/// ModJinxBets: plants the bet mark on the hero's spot.
	/// ModJinxBallDrop: calls Red (every other wedge) / Black (the alternate),
	/// then that bank of the ring fires after a beat - 0.4s to step off.
	/// Zero is neither: it heals him and the whole ring fires.</summary>
	public class RouletteBets : JinxBehaviour
	{
		public const int Wedges = 8;
		public const float CallTime = 0.4f;
		public const float ZeroHeal = 1f;
		public const float ZeroChance = 0.125f; // 1 in 8

		public const float WedgeRx = 21f;  // the oval ring around the mark
		public const float WedgeRy = 9.4f;

		private Vector2 m_centre;
		private GameObject m_mark;

		protected override void OnDisable()
		{
			base.OnDisable();
			ClearMark();
		}

		private void ClearMark()
		{
			if (m_mark != null && m_mark.activeInHierarchy && !SystemMain.GetDeloadInProgress())
				SystemPool.Despawn(m_mark);
			m_mark = null;
		}

		public void ModJinxBets()
		{
			if (!Alive) return;
			ClearMark();
			m_centre = HeroPos;
			if (JinxFx.BetMark != null) m_mark = SystemPool.Spawn(JinxFx.BetMark, m_centre);
		}

		public void ModJinxBallDrop()
		{
			if (!Alive) { ClearMark(); return; }

			// zero 1 time in 8, otherwise red or black evenly
			int call = Random.value < ZeroChance ? 2 : Random.Range(0, 2);
			ClearMark();

			var cue = JinxFx.BetCall != null ? JinxFx.BetCall[call] : null;
			if (cue != null && JinxFx.BetCall[call] != null) SystemPool.Spawn(cue, m_centre);

			if (call == 2 && Hp != null) // zero is his lucky day
			{
				Hp.Heal(ZeroHeal);
				ModInd.Heal(gameObject);
			}
			StartCoroutine(Erupt(call, m_centre, Own));
		}

		private System.Collections.IEnumerator Erupt(int call, Vector2 centre, DamageSource src)
		{
			yield return new WaitForSeconds(CallTime);

			var prefab = JinxFx.WedgeBurst != null ? JinxFx.WedgeBurst[call] : null;
			if (prefab == null) yield break;
			for (int i = 0; i < Wedges; i++)
			{
				// index even = Red, odd = Black
				bool even = (i % 2) == 0;
				if (call == 0 && !even) continue;
				if (call == 1 && even) continue;

				float a = ((i * 45f) - 90f) * Mathf.Deg2Rad;
				var at = centre + new Vector2(WedgeRx * Mathf.Cos(a), -WedgeRy * Mathf.Sin(a));
				FxFactory.SpawnOwned(prefab, ModUtil.SafePoint(centre, at, 2f), src, 0f);
			}
		}
	}
}
