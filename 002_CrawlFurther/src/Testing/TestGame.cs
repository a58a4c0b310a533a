/*
 * Runs test actions against a live run through static methods that first check that a run is
 * underway, via Level or HeroBody, and throw TestModeException with a player-facing message when a
 * precondition fails. Private game members are looked up by reflection once and paired with their
 * names in Hooks. Every body change goes through Swap, which spawns the new prefab, retires the
 * old body, binds the player data and closes the room's doors. Bots made by SpawnHostile are
 * recorded in a shared slot list that RemoveTestBots later walks.
 */
using System.Collections.Generic;
using System.Reflection;
using CrawlFurther.Heroes;
using CrawlFurther.Objects;
using CrawlFurther.UI;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Testing
{
    // Test actions against the running game. Every action throws TestModeException when unsafe.
    public static class TestGame
    {
        /// <summary>
        /// These lookups run once, when the class is first used; AccessTools yields null for a name
        /// it cannot find, and Hooks pairs each result with its name so that can be checked.
        /// </summary>
        private static readonly MethodInfo s_openDoors =
            AccessTools.Method(typeof(SystemLevel), "DebugOpenDoors", null, null);
        private static readonly MethodInfo s_reload =
            AccessTools.Method(typeof(SystemLevel), "DebugReloadLevel", null, null);
        private static readonly MethodInfo s_endLevel =
            AccessTools.Method(typeof(SystemLevel), "DebugEndLevel", null, null);
        private static readonly MethodInfo s_toStore =
            AccessTools.Method(typeof(SystemLevel), "DebugTeleportToStore", null, null);
        private static readonly MethodInfo s_toPortal =
            AccessTools.Method(typeof(SystemLevel), "DebugTeleportToPortal", null, null);
        /// <summary>
        /// Read by GoToBoss to reach the level's encounter object without a public getter.
        /// </summary>
        private static readonly FieldInfo s_bossEncounter =
            AccessTools.Field(typeof(SystemLevel), "m_bossEncounter");
        /// <summary>
        /// The floor counter that GoToFloor writes just before ending the level.
        /// </summary>
        private static readonly FieldInfo s_floor =
            AccessTools.Field(typeof(SystemGame), "m_level");

        // Player slots filled with test bots, so they can be removed again.
        private static readonly List<int> s_bots = new List<int>();

        // The reflected game members, by name.
        internal static IEnumerable<KeyValuePair<string, MemberInfo>> Hooks()
        {
            yield return new KeyValuePair<string, MemberInfo>("SystemLevel.DebugOpenDoors", s_openDoors);
            yield return new KeyValuePair<string, MemberInfo>("SystemLevel.DebugReloadLevel", s_reload);
            yield return new KeyValuePair<string, MemberInfo>("SystemLevel.DebugEndLevel", s_endLevel);
            yield return new KeyValuePair<string, MemberInfo>("SystemLevel.DebugTeleportToStore", s_toStore);
            yield return new KeyValuePair<string, MemberInfo>("SystemLevel.DebugTeleportToPortal", s_toPortal);
            yield return new KeyValuePair<string, MemberInfo>("SystemLevel.m_bossEncounter", s_bossEncounter);
            yield return new KeyValuePair<string, MemberInfo>("SystemGame.m_level", s_floor);
        }

        /// <summary>
        /// Requires all three of a level system, a hero body and a current room, because the
        /// actions below use each of them.
        /// </summary>
        public static bool InLevel
        {
            get
            {
                // HasInstance is tested first, so the static getters are only asked when a level
                // exists.
                return Singleton<SystemLevel>.HasInstance()
                    && SystemLevel.GetHeroObject() != null
                    && SystemLevel.GetCurrentRoom() != null;
            }
        }

        /// <summary>
        /// The gate for nearly every action; callers that only need the check discard the returned
        /// level.
        /// </summary>
        private static SystemLevel Level()
        {
            if (!InLevel) throw new TestModeException("Start a run first");
            return Singleton<SystemLevel>.Get;
        }

        /// <summary>
        /// Calls Level only for its check, so a missing run reports "Start a run first" before the
        /// hero is read.
        /// </summary>
        private static GameObject HeroBody()
        {
            Level();
            return SystemLevel.GetHeroObject();
        }

        /// <summary>
        /// The checks run in this order so the message names the first thing wrong; a ghost passes,
        /// since it still has a GameObject.
        /// </summary>
        private static GameObject MonsterPlayerBody(PlayerData pd)
        {
            Level();
            if (pd == null) throw new TestModeException("No monster player to act for: join one, or pick one at the top");
            if (pd.IsHero) throw new TestModeException("That player is the hero: pick a monster player at the top");
            if (pd.GameObject == null) throw new TestModeException("That player has no body or ghost right now");
            return pd.GameObject;
        }

        // A free spot a little way from the hero; swapped bodies are born here.
        public static Vector3 BesideHero()
        {
            // Tries 40 units to the right of the hero first, through SafePoint with 10f as its
            // third argument.
            Vector2 hero = HeroBody().transform.position;
            Vector2 spot = ModUtil.SafePoint(hero, hero + new Vector2(40f, 0f), 10f);
            // A squared distance under 100 means the spot is less than 10 units from the hero, for
            // example 3 units when a wall is near on the right (9 < 100), so the left side is
            // tried and used as it comes.
            if ((spot - hero).sqrMagnitude < 100f)
                spot = ModUtil.SafePoint(hero, hero + new Vector2(-40f, 0f), 10f);
            // The spot is always placed at z 0.
            return new Vector3(spot.x, spot.y, 0f);
        }

        // Becomes a monster: the new body stands where the last one stood.
        public static GameObject Become(PlayerData pd, GameObject prefab)
        {
            // The position is copied and z reset to 0, so the new body appears on the same plane
            // as the others.
            Vector3 at = MonsterPlayerBody(pd).transform.position;
            at.z = 0f;
            return Swap(pd, prefab, at);
        }

        /// <summary>
        /// Spawns the new body, removes the old one, binds the player data to the new body and
        /// keeps the old facing; both Become and SpawnHostile rely on it.
        /// </summary>
        private static GameObject Swap(PlayerData pd, GameObject prefab, Vector3 at)
        {
            if (prefab == null || prefab.GetComponent<Player>() == null)
                throw new TestModeException("That is not a monster");
            SystemLevel level = Level();

            GameObject old = pd.GameObject;
            // The facing must be read before the old body is despawned, as it comes from a
            // negative x scale.
            bool faced = old != null && old.transform.localScale.x < 0f;

            GameObject fresh = ExtentionsMethodsPool.Spawn(prefab, at);
            if (old != null)
            {
                // Only a living body is reported to the level as a despawned monster; a ghost body
                // is just returned to the pool.
                if (pd.IsAlive) level.OnMonsterDespawned(old);
                ExtentionsMethodsPool.Despawn(old);
            }
            // Binding happens after the old body is gone, so the player data ends up pointing at
            // the fresh body.
            fresh.GetComponent<Player>().InitAsPlayer(pd);
            // Abs makes the x scale negative whatever sign the prefab's scale has, so the new body
            // faces the same way the old one did.
            if (faced)
                fresh.transform.localScale = new Vector3(-Mathf.Abs(fresh.transform.localScale.x),
                    fresh.transform.localScale.y, fresh.transform.localScale.z);

            // Doors close after every swap, except in powerup rooms.
            CloseDoors();
            return fresh;
        }

        // A living body dies; otherwise the body is replaced by a fresh ghost.
        public static void BecomeGhost(PlayerData pd)
        {
            // A living body is made to suicide and the method returns, so this code spawns no
            // ghost for it.
            GameObject body = MonsterPlayerBody(pd);
            if (pd.IsAlive)
            {
                Health health = body.GetComponent<Health>();
                if (health == null) throw new TestModeException("That body cannot die");
                health.Suicide();
                return;
            }
            // For a ghost, the position is saved first, then the body is despawned and unlinked
            // from the player before a new ghost is spawned on the same spot.
            Vector3 at = body.transform.position;
            ExtentionsMethodsPool.Despawn(body);
            pd.OnGameObjectUnassigned();
            Level().SpawnGhost(pd, at, 0f);
        }

        /// <summary>
        /// Kills the hero with damage credited to this monster player through DamageSource; a ghost
        /// cannot do this.
        /// </summary>
        public static void BecomeHero(PlayerData pd)
        {
            GameObject body = MonsterPlayerBody(pd);
            if (!pd.IsAlive)
                throw new TestModeException("A ghost cannot take the crown: become a monster first");
            Health heroHealth = HeroBody().GetComponent<Health>();
            if (SystemLevel.GetBossEncounterActive())
                throw new TestModeException("Not during a boss fight");

            // The damage is current health plus one, for example 36 against 35 health, so the blow
            // is always lethal.
            heroHealth.InstaKill(new DamageInfo(heroHealth.GetHealthCurrent() + 1f, 0f, 0f,
                Vector2.zero, new DamageSource(body, body, pd)));
        }

        /// <summary>
        /// Stores the chosen origin index under the player's Id and applies it at once; no run
        /// check is made here.
        /// </summary>
        public static void SetOrigin(PlayerData pd, int index)
        {
            if (pd == null) throw new TestModeException("No player picked");
            // The index must fall within HeroClasses.All, so with 5 origins only 0 to 4 are
            // accepted.
            if (index < 0 || index >= HeroClasses.All.Count) throw new TestModeException("No such origin");
            HeroClasses.Chosen[pd.Id] = index;
            HeroClasses.Apply(pd);
        }

        // AI monsters are spawned beside the hero on their own; any other monster takes a free
        // player slot as a bot.
        public static GameObject SpawnHostile(GameObject prefab)
        {
            // BesideHero runs first, so outside a run the "Start a run first" message comes before
            // the prefab check.
            Vector3 at = BesideHero();
            if (prefab == null || prefab.GetComponent<Player>() == null)
                throw new TestModeException("That is not a monster");

            // Prefabs that carry PlayerAI are spawned as AI with InitAsAI(null) and take no player
            // slot.
            if (prefab.GetComponent<PlayerAI>() != null)
            {
                GameObject orphan = ExtentionsMethodsPool.Spawn(prefab, at);
                orphan.GetComponent<Player>().InitAsAI(null);
                CloseDoors();
                return orphan;
            }
            // Other monsters need a player slot: the slot is made a bot and then given this prefab
            // through Swap.
            int slot = FreeSlot();
            if (slot < 0)
                throw new TestModeException("All four player slots are in use: remove the test bots first");
            Singleton<SystemPlayers>.Get.AssignBot(slot);
            // Each slot is recorded once, even if it is reused as a bot again.
            if (!s_bots.Contains(slot)) s_bots.Add(slot);
            return Swap(SystemPlayers.GetPlayer(slot), prefab, at);
        }

        /// <summary>
        /// Returns the first slot whose player data exists but is inactive, or -1; with slots 0 and
        /// 1 active, it returns 2.
        /// </summary>
        private static int FreeSlot()
        {
            for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
            {
                PlayerData pd = SystemPlayers.GetPlayer(i);
                if (pd != null && !pd.IsActive) return i;
            }
            return -1;
        }

        /// <summary>
        /// Walks a copy of the recorded slots, because entries are removed while looping; the
        /// return value counts only slots actually taken back.
        /// </summary>
        public static int RemoveTestBots()
        {
            int removed = 0;
            foreach (int slot in s_bots.ToArray())
            {
                PlayerData pd = SystemPlayers.GetPlayer(slot);
                // Slots that are no longer active bots are dropped from the record and not
                // counted.
                if (pd == null || !pd.IsActive || !pd.IsBot)
                {
                    s_bots.Remove(slot);
                    continue;
                }
                // A bot that holds the crown is left in place and stays recorded, so a later call
                // can retry it.
                if (pd.IsHero) continue;
                removed++;
                GameObject body = pd.GameObject;
                if (body != null)
                {
                    Player player = body.GetComponent<Player>();
                    // A living body with a Player goes through Player.Despawn; a ghost, or a body
                    // without a Player, goes straight back to the pool.
                    if (pd.IsAlive && player != null) player.Despawn();
                    else ExtentionsMethodsPool.Despawn(body);
                    pd.OnGameObjectUnassigned();
                }
                // The slot is unassigned only after its body has been unlinked from the player.
                Singleton<SystemPlayers>.Get.UnassignPlayer(slot);
                s_bots.Remove(slot);
            }
            return removed;
        }

        // An object by id, set down in the current room beside the hero.
        public static GameObject PlaceObject(string id)
        {
            // The room is read before BesideHero, but BesideHero still throws the "Start a run
            // first" message when no run is on.
            Room room = SystemLevel.GetCurrentRoom();
            GameObject obj = ObjectKit.SpawnAt(id, room, BesideHero());
            if (obj == null) throw new TestModeException("No space for it here (room objects never go in a boss room)");
            return obj;
        }

        public static void GiveItem(Powerup item)
        {
            HeroBody();
            if (item == null) throw new TestModeException("No such item");
            // A null result means the hero refused the item, which is reported as an error.
            Powerup taken = Powerup.Collect(item, SystemPlayers.GetHeroPlayerData(), true, false);
            if (taken == null) throw new TestModeException("The hero cannot take that one (already held, or not for this hero)");
        }

        // A weapon for the hero, with an optional combo.
        public static void GiveWeapon(Weapon weapon, string combo = null)
        {
            // The hero is read before the weapon is checked, so outside a run the run message
            // wins.
            Player hero = HeroBody().GetComponent<Player>();
            if (weapon == null) throw new TestModeException("No such weapon");
            WeaponData data = new WeaponData();
            // An empty or null combo uses the plain Init; any other value goes to the combo
            // overload with false.
            if (string.IsNullOrEmpty(combo)) data.Init(weapon);
            else data.Init(weapon, combo, false);
            hero.ChangeWeapon(data);
        }

        /// <summary>
        /// No run check: this works on any picked player data.
        /// </summary>
        public static void SetGod(PlayerData pd, Deity god)
        {
            if (pd == null) throw new TestModeException("No player picked");
            if (god == null) throw new TestModeException("No such god");
            pd.SetDeity(god);
        }

        // Ends the level with the floor counter set so that the asked floor comes next.
        public static void GoToFloor(int floor)
        {
            // Both the level and the game system must exist, because the counter lives on
            // SystemGame.
            SystemLevel level = Level();
            if (!Singleton<SystemGame>.HasInstance())
                throw new TestModeException("Start a run first");
            // The counter is set one below the target and clamped at 0, so asking for floor 3
            // writes 2, and floor 0 or 1 writes 0.
            s_floor.SetValue(Singleton<SystemGame>.Get, Mathf.Max(0, floor - 1));
            s_endLevel.Invoke(level, null);
        }

        /// <summary>
        /// Ends the level without touching the floor counter.
        /// </summary>
        public static void NextFloor() { s_endLevel.Invoke(Level(), null); }

        /// <summary>
        /// Starts the chosen boss in the current room through the level's encounter object, taken
        /// by reflection.
        /// </summary>
        public static void GoToBoss(Boss boss)
        {
            SystemLevel level = Level();
            BossEncounter encounter = s_bossEncounter.GetValue(level) as BossEncounter;
            if (encounter == null) throw new TestModeException("This floor has no boss encounter");
            if (encounter.GetActive()) throw new TestModeException("A boss fight is already on");
            encounter.Start(SystemLevel.GetCurrentRoom(), null, boss);
        }

        /// <summary>
        /// These invoke the game's private debug methods on the current level with no arguments.
        /// </summary>
        public static void OpenDoors() { s_openDoors.Invoke(Level(), null); }
        public static void ReloadLevel() { s_reload.Invoke(Level(), null); }
        public static void GoToStore() { s_toStore.Invoke(Level(), null); }
        public static void GoToPortal() { s_toPortal.Invoke(Level(), null); }

        // Across to the adjacent room, preferring one not yet seen.
        public static void NextRoom()
        {
            // Keeps the first usable neighbour and replaces it only when the kept room is seen and
            // the new one is not; with doors to A (seen), B (unseen) and C (unseen), A is taken
            // and then B, and B stays.
            SystemLevel level = Level();
            Room here = SystemLevel.GetCurrentRoom();
            Room next = null;
            foreach (DoorData door in here.m_doors)
            {
                if (door == null || door.m_room == null || door.m_room == here) continue;
                if (next == null || (!door.m_room.GetSeenRoom() && next.GetSeenRoom())) next = door.m_room;
            }
            if (next == null) throw new TestModeException("This room has no other room to go to");
            // The hero is moved to the room's own transform position before the level is told of
            // the teleport.
            HeroBody().transform.position = next.transform.position;
            level.OnTeleportToRoom(next);
        }

        // Shuts the current room's doors; powerup rooms stay open.
        private static void CloseDoors()
        {
            // A null current room is skipped quietly, because Swap and SpawnHostile call this
            // after spawning.
            Room room = SystemLevel.GetCurrentRoom();
            if (room != null && !room.m_isPowerupRoom) room.CloseDoors(false);
        }

        /// <summary>
        /// Level is called only for its run check.
        /// </summary>
        public static void LevelUpAll() { Level(); Singleton<SystemPlayers>.Get.DebugSimulateLevelIncrease(); }
        public static void SkipToLevel10() { Level(); Singleton<SystemPlayers>.Get.DebugSkipToLevel10(); }

        // Levels only go up.
        public static void SetHeroLevel(int level)
        {
            // Raising the level is the only change allowed; at level 4, asking for 4 or lower
            // throws.
            HeroBody();
            PlayerGameData data = SystemPlayers.GetHeroPlayerData().GameData;
            if (level <= data.Level)
                throw new TestModeException("The hero is already level " + data.Level + "; levels only go up");
            data.TutorialSetLevel(level);
        }
        /// <summary>
        /// The amount is passed on unchanged, and no run check is made.
        /// </summary>
        public static void AddGold(PlayerData pd, int amount)
        {
            if (pd == null) throw new TestModeException("No player picked");
            pd.OnGoldCollected(amount);
        }
        /// <summary>
        /// Returns false instead of throwing when there is no living body with Health, so callers
        /// can heal many players and skip the rest.
        /// </summary>
        public static bool FullHeal(PlayerData pd)
        {
            if (pd == null || pd.GameObject == null || !pd.IsAlive) return false;
            Health health = pd.GameObject.GetComponent<Health>();
            if (health == null || health.IsDead()) return false;
            health.Heal(health.GetHealthMax());
            return true;
        }

        // A god's roster: its starting monsters and every evolution they lead to, by evolution
        // depth (at most 8).
        public static List<KeyValuePair<GameObject, int>> Tree(Deity god)
        {
            // Breadth-first over evolutions: depth 1 is the starting monsters, depth 2 what they
            // evolve into, and so on; for A to B to C the result is (A,1), (B,2), (C,3).
            var tree = new List<KeyValuePair<GameObject, int>>();
            if (god == null) return tree;
            var seen = new HashSet<GameObject>();
            var frontier = new List<GameObject>();
            GameObject[] start = god.GetStartingMonsters();
            if (start != null)
                foreach (GameObject g in start) if (g != null) frontier.Add(g);
            // The loop stops after depth 8 or when a layer adds nothing, so evolutions deeper than
            // 8 are left out.
            for (int depth = 1; depth <= 8 && frontier.Count > 0; depth++)
            {
                var next = new List<GameObject>();
                foreach (GameObject body in frontier)
                {
                    // The seen set drops repeats and cycles; because layers are walked in order, a
                    // monster is kept at the shallowest depth where it first appears.
                    if (!seen.Add(body)) continue;
                    tree.Add(new KeyValuePair<GameObject, int>(body, depth));
                    Player baby = body.GetComponent<Player>();
                    Player[] evolutions = baby != null ? baby.GetEvolveTo() : null;
                    if (evolutions != null)
                        foreach (Player grown in evolutions)
                            if (grown != null) next.Add(grown.gameObject);
                }
                frontier = next;
            }
            return tree;
        }

        /// <summary>
        /// A challenge can only start from the menus: no level may exist and the menu system must.
        /// </summary>
        public static void StartChallenge(GameObject prefab, bool pad)
        {
            if (Singleton<SystemLevel>.HasInstance() || !Singleton<SystemMenu>.HasInstance())
                throw new TestModeException("Quit to the menus first: a challenge starts from there");
            if (SystemMenu.GetChallengeMode()) throw new TestModeException("A challenge is already starting");
            Player player = prefab != null ? prefab.GetComponent<Player>() : null;
            if (player == null) throw new TestModeException("That is not a monster");
            SystemLibrary.LibraryEntryMonster entry =
                Singleton<SystemLibrary>.HasInstance() ? SystemLibrary.GetMonsterEntry(prefab) : null;
            if (entry == null) throw new TestModeException("That monster has no vault entry, so no challenge");
            // Vault monsters that LibraryEntries.NoChallenge marks are refused.
            if (LibraryEntries.NoChallenge(entry))
                throw new TestModeException("That monster has no challenge (minions and blobs have none)");

            // All players are unassigned before the challenge starts.
            Singleton<SystemPlayers>.Get.UnassignAll();
            // The pad flag chooses between controller values 0 and 4.
            SystemMenu.StartChallengeMode(player, pad ? eController.Pad1 : eController.Keyboard);
        }

        // every vault monster that has a challenge
        public static List<GameObject> ChallengeMonsters()
        {
            // Returns an empty list when the library system is absent, for example before it
            // loads.
            var list = new List<GameObject>();
            if (!Singleton<SystemLibrary>.HasInstance()) return list;
            foreach (SystemLibrary.LibraryEntryMonster entry in SystemLibrary.GetMonsters())
            {
                if (entry == null || entry.m_prefab == null) continue;
                if (entry.m_prefab.GetComponent<Player>() == null) continue;
                if (LibraryEntries.NoChallenge(entry)) continue;
                list.Add(entry.m_prefab);
            }
            return list;
        }

        // every monster: the vault's entries plus the monsters the mod builds, each once
        public static List<GameObject> AllMonsters()
        {
            // Vault monsters come first, then the mod's built monsters; the shared seen set keeps
            // each GameObject once.
            var list = new List<GameObject>();
            var seen = new HashSet<GameObject>();
            if (Singleton<SystemLibrary>.HasInstance())
            {
                foreach (SystemLibrary.LibraryEntryMonster entry in SystemLibrary.GetMonsters())
                {
                    if (entry == null || entry.m_prefab == null) continue;
                    if (entry.m_prefab.GetComponent<Player>() == null) continue;
                    if (seen.Add(entry.m_prefab)) list.Add(entry.m_prefab);
                }
            }
            foreach (Player mod in CrawlFurther.Monsters.MonsterFactory.Built.Values)
            {
                if (mod == null) continue;
                if (seen.Add(mod.gameObject)) list.Add(mod.gameObject);
            }
            return list;
        }
    }
}
