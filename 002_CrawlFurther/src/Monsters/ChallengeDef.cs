using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Monsters
{
	// Per-monster evolve challenge.
	public class ChallengeDef
	{
		public int goal;     // evolutions needed  (<=0 = cost-scaled default)
		public bool none;    // no count-as-evolved challenge: directly usable
	}

	// No achievement unlocks while a mod monster's challenge is running.
	[HarmonyPatch(typeof(AchievementBase), "Unlock")]
	internal static class Patch_ChallengeNoAchievements
	{
		private static bool Prefix()
		{
			try
			{
				return !Challenges.ModChallengeRunning;
			}
			catch (Exception) { return true; }
		}
	}

        // Which challenge belongs to a mod monster. Keyed on the prefab NAME, not the reference.
        public static class Challenges
	{
		// "No" challenge value.
		public const int NoGoal = 9999;
		// Upper bound for any count.
		public const int MaxGoal = 30;

		// Cost -> count table for monsters without an explicit goal.
		public static readonly List<KeyValuePair<float, int>> GoalByCost = new List<KeyValuePair<float, int>>
		{
			new KeyValuePair<float, int>(0f, 4),
			new KeyValuePair<float, int>(1f, 5),
			new KeyValuePair<float, int>(2.5f, 7),
			new KeyValuePair<float, int>(4f, 10),
		};

		static readonly Dictionary<string, ChallengeDef> s_defs = new Dictionary<string, ChallengeDef>();

		public static void Register(string prefabName, ChallengeDef def)
		{
			if (string.IsNullOrEmpty(prefabName) || def == null) { return; }
			s_defs[prefabName] = def;
		}

		public static ChallengeDef Of(string prefabName)
		{
			ChallengeDef d;
			return prefabName != null && s_defs.TryGetValue(prefabName, out d) ? d : null;
		}

		// Largest table entry at or below the cost (else the first), clamped to 1..MaxGoal.
		public static int GoalFor(float evolveCost)
		{
			int g = 0; float best = float.MinValue;
			foreach (KeyValuePair<float, int> kv in GoalByCost)
			{
				if (evolveCost >= kv.Key - 0.001f && kv.Key > best) { best = kv.Key; g = kv.Value; }
			}
			if (g <= 0 && GoalByCost.Count > 0) { g = GoalByCost[0].Value; }
			return Mathf.Clamp(g, 1, MaxGoal);
		}

		// Derived from the prefab's m_evolveCost; a cost of 0 when it cannot be read.
		public static int GoalFor(Player prefab)
		{
			float cost = 0f;
			try
			{
				if (prefab != null) { cost = CrawlFurther.Util.R.Get<float>(prefab, "m_evolveCost"); }
			}
			catch { }
			return GoalFor(cost);
		}

		// Goal applied to a mod monster.
		//
		//   explicit goal -> that goal      explicit goal <= 0 -> derived
		//   explicit none -> no goal
		//   unregistered  -> playable ? derived : none
		public static int GoalOf(Player prefab, bool playable)
		{
			if (prefab == null) { return 0; }
			ChallengeDef d = Of(prefab.gameObject.name);
			if (d != null)
			{
				if (d.none) { return 0; }
				if (d.goal <= 0) { return GoalFor(prefab); }
				return Mathf.Clamp(d.goal, 1, MaxGoal);
			}
			return playable ? GoalFor(prefab) : 0;
		}

		// The mod-built monster whose challenge is currently running, else null.
		public static Player RunningModMonster
		{
			get
			{
				try
				{
					if (!Singleton<SystemMenu>.HasInstance() || !SystemMenu.GetChallengeMode()) { return null; }
					Player p = SystemMenu.GetChallengeModeMonster();
					return p != null && MonsterFactory.Built.ContainsValue(p) ? p : null;
				}
                                                                        catch (Exception) { return null; }
			}
		}

		public static bool ModChallengeRunning { get { return RunningModMonster != null; } }
	}
}
