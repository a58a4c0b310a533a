using CrawlFurther.Content.Gods.BelMora;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
	/// <summary>The Dealer, and what stays in his hand.
	/// After two deals the ace is loaded: his next basic swing is the
	/// second attack. The marker shows while it is loaded.</summary>
	public class SharpAce : JinxBehaviour
	{
		private int m_deals;

		protected override void OnEnable()
		{
			base.OnEnable();
			m_deals = 0;
			Show(false);
		}

		private void Show(bool ace)
		{
			NextBasic(ace ? 1 : 0);
			if (JinxFx.AceReady != null)
				ModInd.Set(gameObject, JinxFx.AceReady, ace && Alive, 0f);
		}

		public void ModJinxDealt()
		{
			m_deals++;
			Show(m_deals >= 2);
		}

		/// <summary>Wired to the throw start, whatever it was: the loop restarts.</summary>
		public void ModJinxAceThrown()
		{
			m_deals = 0;
			Show(false);
		}
	}
}
