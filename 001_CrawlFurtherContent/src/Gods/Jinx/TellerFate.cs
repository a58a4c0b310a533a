using CrawlFurther.Content.Gods.BelMora;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
	/// <summary>The Fortune teller, and her sealed prediction.
	/// When her special is ready she draws a future - Egg, Cross or Gold -
	/// and wears it: her idle, run and cast clips show which one is coming
	/// while it is ready or she is attacking.
	/// ModJinxForetell seals the drawn future into a mark at the hero.</summary>
	public class TellerFate : JinxBehaviour
	{
		public static exSpriteAnimClip[] FateIdle; // Egg, Cross, Gold
		public static exSpriteAnimClip[] FateRun;
		public static exSpriteAnimClip[] FateCast;

		private int m_fate = -1;
		private bool m_shown;

		protected override void OnEnable()
		{
			base.OnEnable(); m_fate = -1; m_shown = false;
		}

		private void Update()
		{
			if (!Alive) return;

			// the future is drawn once the special comes ready
			bool ripe = Body.HasSpecialAttack() && Body.GetSpecialReady();
			if (ripe && m_fate < 0) m_fate = Random.Range(0, 3);

			bool show = m_fate >= 0 && (ripe || InAttack);
			if (show == m_shown) return;
			m_shown = show;

			// the stance moves WITH the future
			if (show && FateIdle != null)
			{
				SetStance(FateIdle[m_fate], FateRun[m_fate]);
				SetSpecialClip(FateCast[m_fate]);
			}
			else SetStance(null, null);
		}

		/// <summary>Consume the sealed future, or draw one if none is waiting.</summary>
		public int TakeFate()
		{
			int f = m_fate >= 0 ? m_fate : Random.Range(0, 3);
			m_fate = -1;
			return f;
		}

		/// <summary>The mod wire: seals the future into a mark at the hero.</summary>
		public void ModJinxForetell()
		{
			if (!Alive || JinxFx.FateMark == null) return;
			var go = FxFactory.SpawnOwned(JinxFx.FateMark, HeroPos, Own, 0f);
			var mark = go != null ? go.GetComponent<FateMarkFx>() : null;
			if (mark != null) mark.Seal(TakeFate());
		}
	}
}
