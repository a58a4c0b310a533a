/*
 * Sets up the core for this pack in one pass. Install sets the branding, music, monster tier
 * scaling and game options. It then registers ghosts, tips, challenges, hooks and the god-slot
 * delegates, and queues each content pack with Further.AddPack. It is called from
 * Plugin.OnGameReady and reads Plugin.I and Plugin.ModDir, so Awake must already have run. AddTips
 * removes every boss-topic entry when BossPack.Enabled is false. IdolGodNames supplies the name
 * list for a custom god's page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CrawlFurther.Art;
using CrawlFurther.Combat;
using CrawlFurther.Content.Bosses;
using CrawlFurther.Content.Ghosts;
using CrawlFurther.Content.Gods;
using CrawlFurther.Content.Gods.BelMora;
using CrawlFurther.Content.Gods.Jinx;
using CrawlFurther.Content.Gods.Kaurn;
using CrawlFurther.Content.Gods.Ossivar;
using CrawlFurther.Content.Gods.Sylvene;
using CrawlFurther.Content.Gods.Umbrael;
using CrawlFurther.Content.Gods.Vhorrul;
using CrawlFurther.Content.Gods.Ysveld;
using CrawlFurther.Content.Gods.Zhekra;
using CrawlFurther.Content.Heroes;
using CrawlFurther.Content.Items;
using CrawlFurther.Content.Library;
using CrawlFurther.Content.Objects;
using CrawlFurther.Content.Monsters;
using CrawlFurther.Content.Secrets;
using CrawlFurther.Content.Testing;
using CrawlFurther.Content.Tips;
using CrawlFurther.Content.Weapons;
using CrawlFurther.Game;
using CrawlFurther.Ghosts;
using CrawlFurther.Gods;
using CrawlFurther.Heroes;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Testing;
using CrawlFurther.UI;

namespace CrawlFurther.Content
{
    /// <summary>What Crawl: Further adds, and the settings it adds to.</summary>
    public static class ContentSetup
    {
        public const string PedestalSheet = "ShopPedestals";
        /// <summary>
        /// The topic id that marks boss tips; AddTips drops the entries under it when bosses are
        /// off.
        /// </summary>
        public const string BossTopic = "bosses";

        public static void Install()
        {
            Branding.Set(new BrandingDef
            {
                name = "Crawl: Further", version = Plugin.VERSION,
                wordmark = "BrandFurther", spark = "BrandSpark",
                menuPip = "BrandPip", menuMote = "BrandMote",
            });

            ModMusic.AddFolder(Path.Combine(Plugin.ModDir, "music"));

            TierRules.StarterMinHealth = 4f;
            TierRules.StarterDamage = 1.62f;
            TierRules.T2Health = 1.14f;
            TierRules.T2Damage = 1.13f;
            TierRules.T3Health = 1.2f;
            TierRules.T3Damage = 1.2f;
            // A monster id missing from the generated strength table gets 1f.
            TierRules.StrengthOf = id =>
            {
                float s;
                return MonsterBalanceGenerated.Strength.TryGetValue(id, out s) ? s : 1f;
            };
            // Bind creates the config entry with a default of true if it is missing. The value is
            // read only once here, so edits made after Install are not picked up by this
            // assignment.
            ContinueGame.Enabled = Plugin.I.Config
                .Bind("Game", "ContinueAfterWin", true,
                      "When the hero beats the boss, offer to keep playing with two more tries at the boss.").Value;
            ChaosMode.Enabled = false;

            ShopPedestal.AddSheet(PedestalSheet);
            foreach (string keep in new[] { "HeroWanderer", "HeroWanderer_P1", "HeroWanderer_P2", "HeroWanderer_P3", "HeroWanderer_P4", "GhostWisp" })
                ModGem.Exclude(keep);
            // Forms are registered before FormOf is pointed at GhostPack.DefOf, the same lookup
            // that MonsterTips.GhostKey uses in AddTips.
            foreach (GhostFormEntry entry in GhostPack.Forms)
                GhostForms.Register(entry);
            GhostForms.FormOf = GhostPack.DefOf;
            OriginList.Register();
            OriginColours.Register();
            Statues.Sheets.Add("ModStatues");

            AddTips();
            FurtherVault.Register();

            SlotChallenges.Register();
            BlobChallenges.Register();

            // Each goal is registered as "Mod" plus its key, so key Slots becomes ModSlots. It is
            // only registered if no challenge with that id exists yet, so a taken id keeps its
            // existing definition.
            foreach (var g in ChallengeGoalsGenerated.Goals)
                if (Challenges.Of("Mod" + g.Key) == null) Challenges.Register("Mod" + g.Key, new ChallengeDef { goal = g.Value });

            MonsterEvents.PlayerAwake += HeroItemHooks.PlayerAwake;
            ItemRegistry.AddDamageHook(HeroItemHooks.Damage);
            MonsterEvents.AttackSpawned += HeroItemHooks.EffectSpawned;

            ImpactThemes.Register();
            Unlocks.EctoRefunding = () => Content.Ghosts.GhostFodder.Refunding;
            HeroClasses.CustomHeroes = new CustomHeroSlots();
            SlotGods.AddEntries = GodSlots.AddItems;
            SlotGods.HideExtras = GodSlots.HideExtras;
            SlotGods.Redraw = GodSlots.Invalidate;
            // Gods that CustomGod.Of does not recognise fall back to SlotTier.Regular, and
            // PerkGodOf gives null for them.
            SlotGods.TierOf = d => CustomGod.Of(d)?.tier ?? SlotTier.Regular;
            SlotGods.PageGodsOf = IdolGodNames;
            SlotGods.PerkGodOf = d => CustomGod.Of(d)?.PerkGod;
            // A statue id is excluded if any of the three checks matches, in the order written.
            Statues.Exclude = id => SilverUniques.Ids.Contains(id)
                || GoldSecret.TreeIds.Contains(id)
                || SecretStatues.Is(id);

            Further.AddPack("Vhorrul", VhorrulPack.Register);
            Further.AddPack("Ossivar", OssivarPack.Register);
            Further.AddPack("Sylvene", SylvenePack.Register);
            Further.AddPack("Umbrael", UmbraelPack.Register);
            Further.AddPack("Bel'Mora", BelMoraPack.Register);
            Further.AddPack("Jinx", JinxPack.Register);
            Further.AddPack("Zhekra", ZhekraPack.Register);
            Further.AddPack("Kaurn", KaurnPack.Register);
            Further.AddPack("Ysveld", YsveldPack.Register);
            Further.AddPack("Silver", SilverPack.Register);
            Further.AddPack("Gold Secret", GoldSecretPack.Register);
            Further.AddPack("Secret Statues", StatuePack.Register);
            Further.AddPack("Ghosts", GhostPack.Register);
            Further.AddPack("Bosses", BossPack.Register);
            Further.AddPack("Items", ItemPack.Register);
            Further.AddPack("Items2", ItemPack2.Register);
            Further.AddPack("Items3", ItemPack3.Register);
            Further.AddPack("Weapons", WeaponPack.Register);
            Further.AddPack("Objects", ObjectPack.Register);
            Further.AddPack("Objects B", ObjectPack2.Register);
            Further.AddPack("Monster secrets", MonsterSecrets.Register);

            ContentChecks.AddSections();
        }

        private static void AddTips()
        {
            bool bosses = BossPack.Enabled;
            foreach (var pair in MonsterTipsData.Tips)
            {
                string topic;
                // A tip with no Group entry leaves topic null, which never equals BossTopic, so it
                // is always added with a null topic.
                MonsterTipsData.Group.TryGetValue(pair.Key, out topic);
                if (bosses || topic != BossTopic)
                    TipRegistry.Add(pair.Key, pair.Value, topic);
            }
            foreach (var alias in MonsterTipsData.Alias)
                TipRegistry.AddAlias(alias.Key, alias.Value);
            foreach (var key in MonsterTipsData.VaultOrder)
            {
                string topic;
                // The missing-group case is tested first, so vault keys with no group are kept.
                // Every key in VaultOrder must also be in Vault, or the indexer throws
                // KeyNotFoundException.
                if (bosses || !MonsterTipsData.Group.TryGetValue(key, out topic) || topic != BossTopic)
                    TipRegistry.AddVaultLine(key, MonsterTipsData.Vault[key].Key, MonsterTipsData.Vault[key].Value);
            }

            foreach (PauseTopic topic in PauseTipsData.Topics)
                if (bosses || topic.id != BossTopic) TipRegistry.AddTopic(topic);

            // The fixed topics come first, and the boss topic, when enabled, is added last.
            TipRegistry.TopicOrder.AddRange(new[] { "status", "icons", "ghosts", "slots", "unlocks" });
            if (bosses) TipRegistry.TopicOrder.Add(BossTopic);
            TipRegistry.GhostFormTopic = "ghosts";

            MonsterTips.GhostKey = body =>
            {
                GhostFormEntry form = GhostPack.DefOf(body.GetPlayerData());
                // A body with no ghost form, or with the default form, gets no key, so only custom
                // forms map to "ModGhost" plus their id.
                return form != null && !GhostForms.IsDefault(form) ? "ModGhost" + form.id : null;
            };
        }

        /// <summary>
        /// Returns null for gods that CustomGod.Of does not know. Otherwise the list starts with
        /// the perk name, followed by the god name of every starter entry whose object name matches
        /// one of r.starters, in starters order. A starter matched by two entries adds two names,
        /// and an unmatched one adds none.
        /// </summary>
        private static List<string> IdolGodNames(Deity d)
        {
            var r = CustomGod.Of(d);
            if (r == null) return null;
            var names = new List<string> { r.perk };
            foreach (string starter in r.starters)
                foreach (var entry in CustomGod.Starters())
                    if (entry.p.gameObject.name == starter) names.Add(entry.god.GetName());
            return names;
        }

    }
}
