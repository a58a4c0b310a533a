using CrawlFurther.Content.Gods.BelMora;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
	/// <summary>The Roller, and her wager game.
	/// ModJinxAllIn: the Roller lays a gold pot on the floor, 2.5s to spend:
	///   paid       -> she pays out her chip stake, a sprayed fan toward the
	///                 hero
	///   struck     -> busts, the stake is lost and she is held
	/// Chip hits raise her stake (6 max): a bigger fan.</summary>
	public class RollerPot : JinxBehaviour
	{
		public const int MaxStake = 6;
		public const int BaseChips = 2;
		public const float PotTime = 2.5f;
		public const float BustTime = 1.5f;
		public const float FanStep = 9f;   // degrees between fanned chips

		public static exSpriteAnimClip BustClip;

		private int m_stake;
		private JinxPotFx m_pot;

		protected override void OnEnable()
		{
			base.OnEnable(); m_stake = 0; m_pot = null;
			StartCoroutine(ShowLater());
		}

		private System.Collections.IEnumerator ShowLater()
		{
			yield return null;
			Show();
		}

		private void Show()
		{
			if (JinxFx.Stake != null)
				ModInd.Count(gameObject, JinxFx.Stake, Alive ? m_stake + 1 : 0);
		}

		/// <summary>A chip of hers reaching the hero feeds the stake.</summary>
		private void MsgOnAttackContact(DamageInfo d)
		{
			if (d == null || d.m_source == null || d.m_source.m_source == null || !Alive) return;
			if (d.m_victim == null || d.m_victim != ModUtil.Hero()) return;
			if (d.m_source.m_source.GetComponent<JinxChipTag>() == null) return;
			if (m_stake >= MaxStake) return;
			m_stake++;
			Show();
		}

		/// <summary>The mod wire. Lays the pot in front of her; one at a time.</summary>
		public void ModJinxAllIn()
		{
			if (!Alive || JinxFx.Pot == null) return;
			if (m_pot != null) m_pot.Bust();

			var spot = ModUtil.SafePoint(Me, Me + new Vector2(Side * 18f, 0f), 3f);
			var go = FxFactory.SpawnOwned(JinxFx.Pot, spot, Own, 0f);
			m_pot = go != null ? go.GetComponent<JinxPotFx>() : null;
			if (m_pot != null) m_pot.Bind(this, PotTime);
		}

		/// <summary>Pot side: the hero kept her hands off it.</summary>
		public void PotPaid(JinxPotFx pot)
		{
			if (pot != m_pot) return;
			m_pot = null;
			if (!Alive || JinxFx.ChipSpray == null) return;

			Vector2 from = pot.transform.position + new Vector3(0f, 4f);
			int n = BaseChips + m_stake;
			float aim = AngleTo(from, HeroPos + new Vector2(0f, 6f));
			for (int i = 0; i < n; i++)
				FxFactory.SpawnOwned(JinxFx.ChipSpray, from, Own, aim + (i - (n - 1) * 0.5f) * FanStep);
			m_stake = 0;
			Show();
		}

		/// <summary>Hero contact busts the pot: the stake is lost and she is held.</summary>
		public override void OnHeroHit(DamageInfo d)
		{
			if (m_pot == null) return;
			var pot = m_pot; m_pot = null;
			pot.Bust();
			m_stake = 0; Show();
			StartCoroutine(Bust());
		}

		private System.Collections.IEnumerator Bust()
		{
			yield return null;
			Hold(BustClip, BustTime);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (m_pot != null) m_pot.Bust();
			m_pot = null;
		}
	}
}
