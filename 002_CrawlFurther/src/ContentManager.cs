/*
 * Registers content packs once, on the first throttled tick at which the game's singletons exist,
 * deities are available and vanilla monster prefabs index successfully. Registrars queued through
 * AddPack then run in order, each inside its own try/catch, so one failure is logged and recorded
 * without stopping the rest. Core finalizers run next, and then a status summary is built. After
 * that GameReady is raised and the self-test runs. The Harmony postfixes below forward game
 * callbacks to GameEvents, and most of them return early when nobody has subscribed.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Monsters;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther
{
    // Orchestrates late content registration from the one real readiness point.
    internal static class ContentManager
    {
        /// <summary>
        /// Registrars in the order they were added. Tick iterates a snapshot of this list, so a
        /// registrar that calls AddPack during the pass lands here but is never run.
        /// </summary>
        static readonly List<KeyValuePair<string, Action>> s_packs = new List<KeyValuePair<string, Action>>();
        /// <summary>
        /// Names of packs whose registrar threw during the registration pass; cleared when that
        /// pass starts.
        /// </summary>
        internal static readonly List<string> FailedPacks = new List<string>();

        /// <summary>
        /// Becomes true before any pack runs and is never reset, so the registration sequence
        /// happens at most once, even if every pack fails.
        /// </summary>
        internal static bool Registered { get; private set; }
        /// <summary>
        /// Replaced after registration by a summary such as "3/4 packs, 12 monsters  FAILED: Foo".
        /// </summary>
        internal static string Status = "waiting for game systems";

        internal static void AddPack(string name, Action register)
        {
            s_packs.Add(new KeyValuePair<string, Action>(name, register));
        }

        /// <summary>
        /// Counts only ticks that got past the singleton and deity check.
        /// </summary>
        static int s_tries;

        // Readiness is game systems are ready and monster prefabs are indexed, not a frame count. The self-test
        // runs after GameReady fires.
        internal static void Tick()
        {
            if (Registered) return;
            if (!Singleton<SystemDeity>.HasInstance() || !Singleton<Constants>.HasInstance() || !Singleton<SystemUnlocks>.HasInstance()
                || SystemDeity.GetDeities() == null)
                return;
            // Tries the prefab index every 30th ready tick: 30, 60, 90 and so on.
            if (++s_tries % 30 != 0) return; // throttle the attempts
            if (!MonsterFactory.TryIndexVanilla())
            {
                // Because 300 is a multiple of 30, this logs on every tenth failed indexing
                // attempt.
                if (s_tries % 300 == 0) FurtherCore.Log.LogInfo("Monster prefabs not loaded yet...");
                return;
            }
            // Set before the packs run, so a registrar reading Further.IsReady sees true.
            Registered = true;

            var packs = s_packs.ToArray();
            int ok = 0;
            var failed = FailedPacks; failed.Clear();
            foreach (var kv in packs)
            {
                try { kv.Value(); ok++; FurtherCore.Log.LogInfo("Pack registered: " + kv.Key); }
                catch (Exception ex) { failed.Add(kv.Key); FurtherCore.Log.LogError("Pack " + kv.Key + " failed: " + ex); }
            }

            // Core finalizers run after packs: base monsters are complete and extension-pack monsters are
            // registered. Packs and external tools may finalize afterward through the readiness event.
            try { Strike.KeepAllScales(); } catch (Exception ex) { FurtherCore.Log.LogError("KeepAllScales: " + ex); }
            try { UI.LibraryEntries.Register(); } catch (Exception ex) { FurtherCore.Log.LogError("Library entries: " + ex); }
            try { Gods.Statues.Register(); } catch (Exception ex) { FurtherCore.Log.LogError("Statues: " + ex); }
            try { Monsters.ModInd.Build(); } catch (Exception ex) { FurtherCore.Log.LogError("Indicators: " + ex); }
            // Built after every finalizer, so the monster count includes monsters registered by
            // packs.
            Status = ok + "/" + packs.Length + " packs, " + MonsterFactory.Built.Count + " monsters"
                     + (failed.Count > 0 ? "  FAILED: " + string.Join(", ", failed.ToArray()) : "");
            FurtherCore.Log.LogInfo(Status);
            // Raised only after Status is final, so GameReady handlers can read the complete
            // summary.
            GameEvents.RaiseGameReady();
            try { Diagnostics.SelfTest.Run(); }
            catch (Exception ex) { FurtherCore.Log.LogError("Self-test crashed: " + ex); }
        }
    }

    // Game callbacks translated into plugin-facing events.
    [HarmonyPatch(typeof(SystemGame), "OnStartGame")]
    static class Patch_EventRunStart
    {
        /// <summary>
        /// Resets the chaos and continue state before RunStart handlers run, so subscribers observe
        /// the state after the reset.
        /// </summary>
        static void Postfix()
        {
            CrawlFurther.Game.ChaosSpells.Reset();
            CrawlFurther.Game.ChaosMode.OnGameStart();
            CrawlFurther.Game.ContinueGame.Reset();
            GameEvents.RaiseRunStart();
        }
    }

    [HarmonyPatch(typeof(SystemPlayers), "OnLevelStart")]
    static class Patch_EventFloorStart { static void Postfix() { GameEvents.RaiseFloorStart(); } }

    [HarmonyPatch(typeof(SystemLevel), "OnEnteredRoom")]
    static class Patch_EventRoomChanged
    {
        /// <summary>
        /// The subscriber check avoids entering the raise path on every room entry when nothing
        /// listens.
        /// </summary>
        static void Postfix(Room room) { if (GameEvents.HasRoomChanged) GameEvents.RaiseRoomChanged(room); }
    }

    [HarmonyPatch(typeof(SystemLevel), "OnMonsterSpawned")]
    static class Patch_EventMonsterSpawned
    {
        static void Postfix(GameObject monster)
        {
            // Spawned objects without a Player component are not reported.
            if (!GameEvents.HasMonsterSpawned || monster == null) return;
            Player p = monster.GetComponent<Player>();
            if (p != null) GameEvents.RaiseMonsterSpawned(p);
        }
    }

    /// <summary>
    /// Binds to the overload taking DamageInfo and bool, because the method name alone may not pick
    /// one overload.
    /// </summary>
    [HarmonyPatch(typeof(Health), "Damage", new Type[] { typeof(DamageInfo), typeof(bool) })]
    static class Patch_EventHeroDamaged
    {
        static void Postfix(Health __instance, DamageInfo damage, bool __result)
        {
            // The event is raised only when the patched call returned true.
            if (!__result || !GameEvents.HasHeroDamaged) return;
            if (__instance.gameObject == CrawlFurther.Util.ModUtil.Hero()) GameEvents.RaiseHeroDamaged(damage);
        }
    }
}
