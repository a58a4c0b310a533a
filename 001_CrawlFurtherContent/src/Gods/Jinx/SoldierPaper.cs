using CrawlFurther.Content.Gods.BelMora;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
	/// <summary>The Guard, and his edge.
	/// When the hero aims at him for 0.25s he goes on edge for 1.5s.
	/// While he holds edge shots are blocked, and a melee hit lands for
	/// 1.5x but breaks the stance. After the edge he rests 1.5s before
	/// he can be provoked again.
	/// ModJinxDealTraps: up to three trap cards around the hero, nine at
	/// most in play.</summary>
	public class SoldierPaper : JinxBehaviour
	{
		public const float AimTime = 0.25f;
		public const float EdgeTime = 1.5f;
		public const float RestTime = 1.5f;
		public const float SwingBonus = 1.5f;
		public const int MaxTraps = 9;

		public static exSpriteAnimClip EdgeIdle;
		public static exSpriteAnimClip EdgeRun;

		private float m_aimed;
		private float m_edgeUntil; // >0: on edge, flattens at this time
		private float m_restUntil; // on-edge shape is broken until then

		private bool Edge { get { return m_edgeUntil > Time.time; } }

		protected override void OnEnable()
		{
			base.OnEnable(); m_aimed = 0f; m_edgeUntil = 0f; m_restUntil = 0f;
		}

		private void Update()
		{
			if (!Alive) return;

			if (m_edgeUntil > 0f && Time.time >= m_edgeUntil) Flatten();
			if (Edge || Time.time < m_restUntil) return;

			m_aimed = HeroAimsAtMe(18f, 180f) ? m_aimed + Time.deltaTime : 0f;
			if (m_aimed < AimTime) return;

			// he has decided - the stance shows at once
			m_aimed = 0f;
			m_edgeUntil = Time.time + EdgeTime;
			SetStance(EdgeIdle, EdgeRun);
		}

		private void Flatten()
		{
			m_edgeUntil = 0f;
			m_restUntil = Time.time + RestTime; // no instant re-aim
			SetStance(null, null);
		}

		/// <summary>Shots land flat while he is on edge.</summary>
		public override bool BlockHeroHit(DamageInfo d)
		{
			return Edge && IsShot(d);
		}

		/// <summary>A hit on him while on edge: stance broken, the hit counted deep.</summary>
		public override float HeroHitScale(DamageInfo d)
		{
			if (!Edge) return 1f;
			Flatten();
			return SwingBonus;
		}

		/// <summary>The mod wire: trap cards dealt around the hero.</summary>
		public void ModJinxDealTraps()
		{
			if (JinxFx.TrapCard == null || !Alive) return;
			var at = HeroPos;
			float first = Random.Range(0f, 360f);
			for (int i = 0; i < 3; i++)
			{
				if (JinxTrapFx.Count() >= MaxTraps) break;
				var spot = (Vector2)(Quaternion.Euler(0f, 0f, first + i * 120f) * Vector3.right)
					* Random.Range(10f, 18f);
				FxFactory.SpawnOwned(JinxFx.TrapCard, ModUtil.SafePoint(at, at + new Vector2(spot.x, spot.y * 0.6f), 3f), Own, 0f);
			}
		}
	}
}
