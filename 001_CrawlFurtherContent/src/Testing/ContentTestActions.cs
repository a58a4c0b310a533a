using System;
using System.Collections.Generic;
using CrawlFurther.Content.Ghosts;
using CrawlFurther.Content.Secrets;
using CrawlFurther.Ghosts;
using CrawlFurther.Monsters;
using CrawlFurther.Testing;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Testing
{
    /// <summary>
    /// The test mode's actions for the mod's content: becoming any ghost or any blob's body, reading a
    /// boss or a secret statue, placing one.
    /// </summary>
    internal static class ContentTestActions
    {
        const string Become = "Become";
        const string Secrets = "Secrets";
        static float s_bossChance = -1f;

        internal static void Register()
        {
            // Put back the boss chance there was when test mode is switched off.
            TestMode.SwitchedOff += delegate
            {
                if(s_bossChance >= 0f) BossFactory.Chance = s_bossChance;
            };

            TestMode.AddList(Become, "Ghost form", GhostForms, delegate(TestItem item)
            {
                var player = Player();
                if(player.IsBot) throw new TestModeException("Bots always use the plain Wisp: pick a human player");
                // A refused pick (a locked form, or a player who cannot become a ghost) is undone.
                var entry = GhostPack.Forms[(int)item.Value];
                int before;
                var was = GhostPack.Chosen.TryGetValue(player.Id, out before);
                GhostPack.Chosen[player.Id] = (int)item.Value;
                try
                {
                    if(GhostPack.DefOf(player) != entry)
                        throw new TestModeException(item.Label + " is still locked: switch on Open everything on the Progress page");
                    TestGame.BecomeGhost(player);
                }
                catch(TestModeException)
                {
                    if(was) GhostPack.Chosen[player.Id] = before; else GhostPack.Chosen.Remove(player.Id);
                    throw;
                }
                TestMode.Say("P" + (player.Id + 1) + " is a " + item.Label + " ghost");
            });

            // The blob the chosen form spawns: the Gleaner, Poltergeist and Binder pick their own, silver
            // and gold pick any. A locked body cannot be worn either.
            TestMode.AddList(Become, "Ghost blob", GhostBlobList, delegate(TestItem item)
            {
                var player = Player();
                if(player.IsBot) throw new TestModeException("Bots always spawn their form's default blob: pick a human player");
                var blob = item.Value as GhostBlobDef;
                var form = GhostPack.DefOf(player);
                if(blob != null && !GhostBlobs.Fits(blob, form)) throw new TestModeException("The "
                    + form.name + " ghost cannot pick " + item.Label + ": the Gleaner, Poltergeist and Binder pick their own, silver and gold pick any");
                if(blob != null && !GhostBlobs.IsOpen(blob)) throw new TestModeException(item.Label + " is still locked: switch on Open everything on the Progress page");
                GhostBlobs.SetPick(player.Id, form, blob);
                TestGame.BecomeGhost(player);
                TestMode.Say("P" + (player.Id + 1) + "'s ghost spawns the " + GhostBlobs.ChoiceOf(player).name);
            });

            // Become now, then press the body button for its special: the charge is full already.
            TestMode.AddList(Become, "Blob (special ready)", BlobBodies, delegate(TestItem item)
            {
                var player = Player();
                var body = TestGame.Become(player, (UnityEngine.GameObject)item.Value);
                var monster = body != null ? body.GetComponent<Player>() : null;
                if(monster == null) throw new TestModeException("The blob did not spawn");
                if(!monster.HasSpecialAttack())
                {
                    TestMode.Say("P" + (player.Id + 1) + " is a " + item.Label + " (it has no special)");
                    return;
                }
                R.Set(monster, "m_specialCharge", monster.GetSpecialChargeTime() + 0.01f);
                TestMode.Say("P" + (player.Id + 1) + " is a " + item.Label + ": press " + GhostControls.Name(player) + " for its special");
            });

            TestMode.AddList(Become, "Silver ascended final", Finals, delegate(TestItem item)
            {
                var player = Player();
                var body = TestGame.Become(player, (UnityEngine.GameObject)item.Value);
                GhostSlots.Ascend(body);
                TestMode.Say("P" + (player.Id + 1) + " is a silver ascended " + item.Label);
            });

            TestMode.AddToggle(Secrets, "Every boss fight is a mod boss", delegate
            {
                return BossFactory.Built.Count > 0 && BossFactory.Chance >= 1f;
            }, delegate(bool on)
            {
                if(BossFactory.Built.Count == 0) throw new TestModeException("The mod bosses are switched off: turn on Enabled in the Bosses part of the mod's config");
                if(s_bossChance < 0f) s_bossChance = BossFactory.Chance;
                BossFactory.Chance = on ? 1f : s_bossChance;
            });

            TestMode.AddList(Secrets, "Secret monster (become)", SecretMonsters, delegate(TestItem item)
            {
                var player = Player();
                TestGame.Become(player, (UnityEngine.GameObject)item.Value);
                TestMode.Say("P" + (player.Id + 1) + " is now " + item.Label);
            });

            // Placed beside the hero, in the current room.
            TestMode.AddList(Secrets, "Secret statue (place)", SecretStatueList, delegate(TestItem item)
            {
                var room = SystemLevel.GetCurrentRoom();
                if(!TestGame.InLevel || room == null) throw new TestModeException("Start a run first");
                if(StatuePlacement.Spawn(TestGame.BesideHero(), room.transform, (string)item.Value) == null) throw new TestModeException("The secret statues are not built");
                TestMode.Say(item.Label + " statue placed beside the hero");
            });
        }

        static PlayerData Player()
        {
            var player = TestMode.Player;
            if(player == null) throw new TestModeException("No player to act for: start a run with a monster player, or pick one at the top");
            return player;
        }

        /// <summary>
        /// One item per ghost form the pack carries, by slot: those of a tier above the first go under
        /// Custom slots.
        /// </summary>
        static IEnumerable<TestItem> GhostForms()
        {
            for(var i = 0; i < GhostPack.Forms.Count; i++)
            {
                var entry = GhostPack.Forms[i];
                yield return new TestItem(entry.name, i, entry.tier == CrawlFurther.Gods.SlotTier.Regular ? null : "Custom slots");
            }
        }

        /// <summary>
        /// The pack's blob bodies, skipping any that is not built.
        /// </summary>
        static IEnumerable<TestItem> BlobBodies()
        {
            foreach(var prefab in new[] { GhostPack.Mote, GhostPack.Spitter, GhostPack.Gel, GhostPack.Brute, GhostPack.Titan, GhostPack.King })
            {
                if(prefab == null) continue;
                yield return new TestItem(Name(prefab.gameObject), prefab.gameObject);
            }
        }

        /// <summary>
        /// What a ghost can be given to spawn: its form's default, or any blob, the ones a challenge
        /// unlocks marked as such.
        /// </summary>
        static IEnumerable<TestItem> GhostBlobList()
        {
            yield return new TestItem("Form default", null);
            foreach(var blob in GhostBlobs.All)
            {
                yield return new TestItem(blob.name, blob, blob.unlock == null ? null : "Unlocked by a challenge");
            }
        }

        /// <summary>
        /// Every ascended final a silver can spawn as, swept from each deity's evolution tree, each once.
        /// </summary>
        static IEnumerable<TestItem> Finals()
        {
            var seen = new HashSet<UnityEngine.GameObject>();
            foreach(var deity in SystemDeity.GetDeities() ?? new List<Deity>())
            {
                if(deity == null) continue;
                foreach(var pair in TestGame.Tree(deity))
                {
                    if(!GhostSlots.IsFinal(pair.Key, pair.Key.name) || !seen.Add(pair.Key)) continue;
                    yield return new TestItem(Name(pair.Key), pair.Key, deity.GetName());
                }
            }
        }

        static IEnumerable<TestItem> SecretMonsters()
        {
            foreach(var id in SecretStatues.Ids)
            {
                var prefab = Prefab(id);
                if(prefab != null) yield return new TestItem(Name(prefab), prefab, "Secret statues");
            }
            foreach(var id in SilverUniques.Ids)
            {
                var prefab = Prefab(id);
                if(prefab != null) yield return new TestItem(Name(prefab), prefab, "Silver uniques");
            }
            // The gold secret's own tree.
            foreach(var id in GoldSecret.TreeIds)
            {
                var prefab = Prefab(id);
                if(prefab != null) yield return new TestItem(Name(prefab), prefab, "Gold secret");
            }
        }

        /// <summary>
        /// One per mod secret statue: the id is what is placed, named after its monster where that is
        /// built.
        /// </summary>
        static IEnumerable<TestItem> SecretStatueList()
        {
            foreach(var id in SecretStatues.Ids)
            {
                var monster = Prefab(id);
                yield return new TestItem(monster != null ? Name(monster) : id, id,
                    id == "ModStmLachrymosa" ? "Legendary" : null);
            }
        }

        static UnityEngine.GameObject Prefab(string id)
        {
            if(string.IsNullOrEmpty(id)) return null;
            Player monster;
            // Ours by id, with or without the save prefix.
            var ours = MonsterFactory.Built.TryGetValue(id, out monster);
            if((!ours || monster == null) && id.StartsWith("Mod")) ours = MonsterFactory.Built.TryGetValue(id.Substring(3), out monster);
            if(ours && monster != null) return monster.gameObject;
            // Catalogue ids are the prefab's own name instead.
            foreach(var pair in MonsterFactory.Built)
            {
                if(pair.Value != null && pair.Value.gameObject.name == id) return pair.Value.gameObject;
            }
            return null;
        }

        static string Name(UnityEngine.GameObject prefab)
        {
            if(Singleton<SystemLibrary>.HasInstance())
            {
                var entry = SystemLibrary.GetMonsterEntry(prefab);
                if(entry != null && !string.IsNullOrEmpty(entry.m_name)) return entry.m_name;
            }
            var name = prefab.name;
            return name.StartsWith("Mod") ? name.Substring(3) : name;
        }
    }
}
