/*
 * Runs self-test checks on the mod's built content: god evolution trees, god registration, shop
 * items, weapons, ghost forms, bosses and hero origins. AddSections gives Diagnostics.SelfTest
 * each check with a number and a title. Many sections only call another class's SelfCheck and pass
 * Bad (once also Note), so all findings go through one reporting path. The checks read registries
 * the factories have already filled (MonsterFactory, DeityFactory, ItemPack, WeaponPack,
 * BossFactory), so they only mean something once that content is built.
 */
using System;
using System.Collections.Generic;
using BepInEx.Bootstrap;
using CrawlFurther.Gods;
using CrawlFurther.Ghosts;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content
{
    public static class ContentChecks
    {
        /// <summary>
        /// Bad and Note forward to Diagnostics.SelfTest; here Bad is used for rule breaks and Note
        /// for informational lines, and both are passed as method groups to other classes'
        /// SelfCheck methods.
        /// </summary>
        static void Bad(string msg)  { Diagnostics.SelfTest.Bad(msg); }
        static void Note(string msg) { Diagnostics.SelfTest.Note(msg); }

        public static void AddSections()
        {
            Diagnostics.SelfTest.AddSection(300, "evolution trees", CheckTrees);
            Diagnostics.SelfTest.AddSection(400, "gods", CheckGods);
            Diagnostics.SelfTest.AddSection(500, "shop items", CheckItems);
            Diagnostics.SelfTest.AddSection(600, "weapons", CheckWeapons);
            Diagnostics.SelfTest.AddSection(700, "ghost forms, bosses, origins", CheckOthers);
            // This section runs two separate checks inside one delegate, so both report under the
            // same title.
            Diagnostics.SelfTest.AddSection(800, "slots, unlocks, custom gods", delegate {
                Gods.FrameworkChecks.SelfCheck(Bad);
                Gods.SlotChallenges.SelfCheck(Bad);
            });
            Diagnostics.SelfTest.AddSection(900, "custom heroes", delegate { Heroes.HeroCustom.SelfCheck(Bad); });
            Diagnostics.SelfTest.AddSection(1000, "custom ghosts", delegate { Ghosts.GhostCustom.SelfCheck(Bad); });
            Diagnostics.SelfTest.AddSection(1100, "ghost forms", delegate { Ghosts.GhostFodder.SelfCheck(Bad); });
            Diagnostics.SelfTest.AddSection(1500, "silver uniques", delegate {
                Content.Secrets.SilverPack.SelfCheck(Bad);
                Content.Secrets.MonsterSecrets.SelfCheck(Bad);
            });
            Diagnostics.SelfTest.AddSection(1600, "secret statues", delegate { Secrets.StatuePack.SelfCheck(Bad); });
            // This is the only section that also passes Note, so MonsterChallenges can add
            // informational lines as well as failures.
            Diagnostics.SelfTest.AddSection(1650, "monster challenges", delegate { Library.MonsterChallenges.SelfCheck(Bad, Note); });
            Diagnostics.SelfTest.AddSection(1700, "items wave 3", delegate { Items.ItemPack3.SelfCheck(Bad); });
            Diagnostics.SelfTest.AddSection(1800, "room objects A (and ObjectKit)", delegate { Objects.ObjectPack.SelfCheck(Bad); });
            Diagnostics.SelfTest.AddSection(1900, "room objects B (fun and secret)", delegate { Objects.ObjectPack2.SelfCheck(Bad); });
            Diagnostics.SelfTest.AddSection(2200, "ghost slots (Ascension, Thralls)", delegate { Ghosts.GhostSlots.SelfCheck(Bad); });
            Diagnostics.SelfTest.AddSection(2300, "silver variants", delegate { Secrets.SilverVariants.SelfCheck(Bad); });
        }

        /// <summary>
        /// Scans every loaded SpawnGroup, assets included, and returns the first one named
        /// EnemyGroupStatue whose scene is not valid, which excludes copies placed in a loaded
        /// scene; it returns null if none matches.
        /// </summary>
        static SpawnGroup StatueGroup()
        {
            foreach (var g in Resources.FindObjectsOfTypeAll<SpawnGroup>())
                if (g.gameObject.name == "EnemyGroupStatue" && !g.gameObject.scene.IsValid()) return g;
            return null;
        }
        /// <summary>
        /// Null-safe name used in every message, so a missing monster prints "null" instead of
        /// throwing.
        /// </summary>
        static string Name(Player p) { return p != null ? p.gameObject.name : "null"; }

        /// <summary>
        /// Walks each mod god's tree from its starting monsters through two rounds of GetEvolveTo,
        /// giving three tiers, and enforces the shape: exactly 2 distinct evolutions per T1/T2
        /// monster, no shared children or repeated pairs, tier sizes 3/6/12, fixed costs, and
        /// finals that stop evolving and have a carved statue in the statue group.
        /// </summary>
        public static void CheckTrees()
        {
            var mods = new HashSet<Player>(MonsterFactory.Built.Values);
            // Collects every monster reached by any god's tree; the orphan check at the end uses
            // it, and GoldSecretPack also receives it.
            var inTree = new HashSet<Player>();
            var group = StatueGroup();
            var spawns = group != null ? R.Get<List<SpawnItem>>(group, "m_items") : null;
            // When the group or its list is missing, spawns stays null, so only this one failure
            // is reported and the per-final statue-group test further down is skipped.
            if (spawns == null) Bad("statue group EnemyGroupStatue not found");

            foreach (var deityName in DeityFactory.BuiltNames)
            {
                // Only names listed in GodNames are walked; any other built deity is ignored here.
                if (Array.IndexOf(GodNames, deityName) < 0) continue;
                var deity = SystemDeity.GetDeity(deityName);
                if (deity == null) { Bad("god " + deityName + " was built but is not in the god list"); continue; }

                // tiers[0] is T1; a null or Player-less starting monster is reported and left out,
                // so the T1 count check below may fail as well.
                var tiers = new List<List<Player>> { new List<Player>() };
                foreach (var go in deity.GetStartingMonsters() ?? new GameObject[0])
                {
                    var p = go != null ? go.GetComponent<Player>() : null;
                    if (p == null) Bad(deityName + ": a starting monster is missing");
                    else tiers[0].Add(p);
                }

                // Both maps live for the whole deity across both expansion rounds, so sharing and
                // repeated pairs are caught anywhere in one god's tree but not between gods.
                var pairKeys = new Dictionary<string, Player>();
                var offeredBy = new Dictionary<Player, Player>();
                // Two rounds add tiers[1] (T2) and tiers[2] (T3), so tiers ends with exactly three
                // lists.
                for (int t = 0; t < 2; t++)
                {
                    var next = new List<Player>();
                    foreach (var p in tiers[t])
                    {
                        var opts = p.GetEvolveTo() ?? new Player[0];
                        var distinct = new List<Player>();
                        // distinct drops nulls and repeats: options {A, A} have Length 2 but 1
                        // distinct entry and are reported, and so is {A, null}.
                        foreach (var o in opts) if (o != null && !distinct.Contains(o)) distinct.Add(o);
                        if (opts.Length != 2 || distinct.Count != 2)
                            Bad(deityName + ": " + Name(p) + " (T" + (t + 1) + ") offers " + opts.Length
                                + " evolutions (" + distinct.Count + " distinct), must be exactly 2");
                        // Children are still queued when the count is wrong, so the later checks
                        // keep running on a broken tree.
                        foreach (var child in distinct)
                        {
                            if (!mods.Contains(child))
                                Bad(deityName + ": " + Name(p) + " evolves into " + Name(child) + ", which is not a mod monster");
                            Player other;
                            // The first parent seen is kept as the owner, and every later parent
                            // offering the same child is reported against it.
                            if (offeredBy.TryGetValue(child, out other))
                                Bad(deityName + ": " + Name(child) + " is offered by both " + Name(other) + " and " + Name(p) + " (evolutions must not be shared)");
                            else offeredBy[child] = p;
                            // A shared child is added to the next tier only once, so sharing also
                            // shows up as a short tier count.
                            if (!next.Contains(child)) next.Add(child);
                        }
                        if (distinct.Count == 2)
                        {
                            var a0 = Name(distinct[0]); var a1 = Name(distinct[1]);
                            // The pair key is ordered ordinally, so options {Bat, Ant} and {Ant,
                            // Bat} both become "Ant|Bat" and count as the same pair.
                            var key = string.CompareOrdinal(a0, a1) < 0 ? a0 + "|" + a1 : a1 + "|" + a0;
                            Player clash;
                            if (pairKeys.TryGetValue(key, out clash)) Bad(deityName + ": " + Name(p) + " and " + Name(clash) + " offer the same pair (" + key + ")");
                            else pairKeys[key] = p;
                        }
                    }
                    tiers.Add(next);
                }

                // With 3 starters and 2 unshared evolutions each, the tiers come to 3, 6 and 12;
                // cost[0] is never checked because the test below requires t > 0, and costs may
                // differ from the expected value by up to 0.01.
                int[] want = { 3, 6, 12 };
                float[] cost = { 0f, 2.5f, 4.5f };
                for (int t = 0; t < 3; t++)
                {
                    if (tiers[t].Count != want[t])
                        Bad(deityName + ": T" + (t + 1) + " has " + tiers[t].Count + " monsters, the tree rule wants " + want[t]);
                    foreach (var p in tiers[t])
                    {
                        inTree.Add(p);
                        // A monster found in another tier, for example a T3 child that is also a
                        // T2 monster, is reported once for each tier it appears in.
                        for (int o = 0; o < 3; o++)
                            if (o != t && tiers[o].Contains(p)) Bad(deityName + ": " + Name(p) + " sits in two tiers");
                        float c = R.Get<float>(p, "m_evolveCost");
                        if (t > 0 && Mathf.Abs(c - cost[t]) > 0.01f)
                            Bad(deityName + ": " + Name(p) + " (T" + (t + 1) + ") costs " + c + ", expected " + cost[t]);
                    }
                }

                // Monsters in the final tier must have no evolutions, a statue whose name starts
                // with ModStatue_, and an entry in the statue group's spawn list.
                foreach (var p in tiers[2])
                {
                    var evo = p.GetEvolveTo();
                    if (evo != null && evo.Length != 0) Bad(deityName + ": final " + Name(p) + " still evolves (" + evo.Length + ")");
                    var st = p.GetAnimationStatue();
                    if (st == null || !st.name.StartsWith("ModStatue_")) Bad(deityName + ": final " + Name(p) + " has no carved statue (" + (st == null ? "none" : st.name) + ")");
                    if (spawns != null && !spawns.Exists((SpawnItem i) => i != null && i.m_object == p.gameObject))
                        Bad(deityName + ": final " + Name(p) + " is not in the statue group");
                }

                // Prints each god's tiers as a Note even when failures were found, so the actual
                // tree can be compared with the rules.
                Note(deityName + ": T1 " + Names(tiers[0]) + " | T2 " + Names(tiers[1]) + " | T3 " + Names(tiers[2]));
            }

            // Gets the same reporters, the monsters collected from every god's tree and the statue
            // spawn list, which may be null.
            Content.Secrets.GoldSecretPack.CheckTree(Bad, Note, inTree, spawns);

            // Orphan check: each entry of tier 2 or higher is looked up by game-object name among
            // the built monsters; SilverUniques ids and secret statues are exempt, and a name with
            // no built monster is skipped, not reported.
            foreach (var kv in MonsterFactory.Tier)
            {
                if (kv.Value < 2) continue;
                Player p = null;
                foreach (Player m in mods)
                    if (m != null && m.gameObject.name == kv.Key) { p = m; break; }
                if (!Secrets.SilverUniques.Ids.Contains(kv.Key) && !Secrets.SecretStatues.Is(kv.Key) && p != null && !inTree.Contains(p))
                    Bad(kv.Key + " is an evolved tier but no god's tree reaches it");
            }
        }

        static string Names(List<Player> l)
        {
            var s = new List<string>();
            foreach (Player p in l) s.Add(Name(p));
            return string.Join(", ", s.ToArray());
        }

        /// <summary>
        /// The nine mod gods; CheckTrees and CheckGods use this list to tell the mod's gods apart
        /// from any other built deities.
        /// </summary>
        public static readonly string[] GodNames = new string[]
        {
            "Vhorrul", "Ossivar", "Sylvene", "Umbrael", "Bel'Mora", "Jinx", "Zhekra", "Kaurn", "Ysveld"
        };

        public static void CheckGods()
        {
            var deities = SystemDeity.GetDeities();
            foreach (string want in GodNames)
            {
                bool found = false;
                // If GetDeities returns null, every name here is reported as missing.
                if (deities != null) foreach (Deity d in deities) if (d != null && d.GetName() == want) found = true;
                if (!found) Bad("god " + want + " is not in the god list");
                else Note("god " + want + " ok");
            }
            // Counts built names that appear in GodNames, so a name built twice counts twice and
            // can also fail the comparison with 9.
            int modGods = 0;
            foreach (string n in DeityFactory.BuiltNames) if (Array.IndexOf(GodNames, n) >= 0) modGods++;
            if (modGods != GodNames.Length) Bad(modGods + " Crawl: Further gods registered, expected " + GodNames.Length);
            // Counts every built name, not only the GodNames ones, that appears more than once in
            // the god list; this check is skipped when the list is null.
            int dupes = 0;
            if (deities != null)
                foreach (string n in DeityFactory.BuiltNames)
                {
                    int count = 0;
                    foreach (Deity d in deities) if (d != null && d.GetName() == n) count++;
                    if (count > 1) dupes++;
                }
            if (dupes > 0) Bad(dupes + " mod god(s) appear more than once in the god list");
        }

        /// <summary>
        /// A null clip or one with no frames is reported and the check stops; otherwise the first
        /// frame's atlas must be known to Art.SpriteSheets, and if it is not the clip is reported
        /// as vanilla art.
        /// </summary>
        static void CheckBubble(string who, exSpriteAnimClip bubble)
        {
            if (bubble == null || bubble.frameInfos == null || bubble.frameInfos.Count == 0)
            {
                Bad(who + " has no shop bubble clip");
                return;
            }
            if (Art.SpriteSheets.ByAtlas(bubble.frameInfos[0].atlas) == null)
                Bad(who + " shop bubble is vanilla art (" + bubble.name + ")");
        }

        static void CheckPedestal(string who, string key, Art.SpriteSheet pedestals)
        {
            // A missing sheet is skipped without a message here because CheckItems reports it
            // once; CheckWeapons does not report it, so a missing sheet goes unmentioned if only
            // weapons run.
            if (pedestals == null) return;
            if (key == null || !pedestals.Has(key))
                Bad(who + " has no shop pedestal frame '" + key + "' in ShopPedestals");
        }
        public static void CheckItems()
        {
            var pedestals = Art.SpriteSheets.Get("ShopPedestals");
            if (pedestals == null) Bad("art/ShopPedestals missing: every mod item shows a stand-in on its pedestal");
            var ids = new HashSet<string>();
            // A repeated id or a failed build is reported and that item is skipped, so the bubble
            // and pedestal checks run only on items that were built.
            foreach (var def in Items.ItemPack.Items)
            {
                if (!ids.Add(def.id)) { Bad("item " + def.id + " is queued twice"); continue; }
                Powerup p;
                if (!Items.ItemPack.Built.TryGetValue(def.id, out p) || p == null) { Bad("item " + def.id + " failed to build"); continue; }
                Note("item " + p.m_displayName + " cost " + p.m_cost);
                CheckBubble("item " + def.id, R.Get<exSpriteAnimClip>(p, "m_animPurchasableBubble"));
                // Item pedestal keys come from ShopPedestal.KeyFor; a null key counts as missing.
                CheckPedestal("item " + def.id, ShopPedestal.KeyFor(p), pedestals);
            }
        }

        public static void CheckWeapons()
        {
            var pedestals = Art.SpriteSheets.Get("ShopPedestals");
            foreach (var def in Content.Weapons.WeaponPack.Defs)
            {
                Weapon w;
                if (!Content.Weapons.WeaponPack.Built.TryGetValue(def.id, out w) || w == null) { Bad("weapon " + def.id + " failed to build"); continue; }
                Note("weapon " + w.m_weaponName + " cost " + w.m_cost);
                CheckBubble("weapon " + def.id, w.m_animationPurchasableBubble);
                // Weapon pedestal keys are "Wpn" plus the id, so an id "Axe" needs a frame
                // "WpnAxe".
                CheckPedestal("weapon " + def.id, "Wpn" + def.id, pedestals);
            }
            // Each missing weapon has already been reported by Bad above; this only adds the
            // shortfall as a summary.
            if (Content.Weapons.WeaponPack.Built.Count < Content.Weapons.WeaponPack.Defs.Count)
                Note((Content.Weapons.WeaponPack.Defs.Count - Content.Weapons.WeaponPack.Built.Count) + " weapon(s) missing");
        }

        public static void CheckOthers()
        {
            foreach (var f in Content.Ghosts.GhostPack.Forms)
            {
                var sheet = Art.SpriteSheets.Get(f.portraitArt);
                if (sheet == null || !sheet.Has("Idle")) Bad("ghost form " + f.name + " portrait missing");
            }
            // All six blob monsters and the four King effects must be non-null; each null is
            // reported without saying which one it was.
            Player[] blobs = { Content.Ghosts.GhostPack.Mote, Content.Ghosts.GhostPack.Spitter, Content.Ghosts.GhostPack.Gel,
                               Content.Ghosts.GhostPack.Brute, Content.Ghosts.GhostPack.Titan, Content.Ghosts.GhostPack.King };
            foreach (var b in blobs) if (b == null) Bad("a ghost-form blob monster failed to build");
            GameObject[] kingFx = { Content.Ghosts.GhostPack.KingSlam, Content.Ghosts.GhostPack.KingQuake,
                                 Content.Ghosts.GhostPack.KingDrop, Content.Ghosts.GhostPack.KingDropPool };
            foreach (var e in kingFx) if (e == null) Bad("a King Blob effect failed to build");
            GhostBlobs.SelfCheck(Bad);
            Content.Ghosts.BlobChallenges.SelfCheck(Bad);
            // When bosses are enabled at least 2 must be built; when they are switched off, any
            // built boss is a failure.
            Note("bosses built: " + BossFactory.Built.Count + (Content.Bosses.BossPack.Enabled ? "" : " (switched off: Bosses.Enabled = false)"));
            foreach (Boss b in BossFactory.Built) Note("  " + b.GetDisplayName());
            if (Content.Bosses.BossPack.Enabled && BossFactory.Built.Count < 2) Bad("only " + BossFactory.Built.Count + " of 2 mod bosses built");
            if (!Content.Bosses.BossPack.Enabled && BossFactory.Built.Count > 0) Bad("bosses are switched off but " + BossFactory.Built.Count + " were built");
            // Each hero origin needs a portrait sheet with an Idle frame, the same rule as the
            // ghost-form portraits above.
            foreach (var o in CrawlFurther.Heroes.HeroClasses.All)
            {
                var sheet = Art.SpriteSheets.Get(o.portraitArt);
                if (sheet == null || !sheet.Has("Idle")) Bad("origin " + o.id + " portrait missing");
            }
        }
    }
}
