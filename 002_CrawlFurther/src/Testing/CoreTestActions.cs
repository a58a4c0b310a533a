/*
 * Builds the tester menu by registering actions, lists, number pickers, choices and toggles with
 * TestMode, each filed under one of a few tab name constants. Most handlers find the acting player
 * through Target, make one TestGame or TestCheats call, then report the result with TestMode.Say.
 * The list providers gather the game's own content and the mod's registered content, tag each
 * entry with a group label, and sort vanilla entries ahead of modded ones. Two static fields carry
 * state between controls: the chosen boss, which is also written to BossFactory.Forced and cleared
 * by Reset, and the challenge controller flag, which is read when a challenge starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;
using CrawlFurther.Heroes;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Objects;

namespace CrawlFurther.Testing
{
    /// <summary>
    /// The Test tab of the core half. The player acting can become a ghost,
    /// the hero or any god's monster. Monsters and room objects can be spawned
    /// beside the hero, and the hero can be given items and weapons. The run
    /// can be moved between floors and rooms, and the boss can be picked.
    /// Everyone can be levelled and healed. The tab also sets the game's
    /// speed and view, and opens the unlocks.
    /// </summary>
    internal static class CoreTestActions
    {
        /// <summary>
        /// Tab names for the controls; Vanilla and Modded are never tabs, since they are only
        /// passed to TestItem as the group label of list entries.
        /// </summary>
        private const string Become = "Become";
        private const string Spawn = "Spawn";
        private const string Items = "Items";
        private const string Run = "Run";
        private const string Players = "Player";
        private const string View = "View";
        private const string Unlocks = "Progress";
        private const string Vanilla = "Crawl";
        private const string Modded = "Mods";

        /// <summary>The boss fight the Run tab asks for a portal to.</summary>
        private static Boss s_boss;
        /// <summary>Whether a monster challenge uses a gamepad.</summary>
        private static bool s_challengePad;

        /// <summary>
        /// Each Add method registers its own tab's controls, so this sequence is the order in which
        /// the tabs' controls get added.
        /// </summary>
        internal static void Register()
        {
            AddBecome();
            AddSpawn();
            AddItems();
            AddRun();
            AddPlayers();
            AddView();
            AddUnlocks();
        }

        internal static void Reset()
        {
            // Forced is cleared only while it still holds this tab's pick, so a boss forced by any
            // other code stays in place; the local pick is always dropped.
            if (s_boss != null && BossFactory.Forced == s_boss) BossFactory.Forced = null;
            s_boss = null;
        }

        private static PlayerData Target()
        {
            var pd = TestMode.Player;
            // The throw ends the handler before any game call, so a handler that needs a player
            // never acts on a missing one.
            if (pd == null) throw new TestModeException("No player to act for: start a run with a monster player, or pick one at the top");
            return pd;
        }

        private static string Who(PlayerData pd)
        {
            // Id is zero-based in this label, so Id 0 shows as "P1" and Id 3 as "P4".
            return "P" + (pd.Id + 1);
        }

        /// <summary>Ghost, hero, monster and origin for the player acting.</summary>
        private static void AddBecome()
        {
            TestMode.AddAction(Become, "Become a ghost", () =>
            {
                var pd = Target();
                TestGame.BecomeGhost(pd);
                TestMode.Say(Who(pd) + " is a ghost");
            });
            TestMode.AddAction(Become, "Become the hero (kills the hero)", () =>
            {
                var pd = Target();
                TestGame.BecomeHero(pd);
                TestMode.Say(Who(pd) + " killed the hero: the crown passes in a moment");
            });
            // The list handle is kept so the monster list below can read the god selected here;
            // picking a god only reports it and changes nothing in the game.
            var gods = TestMode.AddList(Become, "God", GodList, item =>
            {
                TestMode.Say("Showing the monsters of " + item.Label);
            });
            // The selection is read each time this provider runs; a missing or non-Deity value
            // becomes null through the cast, and Tree then yields no entries.
            TestMode.AddList(Become, "Monster (by tier)", () => Tree(gods.SelectedValue as Deity), item =>
            {
                var pd = Target();
                TestGame.Become(pd, (GameObject)item.Value);
                TestMode.Say(Who(pd) + " is now " + item.Label);
            });
            TestMode.AddList(Become, "Hero origin", Origins, item =>
            {
                var pd = Target();
                TestGame.SetOrigin(pd, (int)item.Value);
                // The note is added only when the acting player is the hero, because the origin's
                // stats and weapon then wait for the next hero.
                TestMode.Say(Who(pd) + "'s origin is " + item.Label +
                    (pd.IsHero ? " (stats and weapon apply on the next hero)" : ""));
            });
        }

        /// <summary>Hostile monsters and room objects, beside the hero.</summary>
        private static void AddSpawn()
        {
            TestMode.AddAction(Spawn, "Remove the test bots", () =>
            {
                // RemoveTestBots returns the count that the message shows.
                TestMode.Say(TestGame.RemoveTestBots() + " test bots removed");
            });
            TestMode.AddList(Spawn, "Hostile monster", Monsters, item =>
            {
                TestGame.SpawnHostile((GameObject)item.Value);
                TestMode.Say(item.Label + " spawned beside the hero");
            });
            TestMode.AddList(Spawn, "Room object", Objects, item =>
            {
                TestGame.PlaceObject((string)item.Value);
                TestMode.Say(item.Label + " placed beside the hero");
            });
        }

        /// <summary>Items, spells and weapons for the hero.</summary>
        private static void AddItems()
        {
            TestMode.AddList(Items, "Item or spell (to the hero)", ItemList, item =>
            {
                TestGame.GiveItem((Powerup)item.Value);
                TestMode.Say("The hero has " + item.Label);
            });
            TestMode.AddList(Items, "Weapon (to the hero)", WeaponList, item =>
            {
                // Weapon entries carry the prefab paired with its library type string; a weapon
                // found only in the mod registry carries a null type.
                var pair = (KeyValuePair<Weapon, string>)item.Value;
                TestGame.GiveWeapon(pair.Key, pair.Value);
                TestMode.Say("The hero holds " + item.Label);
            });
        }

        private static void AddRun()
        {
            TestMode.AddNumber(Run, "Go to floor (through the evolve screen)", 1, 99, 5, n =>
            {
                TestGame.GoToFloor(n);
                TestMode.Say("Next floor: " + n);
            });
            TestMode.AddAction(Run, "Next floor", () =>
            {
                TestGame.NextFloor();
            });
            TestMode.AddAction(Run, "Go to the boss now", () =>
            {
                // A null s_boss leaves the choice of boss to the game, which is also what the
                // message reports.
                TestGame.GoToBoss(s_boss);
                TestMode.Say("Boss portal: " + (s_boss != null ? BossName(s_boss) : "the game's pick"));
            });
            TestMode.AddAction(Run, "Open the doors", () =>
            {
                TestGame.OpenDoors();
            });
            TestMode.AddAction(Run, "Next room", () =>
            {
                TestGame.NextRoom();
            });
            TestMode.AddAction(Run, "Go to the shop", () =>
            {
                TestGame.GoToStore();
            });
            TestMode.AddAction(Run, "Go to the portal room", () =>
            {
                TestGame.GoToPortal();
            });
            TestMode.AddAction(Run, "Reload this floor", () =>
            {
                TestGame.ReloadLevel();
            });
            // Index 0 is keyboard and index 1 is pad; the getter maps the flag back to an index so
            // the control shows the current setting.
            TestMode.AddChoice(Run, "Challenge controls", new[] { "Keyboard", "Pad 1" }, () => s_challengePad ? 1 : 0, i =>
            {
                s_challengePad = i == 1;
            });
            TestMode.AddList(Run, "Monster challenge (from the menus)", ChallengeList, item =>
            {
                // The pad flag is read when the challenge starts, so the controls choice must be
                // set before the challenge is picked.
                TestGame.StartChallenge((GameObject)item.Value, s_challengePad);
                TestMode.Say("Challenge: " + item.Label + " (the score is not saved in test mode)");
            });
            TestMode.AddList(Run, "God of the player acting", GodList, item =>
            {
                var pd = Target();
                TestGame.SetGod(pd, (Deity)item.Value);
                TestMode.Say(Who(pd) + "'s god is " + item.Label);
            });
            TestMode.AddList(Run, "Boss", Bosses, item =>
            {
                // The "The game's pick" entry holds a null value, so choosing it sets both s_boss
                // and Forced to null.
                s_boss = item.Value as Boss;
                BossFactory.Forced = s_boss;
                // Only the message depends on whether BossFactory has built any bosses; Forced is
                // set either way.
                TestMode.Say("Boss: " + item.Label + (BossFactory.Built.Count > 0 ? " (for Go to the boss now and the next boss fight)" : " (for Go to the boss now)"));
            });
        }

        /// <summary>Levels, gold, healing and the invulnerability cheats.</summary>
        private static void AddPlayers()
        {
            TestMode.AddAction(Players, "Everyone: +1 level and evolve", () =>
            {
                TestGame.LevelUpAll();
                TestMode.Say("Everyone gained a level");
            });
            TestMode.AddAction(Players, "Everyone: skip to level 10", () =>
            {
                TestGame.SkipToLevel10();
                TestMode.Say("Everyone is level 10 or more");
            });
            TestMode.AddNumber(Players, "Hero level", 2, 30, 10, n =>
            {
                TestGame.SetHeroLevel(n);
                TestMode.Say("The hero is level " + n);
            });
            TestMode.AddNumber(Players, "Gold for the player acting", 1, 99999, 100, n =>
            {
                var pd = Target();
                TestGame.AddGold(pd, n);
                TestMode.Say(Who(pd) + " +" + n + " gold");
            });
            TestMode.AddAction(Players, "Full heal: everyone", () =>
            {
                int healed = 0;
                // The count covers only players that are non-null and active and for which
                // FullHeal returned true, so a player it skips or fails on is not counted.
                foreach (var pd in SystemPlayers.GetPlayers()) if (pd != null && pd.IsActive && TestGame.FullHeal(pd)) healed++;
                TestMode.Say(healed + " bodies healed");
            });
            TestMode.AddToggle(Players, "Invulnerable hero", () => TestCheats.InvulnerableHero, v =>
            {
                TestCheats.InvulnerableHero = v;
            });
            TestMode.AddToggle(Players, "Invulnerable monster players", () => TestCheats.InvulnerableMonsters, v =>
            {
                TestCheats.InvulnerableMonsters = v;
            });
            TestMode.AddToggle(Players, "Endless ectoplasm for ghosts", () => TestCheats.EndlessEcto, v =>
            {
                TestCheats.EndlessEcto = v;
            });
        }

        /// <summary>The game's speed, hitboxes, frozen AI and the HUD.</summary>
        private static void AddView()
        {
            // Labels are built from the Speeds array in the same order, so a speed of 2 at index 1
            // shows as "x2" at index 1.
            var names = new string[TestCheats.Speeds.Length];
            for (int i = 0; i < names.Length; i++) names[i] = "x" + TestCheats.Speeds[i];
            // The getter finds the current speed's index in Speeds, which keeps the label in step
            // with TestCheats.Speed.
            TestMode.AddChoice(View, "Game speed", names, () =>
                Array.IndexOf(TestCheats.Speeds, TestCheats.Speed), i =>
            {
                // The chosen index goes straight back into the same Speeds array that produced the
                // labels.
                TestCheats.Speed = TestCheats.Speeds[i];
                TestMode.Say("Game speed x" + TestCheats.Speed);
            });
            TestMode.AddToggle(View, "Hitboxes (red) and hurtboxes (green)", () => TestCheats.Hitboxes, v =>
            {
                TestCheats.Hitboxes = v;
            });
            TestMode.AddToggle(View, "Freeze monster AI and bots", () => TestCheats.FreezeAI, v =>
            {
                TestCheats.FreezeAI = v;
            });
            TestMode.AddToggle(View, "Hide the HUD", () => TestCheats.HideHud, v =>
            {
                TestCheats.HideHud = v;
            });
        }

        private static void AddUnlocks()
        {
            TestMode.AddToggle(Unlocks, "Open everything for this session (nothing is saved)", () => TestCheats.UnlockAll, v =>
            {
                // This toggle changes only TestCheats.UnlockAll for the session; the action below
                // goes through the game's own unlock system instead.
                TestCheats.UnlockAll = v;
                TestMode.Say(v ? "Everything is open until the game closes or this is switched off" : "Back to your real unlocks");
            });
            TestMode.AddAction(Unlocks, "The game's open-everything item (writes your save)", () =>
            {
                // DebugUnlockAll runs on the SystemUnlocks singleton, and its result is reported
                // as written to the save.
                Singleton<SystemUnlocks>.Get.DebugUnlockAll();
                TestMode.Say("Every vanilla unlock is now in your save");
            });
        }

        // ------------------------------------------------------------ The lists

        private static IEnumerable<TestItem> GodList()
        {
            // A null deity collection yields no entries, and null deities inside it are skipped.
            var deities = SystemDeity.GetDeities();
            if (deities != null) foreach (var d in deities)
            {
                if (d != null) yield return new TestItem(d.GetName(), d);
            }
        }

        /// <summary>A god's monsters, each with its tier.</summary>
        private static IEnumerable<TestItem> Tree(Deity god)
        {
            if (god == null) yield break;
            foreach (var kv in TestGame.Tree(god))
            {
                // Each entry's value is the monster GameObject that the Become handler casts back,
                // and its group is the tier, for example "Tier 2".
                yield return new TestItem(TestNames.Of(kv.Key), kv.Key, "Tier " + kv.Value);
            }
        }

        private static IEnumerable<TestItem> Origins()
        {
            // The value stored is the index into HeroClasses.All, which the origin handler casts
            // back to int for SetOrigin.
            for (int i = 0; i < HeroClasses.All.Count; i++)
            {
                var o = HeroClasses.All[i];
                // An empty name falls back to the id; a tier of 0 gives no group, and any other
                // tier is shown by its name.
                yield return new TestItem(string.IsNullOrEmpty(o.name) ? o.id : o.name, i,
                    (int)o.tier == 0 ? null : o.tier.ToString());
            }
        }

        /// <summary>Every monster, vanilla first then ours.</summary>
        private static IEnumerable<TestItem> Monsters()
        {
            var vanilla = new List<TestItem>();
            var modded = new List<TestItem>();
            var ours = new HashSet<GameObject>();
            // The set holds the GameObjects the mod's MonsterFactory built, and membership in it
            // decides whether a monster is listed under Mods or Crawl.
            foreach (var go in MonsterFactory.Built.Values) if (go != null) ours.Add(go.gameObject);
            foreach (var go in TestGame.AllMonsters())
            {
                bool mod = ours.Contains(go);
                (mod ? modded : vanilla).Add(new TestItem(TestNames.Of(go), go, mod ? Modded : Vanilla));
            }
            return Sorted(vanilla, modded);
        }

        /// <summary>Every item and spell, vanilla first then ours.</summary>
        private static IEnumerable<TestItem> ItemList()
        {
            var vanilla = new List<TestItem>();
            var modded = new List<TestItem>();
            var seen = new HashSet<Powerup>();
            // Library items found in this registry set are grouped as modded.
            var ours = new HashSet<Powerup>(ItemRegistry.Items.Values);
            // With no SystemLibrary instance the library loop is skipped, so only registry items
            // appear, all under Mods.
            if (Singleton<SystemLibrary>.HasInstance())
            {
                foreach (var entry in SystemLibrary.GetItems())
                {
                    var prefab = entry != null && entry.m_prefab != null ? entry.m_prefab.GetComponent<Powerup>() : null;
                    // Entries with no prefab or no Powerup component are skipped, and seen drops a
                    // prefab the library lists more than once.
                    if (prefab == null || !seen.Add(prefab)) continue;
                    (ours.Contains(prefab) ? modded : vanilla).Add(
                        new TestItem(Name(entry.m_name, prefab.gameObject), prefab, ours.Contains(prefab) ? Modded : Vanilla));
                }
            }
            // Registry items the library did not list are added here, so every registered item
            // appears exactly once.
            foreach (var p in ItemRegistry.Items.Values)
            {
                if (p != null && seen.Add(p))
                    modded.Add(new TestItem(TestNames.Of(p.gameObject), p, Modded));
            }
            return Sorted(vanilla, modded);
        }

        private static IEnumerable<TestItem> WeaponList()
        {
            var vanilla = new List<TestItem>();
            var modded = new List<TestItem>();
            var seen = new HashSet<string>();
            var ours = new HashSet<Weapon>(ItemRegistry.Weapons.Values);
            if (Singleton<SystemLibrary>.HasInstance())
            {
                foreach (var entry in SystemLibrary.GetWeapons())
                {
                    var prefab = entry != null && entry.m_prefab != null ? entry.m_prefab.GetComponent<Weapon>() : null;
                    // The de-duplication key is the prefab name plus the type, so one weapon
                    // prefab is listed once for each distinct type; a prefab named "Axe" with type
                    // "Heavy" gets the key "Axe|Heavy".
                    if (prefab == null || !seen.Add(prefab.name + "|" + entry.m_type)) continue;
                    bool mod = ours.Contains(prefab);
                    (mod ? modded : vanilla).Add(new TestItem(Name(entry.m_name, prefab.gameObject),
                        new KeyValuePair<Weapon, string>(prefab, entry.m_type), mod ? Modded : Vanilla));
                }
            }
            foreach (var w in ItemRegistry.Weapons.Values)
            {
                // A registry weapon gets the key name plus "|", which matches a library entry
                // whose type was null or empty, because concatenating null adds nothing; only then
                // is it left out here.
                if (w != null && seen.Add(w.name + "|"))
                    modded.Add(new TestItem(TestNames.Of(w.gameObject), new KeyValuePair<Weapon, string>(w, null), Modded));
            }
            return Sorted(vanilla, modded);
        }

        private static IEnumerable<TestItem> Bosses()
        {
            var items = new List<TestItem>();
            // The first entry holds a null value and stands for letting the game pick the boss.
            items.Add(new TestItem("The game's pick", null));
            var seen = new HashSet<Boss>();
            // Bosses come from the Constants singleton's m_bosses when an instance exists, and are
            // grouped as vanilla.
            var bosses = Singleton<Constants>.HasInstance() ? Singleton<Constants>.Get.m_bosses : null;
            if (bosses != null)
            {
                foreach (var b in bosses)
                {
                    if (b != null && seen.Add(b)) items.Add(new TestItem(BossName(b), b, Vanilla));
                }
            }
            // Bosses from BossFactory that Constants did not already list are added under Mods;
            // null entries are skipped on both passes.
            foreach (var b in BossFactory.Built)
            {
                if (b != null && seen.Add(b)) items.Add(new TestItem(BossName(b), b, Modded));
            }
            return items;
        }

        private static string BossName(Boss b)
        {
            string n = null;
            // Any exception from GetDisplayName is swallowed, so a boss whose display name fails
            // still gets a label.
            try { n = b.GetDisplayName(); } catch { }
            // An empty name falls back to TestNames.Plain of the object name; otherwise spaces and
            // hyphens are trimmed from both ends, so "- Name -" becomes "Name".
            return string.IsNullOrEmpty(n) ? TestNames.Plain(b.name) : n.Trim(' ', '-');
        }

        private static string Name(string vaultName, GameObject prefab)
        {
            // The name the library gives is preferred, and the prefab's generated name is used
            // only when that name is empty.
            return string.IsNullOrEmpty(vaultName) ? TestNames.Of(prefab) : vaultName;
        }

        private static List<TestItem> Sorted(List<TestItem> vanilla, List<TestItem> mods)
        {
            // Both lists are sorted by label ignoring case, then the modded list is appended to
            // the vanilla list, which is changed in place and returned.
            vanilla.Sort((a, b) => String.Compare(a.Label, b.Label, StringComparison.OrdinalIgnoreCase));
            mods.Sort((a, b) => String.Compare(a.Label, b.Label, StringComparison.OrdinalIgnoreCase));
            vanilla.AddRange(mods);
            return vanilla;
        }

        /// <summary>The challenge monsters, vanilla first then ours.</summary>
        private static IEnumerable<TestItem> ChallengeList()
        {
            var vanilla = new List<TestItem>();
            var modded = new List<TestItem>();
            var ours = new HashSet<GameObject>();
            foreach (var go in MonsterFactory.Built.Values) if (go != null) ours.Add(go.gameObject);
            // The grouping matches the full monster list, but the entries come from
            // ChallengeMonsters.
            foreach (var go in TestGame.ChallengeMonsters())
            {
                bool mod = ours.Contains(go);
                (mod ? modded : vanilla).Add(new TestItem(TestNames.Of(go), go, mod ? Modded : Vanilla));
            }
            return Sorted(vanilla, modded);
        }

        /// <summary>The built room objects, grouped by kind.</summary>
        private static IEnumerable<TestItem> Objects()
        {
            var list = new List<TestItem>();
            foreach (var kv in ObjectKit.Defs)
            {
                // Definitions that ObjectKit has not built are skipped, so the list offers only
                // objects that can be placed; each entry's value is its definition key, which
                // PlaceObject receives.
                if (!ObjectKit.Built.ContainsKey(kv.Key)) continue;
                string label = string.IsNullOrEmpty(kv.Value.name) ? kv.Key : kv.Value.name;
                list.Add(new TestItem(label, kv.Key, kv.Value.kind.ToString()));
            }
            // Entries are ordered by kind first and then by label, both by ordinal comparison, so
            // uppercase letters sort ahead of lowercase.
            list.Sort((a, b) => a.Group == b.Group ? string.CompareOrdinal(a.Label, b.Label) : string.CompareOrdinal(a.Group, b.Group));
            return list;
        }
    }
}
