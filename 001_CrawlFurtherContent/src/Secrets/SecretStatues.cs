/*
 * Hides secret statues among a room's ordinary monster statues and turns them into the secret's
 * monster when used. After the game's Room.SpawnProps adds a statue batch, a Harmony patch rolls
 * an id with StatuePlacement.RollRoom and tags one new statue (or each, when forced) with a
 * SecretStatueMark. SpawnSecretStatue instead spawns a pooled copy of the stock statue prefab and
 * tags it. The mark swaps in the built monster and plinth art at Start, before OnAction, or from
 * LateUpdate. Further patches keep a marked statue shut until that monster is built and report a
 * successful use. Except under the Legendary override, only ids listed in Ids are handed out, and
 * a mark removes itself when its statue is disabled.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Secrets
{
    // The five secret statues, hidden among ordinary statues in rooms.
    public static class SecretStatues
    {
        /// <summary>
        /// The ids double as keys for built monsters: the mark drops the first three characters, so
        /// Grotesque is looked up as StmGrotesque.
        /// </summary>
        public const string Grotesque = "ModStmGrotesque";
        public const string Sixfold = "ModStmSixfold";
        public const string Gambit = "ModStmGambit";
        public const string Caryatid = "ModStmCaryatid";
        public const string Lachrymosa = "ModStmLachrymosa";

        /// <summary>
        /// Ids the rolls may hand out; RandomNormal, the Every cycle and Spawn pick only from here,
        /// so an id absent from this list is never placed by them.
        /// </summary>
        public static readonly List<string> Ids = new List<string>();
        /// <summary>
        /// Lachrymosa is left out here, so it is reached only by the legendary roll, a forced
        /// Legendary or an explicit id.
        /// </summary>
        public static readonly string[] Normal =
            { Grotesque, Sixfold, Gambit, Caryatid };

        public static bool Is(string prefabName)
        {
            if (prefabName == null) return false;
            // Instance names carry a (Clone) suffix, so "ModStmGambit(Clone)" is cut to
            // "ModStmGambit" before comparing; null gives false.
            int clone = prefabName.IndexOf("(Clone)");
            if (clone >= 0) prefabName = prefabName.Substring(0, clone).Trim();
            return prefabName == Grotesque || prefabName == Sixfold ||
                   prefabName == Gambit || prefabName == Caryatid ||
                   prefabName == Lachrymosa;
        }

        // Chance per room statue batch that one of them is a secret.
        public const float NormalRoomChance = 1f / 12f;
        /// <summary>
        /// Added to the normal chance in RollRoom: a roll below 1/200 is legendary, one below 1/200
        /// + 1/12 (about 0.088) is normal, and the rest place nothing.
        /// </summary>
        public const float LegendaryRoomChance = 1f / 200f;

        public static GameObject SpawnSecretStatue(
            Vector3 pos, Transform parent, float legendaryChance)
        {
            // When the legendary roll fails, null is passed and Spawn substitutes a random normal
            // id.
            return StatuePlacement.Spawn(pos, parent,
                UnityEngine.Random.value < legendaryChance
                    ? Lachrymosa : null);
        }
    }

    // Places secret statues: the stock monster statue prefab is reused
    // and carries a mark naming the secret it hides.
    public static class StatuePlacement
    {
        static GameObject s_prop;

        /// <summary>
        /// Finds the stock statue prefab once. FindObjectsOfTypeAll also returns loaded assets, and
        /// a prefab asset has no valid scene, which separates it from statues placed in rooms.
        /// While nothing matches it returns null and searches again on the next read.
        /// </summary>
        public static GameObject Prop
        {
            get
            {
                if (s_prop == null)
                {
                    foreach (PropMonsterStatue statue in
                        Resources.FindObjectsOfTypeAll<PropMonsterStatue>())
                    {
                        if (statue != null &&
                            statue.gameObject.name == "MonsterStatue" &&
                            !statue.gameObject.scene.IsValid())
                        {
                            s_prop = statue.gameObject;
                            break;
                        }
                    }
                }
                return s_prop;
            }
        }

        static SpawnGroup s_roomGroup;

        /// <summary>
        /// The level's statue spawn group, cached once a SystemLevel exists; the placement postfix
        /// compares against it to tell statue batches from other SpawnProps calls.
        /// </summary>
        static SpawnGroup RoomGroup
        {
            get
            {
                if (s_roomGroup == null)
                {
                    SystemLevel level = Singleton<SystemLevel>.Get;
                    if (level != null) s_roomGroup =
                        Util.R.Get<SpawnGroup>(level, "m_prefabStatues");
                }
                return s_roomGroup;
            }
        }

        // See also: SecretStatues.Normal
        public static string RollRoom()
        {
            // Force values are compared exactly, so anything else, including Off or a misspelling,
            // falls to the normal odds.
            switch (Force)
            {
                case "Normal":    return RandomNormal();
                case "Legendary": return SecretStatues.Lachrymosa;
                case "Every":
                    // Every walks Ids in order: with five ids and s_cycle at 7 this returns index
                    // 2, then advances the counter.
                    return SecretStatues.Ids.Count > 0
                        ? SecretStatues.Ids[s_cycle++ % SecretStatues.Ids.Count]
                        : null;
                default:
                    float roll = UnityEngine.Random.value;
                    // A legendary roll falls back to a normal secret when Lachrymosa is not in
                    // Ids.
                    if (roll < SecretStatues.LegendaryRoomChance)
                        return SecretStatues.Ids.Contains(SecretStatues.Lachrymosa)
                            ? SecretStatues.Lachrymosa
                            : RandomNormal();
                    if (roll < SecretStatues.LegendaryRoomChance +
                               SecretStatues.NormalRoomChance)
                        return RandomNormal();
                    return null;
            }
        }

        static string RandomNormal()
        {
            // Only normal ids present in Ids are candidates; the result is null if none is, and
            // callers treat that as nothing to place.
            List<string> have = new List<string>();
            foreach (string id in SecretStatues.Normal)
                if (SecretStatues.Ids.Contains(id)) have.Add(id);
            return have.Count > 0
                ? have[UnityEngine.Random.Range(0, have.Count)] : null;
        }

        // Testing override, read once from the debug config.
        public static string Force
        {
            get
            {
                // Read once and cached; s_force is set to Off before binding, so a failing config
                // read still leaves Off.
                if (s_force == null)
                {
                    s_force = "Off";
                    try
                    {
                        s_force = Further.Config("CrawlMod.Debug.cfg").Bind("SecretStatues",
                            "Force", "Off",
                            "Testing: Off (normal odds), Normal (every "
                            + "statue room has a normal secret statue), "
                            + "Legendary (every statue room has the "
                            + "legendary), Every (every statue is a "
                            + "secret one, cycling all five)").Value ?? "Off";
                    }
                    catch (System.Exception e)
                    {
                        Plugin.Log.LogWarning("SecretStatues: debug config: " + e.Message);
                    }
                }
                return s_force;
            }
        }
        static string s_force;
        static int s_cycle;

        public static GameObject Spawn(Vector3 pos, Transform parent, string id)
        {
            // A null or empty id asks for a random normal secret; the spawn is refused when no id
            // results, the id is not in Ids, or no stock prefab was found.
            if (string.IsNullOrEmpty(id)) id = RandomNormal();
            if (id == null || !SecretStatues.Ids.Contains(id) || Prop == null)
                return null;
            GameObject go = parent != null
                ? SystemPool.Spawn(Prop, pos, Quaternion.identity, parent)
                : SystemPool.Spawn(Prop, pos, Quaternion.identity);
            // The mark is attached after pooling and applied later by the Start patch or
            // LateUpdate.
            if (go != null) Mark(go, id);
            return go;
        }

        public static void Mark(GameObject statue, string id)
        {
            if (statue == null || id == null) return;
            // An existing mark is reused, so re-marking replaces the id and clears the applied
            // flag instead of stacking components.
            SecretStatueMark mark = statue.GetComponent<SecretStatueMark>() ??
                                    statue.AddComponent<SecretStatueMark>();
            mark.Set(id);
        }

        // Placement: the statues SpawnProps just added form the fresh
        // tail of the room's prop list past the count before the call;
        // one of them (or every one, when forced) gets a secret's mark.
        [HarmonyLib.HarmonyPatch(typeof(Room), nameof(Room.SpawnProps))]
        static class Patch_RoomStatues
        {
            /// <summary>
            /// Records how many props existed before the call, so the postfix looks only at the
            /// tail SpawnProps appends; -1 for a missing list makes the postfix skip.
            /// </summary>
            static void Prefix(Room __instance, SpawnGroup group, out int __state)
            {
                List<GameObject> props = Util.R.Get<List<GameObject>>(__instance, "m_propRectObjects");
                __state = props != null ? props.Count : -1;
            }

            static void Postfix(Room __instance, SpawnGroup group, int __result, int __state)
            {
                try
                {
                    // Skips calls that spawned nothing and any group other than the level's statue
                    // group.
                    if (__result <= 0 || __state < 0 || group == null ||
                        group != RoomGroup) return;
                    List<GameObject> props = Util.R.Get<List<GameObject>>(
                        __instance, "m_propRectObjects");
                    if (props == null) return;
                    List<GameObject> batch = new List<GameObject>();
                    // Example: 10 props before and 13 after means indices 10 to 12 are checked,
                    // keeping only those with a PropMonsterStatue.
                    for (int i = __state; i < props.Count; i++)
                        if (props[i] != null && props[i].GetComponent<PropMonsterStatue>() != null)
                            batch.Add(props[i]);
                    if (batch.Count == 0) return;
                    if (Force == "Every")
                    {
                        // Under Every each statue takes the next id in the cycle; otherwise one
                        // random statue of the batch gets at most one secret.
                        foreach (GameObject go in batch) Mark(go, RollRoom());
                        return;
                    }
                    string id = RollRoom();
                    if (id == null) return;
                    Mark(batch[UnityEngine.Random.Range(0, batch.Count)], id);
                    Plugin.Log.LogInfo("Secret statue placed: " + id);
                }
                catch (System.Exception e)
                {
                    Plugin.Log.LogError("Secret statue placement: " + e);
                }
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(PropMonsterStatue), "Start")]
        static class Patch_StatueStart
        {
            /// <summary>
            /// Applies the mark when the statue starts, swapping in the monster and plinth art if
            /// that monster is already built.
            /// </summary>
            static void Postfix(PropMonsterStatue __instance)
            {
                SecretStatueMark mark = __instance != null
                    ? __instance.GetComponent<SecretStatueMark>() : null;
                if (mark != null) mark.Apply();
            }
        }

        // Closed to bots, and to everyone until the secret's monster is built.
        [HarmonyLib.HarmonyPatch(typeof(PropMonsterStatue), nameof(PropMonsterStatue.GetCanAction))]
        static class Patch_StatueCanAction
        {
            static void Postfix(PropMonsterStatue __instance, PlayerData actioner,
                                ref bool __result)
            {
                // Only narrows the result: an action already refused stays refused, and unmarked
                // statues are untouched.
                if (!__result) return;
                SecretStatueMark mark = __instance.GetComponent<SecretStatueMark>();
                if (mark == null) return;
                if (actioner == null || actioner.IsBot || !mark.Ready)
                    __result = false;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(PropMonsterStatue), nameof(PropMonsterStatue.OnAction))]
        static class Patch_StatueAction
        {
            /// <summary>
            /// Applies the mark before the game's OnAction runs, so the action uses the secret's
            /// monster, and carries the id to the postfix.
            /// </summary>
            static void Prefix(PropMonsterStatue __instance, out string __state)
            {
                SecretStatueMark mark = __instance != null
                    ? __instance.GetComponent<SecretStatueMark>() : null;
                if (mark != null) mark.Apply();
                __state = mark != null ? mark.Id : null;
            }

            static void Postfix(Player actioner, bool __result, string __state)
            {
                // Runs only for a successful action on a marked statue; the two calls sit in
                // separate try blocks, so a failure in one still lets the other run.
                if (!__result || __state == null) return;
                try
                {
                    UI.Secrets.Found(__state);
                }
                catch (System.Exception e)
                {
                    Plugin.Log.LogError("Secrets.Found(" + __state + "): " + e);
                }
                try
                {
                    StatueFound.Announce(actioner, __state);
                }
                catch (System.Exception e)
                {
                    Plugin.Log.LogError("Secret statue awaken: " + e);
                }
            }
        }
    }

    // The mark a secret statue carries (See also: StatuePlacement): it
    // swaps in the secret's monster and plinth art.
    public class SecretStatueMark : MonoBehaviour
    {
        public string Id { get; private set; }
        bool m_applied;

        /// <summary>
        /// True once MonsterFactory.Built holds a non-null monster under the id minus its first
        /// three characters.
        /// </summary>
        public bool Ready
        {
            get
            {
                Player p;
                return Id != null &&
                       MonsterFactory.Built.TryGetValue(Id.Substring(3), out p) &&
                       p != null;
            }
        }

        public void Set(string id)
        {
            Id = id;
            // Clearing the flag lets LateUpdate apply the new id if the patches do not.
            m_applied = false;
        }

        // Does nothing until the secret's monster has been built.
        public void Apply()
        {
            // Returns early, leaving m_applied false, while there is no id, no statue component or
            // no built monster; the flag is set only after the body and clip steps.
            if (Id == null) return;
            PropMonsterStatue statue = GetComponent<PropMonsterStatue>();
            Player body;
            if (statue == null ||
                !MonsterFactory.Built.TryGetValue(Id.Substring(3), out body) ||
                body == null) return;
            Util.R.Set(statue, "m_prefabMonster", body);
            exSpriteAnimClip clip = StatueFound.PlinthClip(Id);
            exSpriteAnimation anim = GetComponent<exSpriteAnimation>();
            if (anim != null && clip != null) anim.Play(clip);
            m_applied = true;
        }

        // Fallback for marks not yet applied by the patches: applies once
        // the statue has a monster assigned.
        void LateUpdate()
        {
            // Waits until the monster is built and Util.R.Get returns a non-null Player for
            // m_prefabMonster, then applies once.
            if (m_applied || Id == null) return;
            PropMonsterStatue statue = GetComponent<PropMonsterStatue>();
            Player body;
            if (statue == null || !MonsterFactory.Built.TryGetValue(Id.Substring(3), out body))
                return;
            if (Util.R.Get<Player>(statue, "m_prefabMonster") != null) Apply();
        }

        // The pooled prefab goes back unmarked for the next room.
        void OnDisable()
        {
            // Clears the id first so Ready and Apply find nothing for the rest of this frame,
            // before Destroy removes the component.
            Id = null;
            m_applied = false;
            Destroy(this);
        }
    }
}
