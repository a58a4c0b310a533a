/*
 * BepInEx plugin that boots the framework. Awake captures the logger and the plugin directory.
 * Update waits ten frames and then calls StartGameHooks exactly once. That call adds sprite
 * folders, starts test mode, runs each registered mod's start callback and applies the core's
 * Harmony patches. Every later frame goes to GameTick, which drives content registration, chaos
 * spells and dev keys. Mods registered after the startup frame never get their start callback run.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Logging;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using HarmonyLib;
using UnityEngine;
namespace CrawlFurther
{
    [BepInPlugin(GUID, NAME, VERSION)]
    public class FurtherCore : BaseUnityPlugin
    {
        public const string GUID = "com.valtalin.crawlfurther.core";
        public const string NAME = "Crawl Further Core";
        public const string VERSION = "1.2.0";

        /// <summary>
        /// Assigned in Awake; the other classes log through it, so they must not log before Awake.
        /// </summary>
        internal static ManualLogSource Log;
        internal static string ModDir;

        private bool m_started;
        private int m_frames;

        /// <summary>
        /// Filled through Further.AddMod; read by StartGameHooks, Assemblies and IsOurHarmonyId.
        /// </summary>
        static readonly List<FurtherMod> s_mods = new List<FurtherMod>();

        internal static void Register(FurtherMod mod) { s_mods.Add(mod); }

        /// <summary>
        /// Yields the core assembly first, then one per mod. Because this is a lazy iterator, it
        /// reflects the mod list at the time it is enumerated.
        /// </summary>
        internal static IEnumerable<Assembly> Assemblies
        {
            get
            {
                yield return typeof(FurtherCore).Assembly;
                foreach (FurtherMod m in s_mods) yield return m.Assembly;
            }
        }

        /// <summary>
        /// Matches the core GUID or the Id of any registered mod, which is the plugin GUID
        /// FurtherMod takes from the BepInPlugin metadata.
        /// </summary>
        internal static bool IsOurHarmonyId(string id)
        {
            if (id == GUID) return true;
            foreach (FurtherMod m in s_mods)
                if (m.Id == id) return true;
            return false;
        }

        /// <summary>
        /// Cleared at each StartGameHooks call. Entries read "id: ExceptionType message".
        /// </summary>
        internal static readonly List<string> FailedStarts = new List<string>();
        /// <summary>
        /// Never cleared here; it accumulates failures from the core's PatchAll and from every
        /// mod's PatchAll call.
        /// </summary>
        internal static readonly List<string> FailedPatches = new List<string>();

        // The core's patch classes, applied in this order.
        static readonly string[] PatchOrder = new string[]
        {
            "Patch_StrikeSpawnOffset", "Patch_ObjectsGameStart", "Patch_ObjectsHeroChange", "Patch_ObjectsTrapEnter",
            "Patch_TipsInitAsPlayer", "Patch_TipsTrap", "Patch_StatusAdd", "Patch_StatusRemove", "Patch_UnlockEcto",
            "Patch_HeroGearInitAsPlayer", "Patch_PlayerAwake", "Patch_HealthDamage", "Patch_SpawnEffectEcho",
            "Patch_PlayerDataSetDeity", "Patch_HeroLooksSetDeity", "Patch_HeroLooksInitAsPlayer", "Patch_HeroLooksRemoveStatus",
            "Patch_MenuRefresh", "Patch_BrandTitle", "Patch_LibraryCellAction", "Patch_LibraryItemText", "Patch_VaultUpdateItem",
            "Patch_LibraryChallengeStart", "Patch_LibraryChallengeSummary", "Patch_ChallengeNoAchievements", "Patch_VaultCellAction",
            "Patch_VaultPortraitGem", "Patch_EvolvePanelFonts", "Patch_TestWipeKeys", "Patch_TestPanelMouse", "Patch_TestUnlocked",
            "Patch_TestNoVaultFinds", "Patch_TestNoChallengeScores", "Patch_TestFreezeAI", "Patch_TestFreezeAIMove",
            "Patch_TestFreezeAIAttack", "Patch_TestFreezeBot", "Patch_TestFreezeBotMove", "Patch_OnlineRehello", "Patch_HeroHandover"
        };

        void Awake()
        {
            Log = Logger;
            useGUILayout = false;
            ModDir = System.IO.Path.GetDirectoryName(Info.Location);
            Log.LogInfo("Crawl Further Core awake. Unity " + UnityEngine.Application.unityVersion + ", dir " + ModDir);
        }

        void Update()
        {
            if (!m_started)
            {
                // Frames 1 to 9 return early. The tenth frame marks startup and runs
                // StartGameHooks.
                if (++m_frames < 10) return; // skip the first frames
                m_started = true;
                StartGameHooks();
                // GameTick first runs on the frame after startup.
                return;
            }
            GameTick();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void StartGameHooks()
        {
            // The core's folder is added before any mod's folder or start callback.
            SpriteSheets.AddFolder(ModDir);
            CrawlFurther.Testing.TestMode.Start();

            // Starting plugins register sprite sheets and art here, before ContentManager.Tick registers packs.
            FailedStarts.Clear();
            foreach (var m in s_mods)
            {
                // A mod's folder is added even when it has no start callback.
                SpriteSheets.AddFolder(m.Dir);
                try { if (m.Start != null) m.Start(); }
                catch (Exception ex) { FailedStarts.Add(m.Id + ": " + ex.GetType().Name + " " + ex.Message); Log.LogError("Starting " + m.Id + " failed: " + ex); }
            }
            // Core patches are applied only after every mod start callback has run or failed.
            PatchAll(typeof(FurtherCore).Assembly, new Harmony(GUID), PatchOrder, Log);
        }

        // Patch every HarmonyPatch class in an assembly: listed classes first, in the given order, then the
        // rest by full type name.
        internal static void PatchAll(Assembly assembly, Harmony harmony, IList<string> order, ManualLogSource log)
        {
            var groups = new List<Type>();
            // Only types carrying HarmonyPatch directly count; inherited attributes are ignored.
            foreach (Type t in assembly.GetTypes())
                if (t.GetCustomAttributes(typeof(HarmonyPatch), false).Length != 0) groups.Add(t);
            // Ranks by simple type name. A listed name gets its index, and an unlisted one gets
            // int.MaxValue so it sorts after every listed class. A null order makes every class
            // unlisted.
            Func<Type, int> rank = t => { int i = order != null ? order.IndexOf(t.Name) : -1; return i >= 0 ? i : int.MaxValue; };
            // Equal ranks, which normally means unlisted classes, fall back to ordinal full-name
            // order, so "CrawlFurther.A" patches before "CrawlFurther.B".
            groups.Sort((a, b) => { int ra = rank(a), rb = rank(b); return ra == rb ? string.CompareOrdinal(a.FullName, b.FullName) : ra.CompareTo(rb); });
            int ok = 0, fail = 0;
            foreach (Type g in groups)
            {
                // Each class is patched on its own. A failure is logged and recorded, and the
                // remaining classes still get patched.
                try { harmony.CreateClassProcessor(g).Patch(); ok++; }
                catch (Exception ex) { fail++; log.LogError("Patch " + g.Name + " failed: " + ex.Message); FailedPatches.Add(assembly.GetName().Name + ": " + g.Name + ": " + ex.Message); }
            }
            log.LogInfo("Harmony patches applied (" + assembly.GetName().Name + "): " + ok + " ok, " + fail + " failed");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void GameTick()
        {
            // Content registration is attempted each frame before chaos spells and dev keys tick.
            ContentManager.Tick();
            CrawlFurther.Game.ChaosSpells.Tick();
            Diagnostics.DevKeys.Tick();
        }
    }
}
