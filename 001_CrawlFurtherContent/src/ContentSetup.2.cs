/*
 * Connects a BepInEx plugin to a shared engine and serves its content through it. Awake registers
 * the plugin with Further.AddMod and passes OnGameReady as the callback. When that callback runs,
 * it applies patches by name in a fixed order, sets the blob sheet scales, and runs
 * ContentSetup.Install, which fills the engine's registries, delegate slots and content packs.
 * Only after all of that does s_started turn true, which turns on the F10 boss cycling and the
 * banner's status text. OnGUI stacks a fading load banner, a short-lived note and an optional test
 * banner down the top-left of the screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Logging;
using CrawlFurther.Ghosts;
using CrawlFurther.UI;
using UnityEngine;

namespace CrawlFurther.Content
{
    /// <summary>Where everything the mod serves gets handed to the shared engine.</summary>
    public static class ContentSetup
    {
        /// <summary>The sprite sheet the shop pedestals are cut from.</summary>
        public const string PedestalSheet = "ShopPedestals";

        /// <summary>The codex topic the boss entries sit under.</summary>
        public const string BossTopic = "bosses";

        /// <summary>
        /// Hands over what belongs to the base and registers everything.
        /// </summary>
        public static void Install()
        {
            // The name and version here repeat the Plugin constants and the banner text in OnGUI,
            // so a change to one has to be made in all of them.
            Branding.Set(new BrandingDef
            {
                name = "Crawl: Further",
                version = "1.2.0",
                wordmark = "BrandFurther",
                spark = "BrandSpark",
                menuPip = "BrandPip",
                menuMote = "BrandMote"
            });
            // ModDir is set in Awake, and Install only runs from the OnGameReady callback
            // registered there, so the path is already known at this point.
            ModMusic.AddFolder(Path.Combine(Plugin.ModDir, "music"));
            CrawlFurther.Items.ShopPedestal.AddSheet(PedestalSheet);

            // Each of these six sheet names is passed to ModGem.Exclude one at a time.
            foreach (string vane in new[]
            {
                "HeroWanderer", "HeroWanderer_P1", "HeroWanderer_P2",
                "HeroWanderer_P3", "HeroWanderer_P4", "GhostWisp"
            })
                ModGem.Exclude(vane);

            // Every ghost form is registered before FormOf is pointed at GhostPack.DefOf, the same
            // lookup MonsterTips.GhostKey uses below.
            foreach (Ghosts.GhostFormEntry form in Ghosts.GhostPack.Forms)
                GhostForms.Register(form);
            GhostForms.FormOf = Ghosts.GhostPack.DefOf;
            Content.Heroes.OriginList.Register();
            Content.Heroes.OriginColours.Register();

            CrawlFurther.Gods.Statues.Sheets.Add("ModStatues");

            AddTips();
            Library.FurtherVault.Register();
            Gods.SlotChallenges.Register();
            Ghosts.BlobChallenges.Register();

            // These subscriptions use +=, so running Install a second time would attach each hero
            // item handler twice.
            Monsters.MonsterEvents.PlayerAwake += Items.HeroItemHooks.PlayerAwake;
            CrawlFurther.Items.ItemRegistry.AddDamageHook(Items.HeroItemHooks.Damage);
            Monsters.MonsterEvents.AttackSpawned += Items.HeroItemHooks.EffectSpawned;
            Gods.ImpactThemes.Register();

            // The lines from here on assign engine delegate slots with plain assignment, so each
            // one replaces any earlier value instead of adding to it.
            Unlocks.EctoRefunding = () => Ghosts.GhostFodder.Refunding;
            CrawlFurther.Heroes.HeroClasses.CustomHeroes = new Heroes.CustomHeroSlots();
            CrawlFurther.Gods.SlotGods.AddEntries = Content.Gods.GodSlots.AddItems;
            CrawlFurther.Gods.SlotGods.HideExtras = Content.Gods.GodSlots.HideExtras;
            CrawlFurther.Gods.SlotGods.Redraw = Content.Gods.GodSlots.Invalidate;
            // A deity without a custom record, such as a base one, gets SlotTier.None instead of a
            // null dereference.
            CrawlFurther.Gods.SlotGods.TierOf = d =>
            {
                Content.Gods.CustomGod.Record g = Content.Gods.CustomGod.Of(d);
                return g != null ? g.tier : CrawlFurther.Gods.SlotTier.None;
            };
            CrawlFurther.Gods.SlotGods.PageGodsOf = IdolGodNames;
            // Gives null for any deity that CustomGod.Of does not recognise.
            CrawlFurther.Gods.SlotGods.PerkGodOf = d =>
            {
                Content.Gods.CustomGod.Record g = Content.Gods.CustomGod.Of(d);
                return g != null ? g.PerkGod : null;
            };
            // An id is excluded if it is a silver unique, a gold secret tree id or a secret
            // statue, checked in that order and stopping at the first match.
            CrawlFurther.Gods.Statues.Exclude = id => Content.Secrets.SilverUniques.Ids.Contains(id)
                || Content.Secrets.GoldSecret.TreeIds.Contains(id)
                || Content.Secrets.SecretStatues.Is(id);

            // nameof turns the class name into the pack name, so renaming a class also renames its
            // pack. Names that are not valid identifiers, like "Bel'Mora", are written as
            // literals.
            Further.AddPack(nameof(Content.Gods.Vhorrul), Content.Gods.Vhorrul.VhorrulPack.Register);
            Further.AddPack(nameof(Content.Gods.Ossivar), Content.Gods.Ossivar.OssivarPack.Register);
            Further.AddPack(nameof(Content.Gods.Sylvene), Content.Gods.Sylvene.SylvenePack.Register);
            Further.AddPack(nameof(Content.Gods.Umbrael), Content.Gods.Umbrael.UmbraelPack.Register);
            Further.AddPack("Bel'Mora", Content.Gods.BelMora.BelMoraPack.Register);
            Further.AddPack(nameof(Content.Gods.Jinx), Content.Gods.Jinx.JinxPack.Register);
            Further.AddPack(nameof(Content.Gods.Zhekra), Content.Gods.Zhekra.ZhekraPack.Register);
            Further.AddPack(nameof(Content.Gods.Kaurn), Content.Gods.Kaurn.KaurnPack.Register);
            Further.AddPack(nameof(Content.Gods.Ysveld), Content.Gods.Ysveld.YsveldPack.Register);
            Further.AddPack("Silver", Content.Secrets.SilverPack.Register);
            Further.AddPack("Gold Secret", Content.Secrets.GoldSecretPack.Register);
            Further.AddPack("Secret Statues", Content.Secrets.StatuePack.Register);
            Further.AddPack("Ghosts", Content.Ghosts.GhostPack.Register);
            Further.AddPack("Bosses", Bosses.BossPack.Register);
            Further.AddPack("Items", Content.Items.ItemPack.Register);
            Further.AddPack("Items2", Content.Items.ItemPack2.Register);
            Further.AddPack("Items3", Content.Items.ItemPack3.Register);
            Further.AddPack("Weapons", Content.Weapons.WeaponPack.Register);
            Further.AddPack("Objects", Content.Objects.ObjectPack.Register);
            Further.AddPack("Objects B", Content.Objects.ObjectPack2.Register);
            Further.AddPack("Monster secrets", Content.Secrets.MonsterSecrets.Register);
            // Runs after every AddPack call above, so all packs are already listed when the check
            // sections are added.
            ContentChecks.AddSections();
        }

        /// <summary>Registers the tip entries, leaving boss ones out while the boss pack is off, and orders the pages.</summary>
        private static void AddTips()
        {
            // Enabled is read once so that the tip, vault and pause-topic filters all agree.
            bool bossPackOn = Bosses.BossPack.Enabled;
            foreach (KeyValuePair<string, MonsterTip> tip in Content.Tips.MonsterTipsData.Tips)
            {
                string topic;
                // A tip with no group leaves topic null, and null never equals BossTopic, so
                // ungrouped tips are always added, with a null topic.
                Content.Tips.MonsterTipsData.Group.TryGetValue(tip.Key, out topic);
                if (!bossPackOn && topic == BossTopic) continue;
                TipRegistry.Add(tip.Key, tip.Value, topic);
            }
            foreach (KeyValuePair<string, string> pair in Content.Tips.MonsterTipsData.Alias)
                TipRegistry.AddAlias(pair.Key, pair.Value);
            foreach (string key in Content.Tips.MonsterTipsData.VaultOrder)
            {
                string topic;
                // VaultOrder sets the order of the vault lines. Every key it lists must also exist
                // in Vault, or the indexer below throws KeyNotFoundException.
                if (!bossPackOn && Content.Tips.MonsterTipsData.Group.TryGetValue(key, out topic) && topic == BossTopic)
                    continue;
                TipRegistry.AddVaultLine(key,
                    Content.Tips.MonsterTipsData.Vault[key].Key,
                    Content.Tips.MonsterTipsData.Vault[key].Value);
            }
            // Pause topics are filtered by their own id rather than by the Group map.
            foreach (PauseTopic topic in Content.Tips.PauseTipsData.Topics)
                if (bossPackOn || topic.id != BossTopic) TipRegistry.AddTopic(topic);
            // AddRange appends after any existing entries, and "bosses" goes at the end only when
            // the boss pack is on.
            TipRegistry.TopicOrder.AddRange(new[] { "status", "icons", "ghosts", "slots", "unlocks" });
            if (bossPackOn) TipRegistry.TopicOrder.Add(BossTopic);
            TipRegistry.GhostFormTopic = "ghosts";
            // Gives null when a body has no form or only the default form, and otherwise a
            // prefixed key: a form id of "Wisp" gives "ModGhostWisp".
            MonsterTips.GhostKey = body =>
            {
                Ghosts.GhostFormEntry form = Ghosts.GhostPack.DefOf(body.GetPlayerData());
                return form is null || GhostForms.IsDefault(form)
                    ? null : "ModGhost" + form.id;
            };
        }

        /// <summary>A deity's page: its perk, then the god of each starter it carries.</summary>
        private static List<string> IdolGodNames(Deity d)
        {
            // Returns null for deities without a custom record. Otherwise the list starts with the
            // perk and adds one name for every starter entry whose gameObject name matches, so a
            // starter with no match adds nothing and one with several matches adds several.
            Content.Gods.CustomGod.Record god = Content.Gods.CustomGod.Of(d);
            if (god is null) return null;
            var names = new List<string> { god.perk };
            foreach (string starter in god.starters)
                foreach (var entry in Content.Gods.CustomGod.Starters())
                    if (entry.p.gameObject.name == starter)
                        names.Add(entry.god.GetName());
            return names;
        }
    }

    /// <summary>
    /// BepInEx loads this plugin only after the plugin named in the dependency attribute.
    /// </summary>
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency("com.valtalin.crawlfurther.core")]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "com.valtalin.crawlfurther";
        public const string NAME = "Crawl: Further";
        public const string VERSION = "1.2.0";

        /// <summary>
        /// Set to the live instance in Awake.
        /// </summary>
        public static Plugin I;

        internal static ManualLogSource Log;
        internal static string ModDir;

        /// <summary>
        /// Turns true only at the very end of OnGameReady, so Update and the banner ignore game
        /// state until everything is installed.
        /// </summary>
        private static bool s_started;
        private static FurtherMod s_mod;
        /// <summary>
        /// 0 means a random boss, and a value k from 1 to Built.Count forces Built[k - 1].
        /// </summary>
        private static int s_bossPick;
        private static string s_note;
        /// <summary>
        /// Seconds the note has left, counted down in OnGUI.
        /// </summary>
        private static float s_noteTime;

        private void Awake()
        {
            I = this;
            Log = Logger;
            // Turns off Unity's GUILayout pass, since OnGUI only draws labels into explicit
            // rectangles.
            useGUILayout = false;
            ModDir = Path.GetDirectoryName(Info.Location);
            // The returned handle is kept so that OnGameReady can call PatchAll on it later.
            s_mod = Further.AddMod(this, OnGameReady);
            Log.LogInfo($"Crawl: Further awake. Unity {Application.unityVersion}, dir {ModDir}");
        }

        private void Update()
        {
            // Counts down in unscaled time, so the banner still fades while the game is paused,
            // and it starts counting before s_started is set.
            if (m_bannerTimer > 0f) m_bannerTimer -= Time.unscaledDeltaTime;
            if (!s_started) return;
            GameTick();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private static void OnGameReady()
        {
            // Order matters: patches go in first, then sheet scales, then content, then the test
            // actions only in test mode, and the started flag is set last.
            s_mod.PatchAll(PatchOrder);
            SheetScales.Register();
            ContentSetup.Install();
            if (CrawlFurther.Testing.TestMode.On)
                Content.Testing.ContentTestActions.Register();
            s_started = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private void GameTick()
        {
            if (Input.GetKeyDown(KeyCode.F10)) CycleBoss();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private static void CycleBoss()
        {
            List<Boss> built = Monsters.BossFactory.Built;
            if (built.Count == 0) return;
            // Cycles through Count + 1 states. With 3 built bosses, the pick goes 0, 1, 2, 3, 0,
            // where 0 clears Forced. The modulus also keeps the index in range if Built has
            // shrunk.
            s_bossPick = (s_bossPick + 1) % (built.Count + 1);
            Monsters.BossFactory.Forced = s_bossPick == 0 ? null : built[s_bossPick - 1];
            s_note = "Next boss: " + (Monsters.BossFactory.Forced == null
                ? "random" : Monsters.BossFactory.Forced.GetDisplayName());
            // The note shows at full opacity for about three seconds, then fades over its last
            // second as the alpha clamp drops below 1.
            s_noteTime = 4f;
            Log.LogInfo(s_note);
        }

        /// <summary>
        /// Created lazily inside OnGUI, because Unity only allows GUI.skin to be read during OnGUI.
        /// </summary>
        private GUIStyle m_lineStyle;
        /// <summary>
        /// A single GUIContent is reused for every line, and Line overwrites its text on each call.
        /// </summary>
        private readonly GUIContent m_line = new GUIContent();

        private void OnGUI()
        {
            bool noteOn = s_noteTime > 0f;
            bool bannerOn = m_bannerTimer > 0f;
            if (!noteOn && !bannerOn) return;

            if (m_lineStyle == null)
                m_lineStyle = new GUIStyle(GUI.skin.label)
                {
                    wordWrap = true,
                    clipping = TextClipping.Overflow
                };

            float y = 6f;
            // Width is capped at 900 px, or the screen width minus 16 px, which leaves an 8 px
            // margin on each side to match the x offset used in Line.
            float width = Mathf.Min(900f, Screen.width - 16f);
            if (bannerOn)
            {
                // Alpha follows the timer once it drops below 1. Starting from 12, the banner
                // stays opaque for 11 seconds, and at a timer of 0.5 it is half transparent.
                GUI.color = new Color(1f, 0.85f, 0.4f, Mathf.Clamp01(m_bannerTimer));
                y = Line("Crawl: Further 1.2.0 loaded: " +
                    (s_started ? StatusText() : "starting") +
                    (s_started && AnyModBoss() ? "  (F10: force a mod boss)" : ""), y, width);
            }
            if (noteOn)
            {
                // OnGUI runs several times per frame for layout, input and repaint, so counting
                // down only on Repaint takes off one frame's time per frame.
                if (Event.current.type == EventType.Repaint) s_noteTime -= Time.unscaledDeltaTime;
                GUI.color = new Color(0.8f, 0.9f, 1f, Mathf.Clamp01(s_noteTime));
                y = Line("(Crawl: Further) " + s_note, y, width);
            }
            // Shown only while the banner is visible after start, and skipped whenever
            // TestMode.Banner is null.
            string testBanner = bannerOn && s_started ? TestBanner() : null;
            if (testBanner != null)
            {
                GUI.color = new Color(1f, 0.85f, 0.4f, Mathf.Clamp01(m_bannerTimer));
                Line(testBanner, y, width);
            }
        }

        private float Line(string text, float y, float w)
        {
            m_line.text = text;
            // Each line is at least 22 px tall and grows for wrapped text. Returning y + h lets
            // the next call draw just below it.
            float h = Mathf.Max(22f, m_lineStyle.CalcHeight(m_line, w));
            GUI.Label(new Rect(8f, y, w, h), m_line, m_lineStyle);
            return y + h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private static bool AnyModBoss()
        {
            return Monsters.BossFactory.Built.Count > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private static string TestBanner()
        {
            return CrawlFurther.Testing.TestMode.Banner;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private static string StatusText()
        {
            return Further.Status;
        }

        public Plugin() { }
        /// <summary>
        /// The banner starts at 12 seconds and counts down in Update.
        /// </summary>
        private float m_bannerTimer = 12f;

        /// <summary>
        /// Passed to PatchAll in OnGameReady in this exact order.
        /// </summary>
        private static readonly string[] PatchOrder =
        {
            "Patch_Items3PlayerAwake", "Patch_Items3HeroChange", "Patch_Items3Kill",
            "Patch_Items3Damage",
            "Patch_SilverAwake",
            "Patch_HeroKill",
            "Patch_UmbraelHits",
            "Patch_JinxHeroHits", "Patch_VhorrulHits",
            "Patch_GhostSlotsNewRun", "Patch_GhostSlotDamage",
            "Patch_HexBoltHits",
            "Patch_SylveneHeroHits",
            "Patch_GoldDamage",
            "Patch_GoldSecretAwake",
            "Patch_StatueDamageOut", "Patch_StatueDamageIn",
            "Patch_StatueAwake",
            "Patch_WeaponRuntimeAwake",
            "Patch_WeaponHeroHit",
            "Patch_WeaponHandsMaterial",
            "Patch_ItemDamageTag",
            "Patch_OssHits",
            "Patch_ZhkHeroHits",
            "Patch_ZhkHeroStruck",
            "Patch_ZhekraMantisExecute",
            "Patch_ZhekraAwake",
            "Patch_GleanerValue",
            "Patch_GleanerGathered",
            "Patch_KaurnAwake",
            "Patch_BelMoraHits",
            "Patch_SilverVariantFrames",
            "Patch_CustomGodInUse",
            "Patch_CustomPerkEcho"
        };
    }

    /// <summary>Runtime sheet scales for the blob sheets.</summary>
    internal static class SheetScales
    {
        public static void Register()
        {
            // Indexer assignment adds or overwrites entries, so calling Register again leaves the
            // same six values.
            Dictionary<string, float> bySheet = CrawlFurther.Art.ArtScale.BySheet;
            bySheet["BlobMote"] = 0.92f;
            bySheet["BlobSpitter"] = 0.80f;
            bySheet["BlobGel"] = 0.80f;
            bySheet["BlobBrute"] = 0.57f;
            bySheet["BlobTitan"] = 0.580f;
            bySheet["BlobKing"] = 0.500f;
        }
    }
}
