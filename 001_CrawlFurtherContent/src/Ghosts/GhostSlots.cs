/*
 * Runs the silver and gold ghost forms from one per-player State, looked up by PlayerData.Id.
 * BuildFx builds the effect prefabs and status markers, and creates a single GhostSlotRunner
 * object that is kept across scene loads. For silver, DropOrbs scatters one to four SilverOrb
 * objects, and each Collect call fills a slot of up to eight. UpdateSilver draws the tally and the
 * ready marker, and it upgrades an inhabited blob at once when a full ghost enters it; otherwise
 * BeforeSpawn swaps the spawn prefab for the next body and AfterSpawn empties the slot. For gold,
 * UpdateThralls reads the ghost button and JumpOut leaves the current monster behind as a marked
 * thrall.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CrawlFurther.Content.Ghosts
{
    /// <summary>Silver ghost form: kills drop orbs, a full slot evolves the next body, finals ascend.
    /// Gold form: a ghost jumps out of its monster, which stays behind as a single-use friendly thrall.</summary>
    public static class GhostSlots
    {
        /// <summary>
        /// The orb count never goes above this value, and a slot counts as full at exactly this
        /// value: ready marker, halo, bright tally and upgrade all test orbs &gt;= MaxOrbs.
        /// </summary>
        public const int MaxOrbs = 8;       // a slot, shown above the head when full
        public const float OrbLife = 20f;
        public const float OrbReach = 9f;
        public const float AscendScale = 1f;
        public const float AscendHealth = 1.3f;
        public const float ThrallMaxHealth = 0.5f;
        public const float ThrallHealTo = 0.75f;
        public const float ThrallDamage = 0.6f;
        public const float ThrallBurstEcto = 2f;
        public const float JumpCooldown = 1.5f;

        /// <summary>
        /// Effect prefabs that BuildFx assigns. Each one stays null when its art fails to build,
        /// and SelfCheck reports that case.
        /// </summary>
        public static GameObject Orb, OrbCollect, Tally, TallyFull, Halo;
        public static GameObject Inhabit;
        public static GameObject AscendSpark;
        public static GameObject ThrallJump, ThrallLocked, ThrallBurst;
        /// <summary>
        /// Status overlay definitions, also built in BuildFx and later switched on and off per body
        /// through ModInd.Set.
        /// </summary>
        public static StatusOverlayDef AscendAura, ReadyMark, Count, Mark, Sigil;

        public const string InhabitSound = "SoundGhostGirlHealRuneSpawn";

        /// <summary>
        /// The one runner object for these forms. BuildFx creates it only while this field is null,
        /// so later calls rebuild the effects but never add a second runner.
        /// </summary>
        private static GhostSlotRunner s_runner;

        /// <summary>
        /// Caps how many tiers Walk follows, so a long or looping evolution chain stops after eight
        /// tiers.
        /// </summary>
        private const int MaxDepth = 8;

        // cached on first use, reflection is not cheap
        private static readonly System.Reflection.MethodInfo s_release =
            AccessTools.Method(typeof(PropFodder), "ReleasePlayer");

        /// <summary>
        /// Must run before the silver or gold code relies on any effect field. Every Loop and
        /// CenteredFx call can give null on failure, and no step below stops the rest from running.
        /// </summary>
        public static void BuildFx()
        {
            Orb = Loop("ModGhostSilverOrb", "FxSilverOrb", "Idle", 12, 18);
            OrbCollect = GhostFodder.CenteredFx("ModGhostSilverOrbCollect", "FxSilverOrb", "Collect", 12, 18);
            Tally = Loop("ModGhostOrbTally", "FxSoulWisp", "Orbit", 12, 8);
            TallyFull = Loop("ModGhostOrbTallyFull", "FxSoulWisp", "Bright", 12, 8);
            Halo = Loop("ModGhostSilverHalo", "FxSilverHalo", "Halo", 22, 37);
            Inhabit = GhostFodder.CenteredFx("ModGhostSilverInhabit", "FxSilverInhabit", "Play", 36, 87);
            ReadyMark = ModStatus.Indicator("ModIndSilverReady", "FxSilverMark", "Loop",
                1f, OverlayAt.Feet, false);
            AscendSpark = GhostFodder.CenteredFx("ModGhostAscendSpark", "FxAscendSpark", "Play", 14, 12);
            AscendAura = ModStatus.Indicator("ModIndAscended", "FxAscendAura", "Loop",
                -2f, OverlayAt.Head, false);

            // gold
            ThrallJump = GhostFodder.CenteredFx("ModGhostThrallJump", "FxThrallJump", "Play", 17, 30);
            ThrallLocked = GhostFodder.CenteredFx("ModGhostThrallLocked", "FxThrallLocked", "Play", 12, 20);
            ThrallBurst = GhostFodder.CenteredFx("ModGhostThrallBurst", "FxThrallBurst", "Play", 20, 24);
            Mark = ModStatus.Indicator("ModIndThrallMark", "FxThrallMark", "Loop",
                1f, OverlayAt.Feet, false);
            Sigil = ModStatus.Indicator("ModIndThrallSigil", "FxThrallSigil", "Loop",
                -2f, OverlayAt.Head, false);
            Count = ModStatus.Indicator("ModIndThrallCount", "FxThrallCount", "One",
                1f, OverlayAt.Feet, false);

            // DontDestroyOnLoad keeps the runner alive across scene changes, which is why it is
            // created only once and never rebuilt on later calls.
            if (s_runner == null)
            {
                GameObject go = new GameObject("CrawlMod_GhostSlots");
                Object.DontDestroyOnLoad(go);
                s_runner = go.AddComponent<GhostSlotRunner>();
            }
        }

        /// <summary>
        /// Builds a looping visual with FxKit.Visual and gives up with null when that fails. The
        /// art is then placed at the given grid cell and tinting is turned off.
        /// </summary>
        private static GameObject Loop(string name, string art, string anim, int gx, int gy)
        {
            GameObject go = FxKit.Visual(name, art, anim, true);
            if (go == null) return null;
            FxFactory.SetEffect(go, false, 0f, 0f, 0f, null, null, false, null, false);
            Strike.ArtAt(go, art, gx, gy);
            FxKit.NoTint(go); // these FX carry their own colour
            return go;
        }

        /// <summary>
        /// Reports each problem through the callback instead of throwing. The only code that could
        /// throw, CheckUpgrades, is wrapped, so one bad tree cannot hide the earlier reports.
        /// </summary>
        public static void SelfCheck(Action<string> bad)
        {
            foreach (var fx in new[]
            {
                Orb, OrbCollect, Tally, TallyFull, Halo,
                Inhabit, AscendSpark
            })
                if (fx == null) bad("a silver Ascension effect failed to build");

            foreach (var fx in new[] { ThrallJump, ThrallLocked, ThrallBurst })
                if (fx == null) bad("a gold Thralls effect failed to build");

            if (AscendAura == null || ReadyMark == null
                || Mark == null || Sigil == null || Count == null) bad("silver / gold markers failed to build");

            if (s_runner == null) bad("silver / gold ghost runner missing");

            // the four odds have to add up, or a kill slips between rolls
            float sum = 0f;
            foreach (float odd in OrbOdds) sum += odd;
            if (Mathf.Abs(sum - 1f) > 0.001f) bad("silver orb odds do not add up to 1");

            try { CheckUpgrades(bad); }
            catch (Exception e) { bad("silver upgrade self-check threw: " + e.Message); }
        }

        /// <summary>New run: all ghost slots back to zero.</summary>
        internal static void ResetRun()
        {
            // Each state is cleared inside its own try, so a marker whose object went with the old
            // scene cannot stop the other states from being cleared. The dictionary itself is
            // emptied only after the loop.
            foreach (State st in States.Values)
            {
                try
                {
                    ClearTally(st);
                    ClearReady(st);
                    if (st.countOn != null) ModInd.Set(st.countOn, Count, false, 0f);
                }
                catch { /* marker gone with the old world */ }
            }
            States.Clear();
            // Resets the silver variants as well. Any exception from there is swallowed, so a run
            // reset still completes.
            try { Secrets.SilverVariants.ResetRun(); } catch { /* optional, may be off */ }
        }

        /// <summary>
        /// Per-player bookkeeping for both forms. Each entry is created lazily by For and dropped
        /// only by ResetRun.
        /// </summary>
        internal class State
        {
            /// <summary>
            /// Cooldown between ghost-button presses for the gold jump-out. UpdateThralls skips the
            /// button while it is above zero.
            /// </summary>
            public float cd;
            public int orbs;                // 0..8
            public bool pendingUpgrade;                 // the next spawn of this body changes it
            public bool pendingAscend;                  // ...by ascending in place
            /// <summary>
            /// The spawned tally orb objects, kept in slot order. UpdateSilver trims and refills
            /// this list every time it runs.
            /// </summary>
            public readonly List<GameObject> tally = new List<GameObject>();
            public GameObject lastBody;                 // body this state last saw
            public bool wasGhost;                       // that body was a ghost
            public bool tallyFull;
            public GameObject halo;               // while a ghost with a full slot
            public GameObject markOn;
            public bool markShown;
            /// <summary>
            /// The live thrall this player left behind, if any. While one is set, a second jump-out
            /// is refused.
            /// </summary>
            public ThrallMark thrall;
            /// <summary>
            /// The body that currently carries the Count marker, kept so the marker can be turned
            /// off when the player changes bodies.
            /// </summary>
            public GameObject countOn;
            public bool countShown;
        }

        internal static readonly Dictionary<int, State> States = new Dictionary<int, State>();

        /// <summary>
        /// Creates an empty State the first time a player id is seen, so callers never get null
        /// back. It does read pd.Id, so pd itself must not be null.
        /// </summary>
        internal static State For(PlayerData pd)
        {
            if (!States.TryGetValue(pd.Id, out State st))
                States[pd.Id] = st = new State();
            return st;
        }

        /// <summary>True for a human player in the silver ghost form.</summary>
        internal static bool IsSilver(PlayerData pd)
        {
            return pd != null && pd.IsHuman && GhostPack.FormOf(pd) == GhostForm.Silver;
        }

        /// <summary>
        /// Gives the player's current monster only when it can be left as a thrall: not a hero, not
        /// a ghost, not AI-driven, with a Health component and still alive. In every other case it
        /// gives null.
        /// </summary>
        internal static Player MonsterBody(PlayerData pd)
        {
            if (pd == null || pd.IsHero) return null;
            GameObject go = pd.GameObject;
            Player p = go != null ? go.GetComponent<Player>() : null;
            if (p == null || ModUtil.IsGhost(p) || p.GetIsAI()) return null;
            Health h = p.GetComponent<Health>();
            if (h == null || !h.IsAlive()) return null;
            return p;
        }

        //  ORBS

        /// <summary>Odds that a kill drops one, two, three or four orbs.</summary>
        public static readonly float[] OrbOdds = { 0.25f, 0.35f, 0.28f, 0.12f };

        /// <summary>
        /// Picks the orb count by walking the cumulative odds. Example: a roll of 0.5 fails 0.25,
        /// then passes 0.60, so two orbs drop. The count starts at 1 for the case where no bucket
        /// matches.
        /// </summary>
        internal static void DropOrbs(PlayerData pd, Vector2 at)
        {
            if (Orb == null) return;
            float roll = UnityEngine.Random.value;
            float acc = 0f;
            int count = 1;
            for (int i = 0; i < OrbOdds.Length; i++)
            {
                acc += OrbOdds[i];
                if (roll <= acc) { count = i + 1; break; }
            }

            for (int i = 0; i < count; i++)
            {
                // Each orb flies to a random point on an ellipse 8 to 18 units wide and 4 to 10
                // tall around the kill. A target outside the current room falls back to the kill
                // spot itself.
                float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                Vector2 tgt = at + new Vector2(
                    Mathf.Cos(angle) * UnityEngine.Random.Range(8f, 18f),
                    Mathf.Sin(angle) * UnityEngine.Random.Range(4f, 10f));
                if (!SystemLevel.GetInCurrentRoom(tgt)) tgt = at;

                // Each orb spawns at the kill point and is given a 0.06 s delay per index, so
                // several orbs leave one after another rather than all at once.
                GameObject o = SystemPool.Spawn(Orb, at);
                if (o == null) continue;
                (o.GetComponent<SilverOrb>() ?? o.AddComponent<SilverOrb>())
                    .Begin(pd, at, tgt, i * 0.06f);
            }
        }

        public static readonly Color SilverTint = new Color(0.72f, 0.82f, 1f, 1f);
        /// <summary>The ball reaches the slot.</summary>
        internal static void Collect(PlayerData pd, Vector2 at)
        {
            State st = For(pd);
            if (st.orbs < MaxOrbs) st.orbs++;
            if (OrbCollect != null) SystemPool.Spawn(OrbCollect, at);
        }

        //  the cue: the tally around the ghost's head, and the ready marker on its body.

        internal static void UpdateSilver(PlayerData pd, State st)
        {
            // Pooled objects can be despawned elsewhere, so entries that were destroyed or
            // deactivated are dropped before the list is counted.
            st.tally.RemoveAll(o => o == null || !o.activeInHierarchy);

            GameObject go = pd.GameObject;
            Player p = go != null ? go.GetComponent<Player>() : null;
            bool ghost = p != null && ModUtil.IsGhost(p);

            // a full ghost that has just taken a blob upgrades it on the spot
            if (go != st.lastBody)
            {
                if (st.wasGhost && !ghost && p != null && !pd.IsHero
                    && st.orbs >= MaxOrbs && !SystemLevel.GetBossEncounterActive())
                {
                    PropFodder fod = p.GetComponent<PropFodder>();
                    if (fod != null && fod.GetInhabited()) UpgradeFodder(pd, p, fod, st);
                }
                // Records the new body even when no upgrade happened, so the same change is not
                // handled twice.
                st.lastBody = pd.GameObject;
                st.wasGhost = ghost;
            }

            UpdateReady(pd, st, go, ghost);

            // The ring is shown only while the player is a ghost. As a monster, want is 0, so
            // every tally orb is despawned even though the orbs stay counted.
            int want = ghost ? st.orbs : 0;
            bool full = st.orbs >= MaxOrbs;
            // The full and partial rings use different prefabs, so crossing the full line clears
            // the ring. The loops below then refill it with the other art.
            if (full != st.tallyFull)
            {
                ClearTally(st);
                st.tallyFull = full;
            }

            while (st.tally.Count > want) // the slot emptied: a death, or an upgrade
            {
                GameObject last = st.tally[st.tally.Count - 1];
                st.tally.RemoveAt(st.tally.Count - 1);
                if (last != null) SystemPool.Despawn(last);
            }

            GameObject fx = full ? TallyFull : Tally;
            // Stops early if the prefab is missing or the pool gives nothing back, so the ring may
            // hold fewer objects than orbs without looping forever.
            while (st.tally.Count < want && fx != null)
            {
                GameObject tallyOrb = SystemPool.Spawn(fx, go.transform.position);
                if (tallyOrb == null) break;
                st.tally.Add(tallyOrb);
            }
            // When the ring is empty there is nothing to place, and go may be null at this point.
            if (want == 0) return;

            // spin the slot above the ghost's head
            Vector3 at = go.transform.position;
            // Orbs are spaced evenly and turn at 2.2 radians per second. Example: with 8 orbs they
            // sit 45 degrees apart on a radius of 11 + 8 × 0.4 = 14.2, centred 12 units above the
            // body.
            float t = Time.time * 2.2f;
            for (int i = 0; i < st.tally.Count; i++)
            {
                GameObject o = st.tally[i];
                if (o == null) continue;
                // an ellipse around the head
                float angle = t + i * (Mathf.PI * 2f / st.tally.Count);
                float r = 11f + st.tally.Count * 0.4f;
                o.transform.position = new Vector3(
                    at.x + r * Mathf.Cos(angle),
                    at.y + 12f + 4.5f * Mathf.Sin(angle),
                    // behind the ghost on the far side of the ring, in front of it on the near side
                    at.z + (Mathf.Sin(angle) > 0f ? 0.6f : -0.6f));
                // face the artwork the way it is moving, east or west
                o.transform.localScale = new Vector3(
                    Mathf.Sin(angle) > 0f ? -1f : 1f, 1f, 1f);
            }
        }

        /// <summary>
        /// Despawns every tally object and empties the list. UpdateSilver refills it on a later
        /// pass if needed.
        /// </summary>
        private static void ClearTally(State st)
        {
            foreach (GameObject o in st.tally)
                if (o != null) SystemPool.Despawn(o);
            st.tally.Clear();
        }

        /// <summary>
        /// Keeps the ReadyMark on whichever body the player has while the slot is full, whether
        /// ghost or monster. It also keeps the halo behind the body, but only while that body is a
        /// ghost.
        /// </summary>
        private static void UpdateReady(PlayerData pd, State st, GameObject body, bool ghost)
        {
            bool ready = st.orbs >= MaxOrbs && !pd.IsHero && body != null;

            // The marker is touched only when the body or the ready state changes. It is removed
            // from the old body before it is set on the new one, so it never shows on two bodies.
            if (body != st.markOn || ready != st.markShown)
            {
                if (st.markOn != null && (st.markOn != body || !ready))
                    ModInd.Set(st.markOn, ReadyMark, false, 0f);
                if (ready) ModInd.Set(body, ReadyMark, true, 0f);
                st.markOn = ready ? body : null;
                st.markShown = ready;
            }

            // A halo deactivated by the pool is forgotten rather than despawned a second time.
            if (st.halo != null && !st.halo.activeInHierarchy) st.halo = null; // spring-cleaned
            if (!ready || !ghost || Halo == null)
            {
                if (st.halo != null) { SystemPool.Despawn(st.halo); st.halo = null; }
                return;
            }

            Vector3 at = body.transform.position;
            if (st.halo == null) st.halo = SystemPool.Spawn(Halo, at);
            if (st.halo != null)
                // just behind the ghost
                st.halo.transform.position = new Vector3(at.x, at.y, at.z + 0.9f);
        }

        /// <summary>
        /// Removes both silver cues and resets their bookkeeping. ResetRun uses it when it throws
        /// the states away.
        /// </summary>
        private static void ClearReady(State st)
        {
            if (st.markOn != null) ModInd.Set(st.markOn, ReadyMark, false, 0f);
            st.markOn = null;
            st.markShown = false;
            if (st.halo != null) SystemPool.Despawn(st.halo);
            st.halo = null;
        }

        /// <summary>
        /// The shared inhabit cue: the effect at a point, plus a sound attached to the body. It is
        /// used by both the spawn-time upgrade and the blob upgrade.
        /// </summary>
        private static void PlayInhabit(GameObject body, Vector2 at)
        {
            if (Inhabit != null) SystemPool.Spawn(Inhabit, at);
            if (body != null) CrawlFurther.Objects.ObjectKit.PlaySound(InhabitSound, body.transform);
        }

    #region UPGRADES: TREES AND ASCENSION

        /// <summary>A deity's tree: tiers by branch walk.</summary>
        private static Dictionary<string, int> Tree(Deity d, Dictionary<int, List<GameObject>> byTier)
        {
            if (d == null) return new Dictionary<string, int>();
            GameObject[] starters = null;
            try { starters = d.GetStartingMonsters(); } catch { /* unread */ }
            return Walk(starters, byTier);
        }

        /// <summary>
        /// The same walk for the gold secret starter. An empty id, or one that does not resolve,
        /// gives an empty map.
        /// </summary>
        private static Dictionary<string, int> SecretTree(Dictionary<int, List<GameObject>> byTier)
        {
            string id = Secrets.GoldSecret.StarterId;
            GameObject starter = string.IsNullOrEmpty(id) ? null : Resolve(id, true);
            if (starter == null) return new Dictionary<string, int>();
            return Walk(new[] { starter }, byTier);
        }

        /// <summary>
        /// Matches either a listed id directly or the object name that id resolves to, so a unique
        /// counts whichever way its name is stored. Empty ids are skipped.
        /// </summary>
        private static bool IsSilverUnique(string prefab)
        {
            foreach (string id in Secrets.SilverUniques.Ids)
            {
                if (string.IsNullOrEmpty(id)) continue;
                if (id == prefab) return true;
                GameObject go = Resolve(id, true);
                if (go != null && go.name == prefab) return true;
            }
            return false;
        }

        /// <summary>Walk the evolution tree from its starters, tier by tier.</summary>
        private static Dictionary<string, int> Walk(
            IEnumerable<GameObject> starters, Dictionary<int, List<GameObject>> byTier)
        {
            Dictionary<string, int> tierOf = new Dictionary<string, int>();
            if (starters == null) return tierOf;

            var frontier = new List<GameObject>();
            foreach (GameObject go in starters) if (go != null) frontier.Add(go);

            // at most MaxDepth tiers deep
            for (int tier = 1; tier <= MaxDepth && frontier.Count > 0; tier++)
            {
                var next = new List<GameObject>();
                foreach (GameObject go in frontier)
                {
                    // Checking the name guards against duplicates and cycles, so a body that
                    // evolves back into an earlier one is not walked again.
                    if (go == null || tierOf.ContainsKey(go.name)) continue;
                    tierOf[go.name] = tier;
                    if (byTier != null)
                    {
                        if (!byTier.TryGetValue(tier, out List<GameObject> bucket))
                            byTier[tier] = bucket = new List<GameObject>();
                        bucket.Add(go);
                    }
                    foreach (var ev in Evolutions(go)) next.Add(ev);
                }
                frontier = next;
            }
            return tierOf;
        }

        /// <summary>
        /// Lists a body's direct evolutions. It gives an empty list, never null, when the prefab
        /// has no Player or when reading its evolutions throws.
        /// </summary>
        private static List<GameObject> Evolutions(GameObject go)
        {
            var outList = new List<GameObject>();
            Player p = go != null ? go.GetComponent<Player>() : null;
            Player[] evo = null;
            try { evo = p != null ? p.GetEvolveTo() : null; }
            catch { /* unread */ }
            if (evo != null)
                foreach (Player e in evo)
                    if (e != null) outList.Add(e.gameObject);
            return outList;
        }

        /// <summary>Final = a secret statue, a silver unique, or no tree descendants.</summary>
        internal static bool IsFinal(GameObject prefab, string name)
        {
            if (Secrets.SecretStatues.Is(name)) return true;
            if (IsSilverUnique(name)) return true;
            return Evolutions(prefab).Count == 0;
        }

        /// <summary>Silver's next body.</summary>
        internal static GameObject UpgradeOf(PlayerData pd, GameObject prefab, out bool ascend)
        {
            Deity god = null;
            try { god = pd != null ? pd.GetDeity() : null; } catch { /* unread */ }
            return UpgradeFor(god, prefab, out ascend);
        }

        /// <summary>UpgradeOf for a given deity.</summary>
        internal static GameObject UpgradeFor(Deity god, GameObject prefab, out bool ascend)
        {
            ascend = false;
            string name = ModUtil.PrefabName(prefab);

            if (IsFinal(prefab, name))
            {
                // secret statue: always ascends in place
                if (Secrets.SecretStatues.Is(name))
                {
                    ascend = true;
                    return prefab;
                }
                // silver unique: a rolled next body, else it ascends
                string destiny = null;
                // Only the silver unique roll can give a new body here. A null roll, a throw, or a
                // result that names the same body all lead to ascending.
                try { destiny = Secrets.SilverUniques.RollTier3 != null
                    ? Secrets.SilverUniques.RollTier3(name) : null; }
                catch (Exception e) { Plugin.Log.LogError("SilverUniques.RollTier3 failed: " + e); }
                GameObject next = Resolve(destiny);
                if (next != null && next.name != name && destiny != name) return next;
                ascend = true;
                return prefab;
            }

            // find its tier: the secret tree, its own deity, any other deity, else tier 1
            var byTier = new Dictionary<int, List<GameObject>>();
            // The secret tree is tried first, then the player's own deity, then each other deity,
            // stopping at the first tree that knows the name. byTier is replaced each time, so the
            // candidates always come from the tree that matched.
            if (!SecretTree(byTier).TryGetValue(name, out int tier))
            {
                byTier = new Dictionary<int, List<GameObject>>();
                if (!Tree(god, byTier).TryGetValue(name, out tier))
                {
                    tier = 0;
                    var deities = SystemDeity.GetDeities();
                    if (deities != null)
                        foreach (Deity d in deities)
                            if (d != null && d != god)
                            {
                                var other = new Dictionary<int, List<GameObject>>();
                                if (Tree(d, other).TryGetValue(name, out tier))
                                { byTier = other; break; }
                                tier = 0;
                            }
                    // An unknown body is treated as tier 1 of its own deity's tree, so it is
                    // offered that tree's tier 2 bodies.
                    if (tier == 0)
                    {
                        byTier = new Dictionary<int, List<GameObject>>();
                        Tree(god, byTier);
                        tier = 1;
                    }
                }
            }

            // Candidates are any bodies on the next tier of the matched tree, not only this body's
            // own descendants. Example: a tier 2 body picks at random among every tier 3 body of
            // that tree.
            if (byTier.TryGetValue(tier + 1, out List<GameObject> candidates) && candidates.Count > 0)
                return candidates[UnityEngine.Random.Range(0, candidates.Count)];

            var evos = Evolutions(prefab);
            if (evos.Count > 0) return evos[UnityEngine.Random.Range(0, evos.Count)];

            ascend = true;
            return prefab;
        }

        /// <summary>Self-check: finals ascend, others climb one level.</summary>
        private static void CheckUpgrades(Action<string> bad)
        {
            var deities = SystemDeity.GetDeities();
            if (deities == null) return;

            int ascends = 0, steps = 0;
            foreach (Deity god in deities)
            {
                if (god == null) continue;
                var byTier = new Dictionary<int, List<GameObject>>();
                var tierOf = Tree(god, byTier);

                foreach (var bucket in byTier)
                    foreach (GameObject body in bucket.Value)
                    {
                        bool ascending;
                        GameObject next = UpgradeFor(god, body, out ascending);
                        string name = ModUtil.PrefabName(body);

                        if (IsFinal(body, name))
                        {
                            ascends++;
                            // a final must ascend in place; a silver unique may re-roll instead
                            if ((!ascending || next != body)
                                && !(next != null && IsSilverUnique(ModUtil.PrefabName(next))))
                                bad("silver: final " + name + " (" + god.GetName()
                                    + ") would become " + (next != null ? next.name : "null")
                                    + " instead of ascending");
                            continue;
                        }

                        steps++;
                        // The step counts as correct only if the result exists, did not ascend,
                        // appears in this deity's tree, and sits exactly at the bucket's tier + 1.
                        if (ascending || next == null
                            || !tierOf.TryGetValue(next.name, out int got)
                            || got != bucket.Key + 1)
                            bad("silver: " + name + " (tier " + bucket.Key + ", " + god.GetName()
                                + ") would become " + (next != null ? next.name : "null")
                                + (ascending ? " (ascended)" : ""));
                    }
            }
            Plugin.Log.LogInfo("Silver upgrade self-check: " + ascends + " finals ascend, "
                + steps + " bodies step one level deeper");
        }

        /// <summary>Name or id to a spawnable prefab.</summary>
        private static GameObject Resolve(string id, bool quiet = false)
        {
            if (string.IsNullOrEmpty(id)) return null;

            if (MonsterFactory.Built.TryGetValue(id, out Player p) && p != null)
                return p.gameObject;
            // a "Mod"-prefixed id may be stored without its prefix
            if (id.StartsWith("Mod") && MonsterFactory.Built.TryGetValue(id.Substring(3), out p) && p != null)
                return p.gameObject;

            // a built monster's own object name
            foreach (var built in MonsterFactory.Built)
                if (built.Value != null && built.Value.gameObject.name == id)
                    return built.Value.gameObject;

            Player vanilla = MonsterFactory.FindVanilla(id);
            if (vanilla == null && !quiet)
                Plugin.Log.LogWarning("Silver upgrade: no monster '" + id + "', ascending instead");
            return vanilla != null ? vanilla.gameObject : null;
        }

        //  THE SUBSTITUTION

        internal static void BeforeSpawn(PlayerData pd, ref GameObject prefab)
        {
            State st = For(pd);
            st.pendingUpgrade = false;
            if (st.orbs < MaxOrbs || prefab == null || SystemLevel.GetBossEncounterActive()) return;

            GameObject next = UpgradeOf(pd, prefab, out bool ascend);
            st.pendingUpgrade = true;
            st.pendingAscend = ascend;
            prefab = next; // an ascension keeps its own body and only grows
        }

        /// <summary>
        /// Ends what BeforeSpawn started. The orbs are spent only when the spawn succeeded, and an
        /// ascension is applied to the body that was just spawned.
        /// </summary>
        internal static void AfterSpawn(PlayerData pd, bool spawned)
        {
            State st = For(pd);
            if (!st.pendingUpgrade) return;
            st.pendingUpgrade = false;
            if (!spawned) return;          // the spawn was refused, the orbs stay for later
            st.orbs = 0;

            GameObject go = pd.GameObject;
            if (go == null) return;
            PlayInhabit(go, go.transform.position);
            if (st.pendingAscend) Ascend(go);
            // so the next body that follows is not mistaken for one coming from a ghost
            st.lastBody = go;
            st.wasGhost = false;
        }

        /// <summary>A full ghost that inhabits a blob upgrades it at once.</summary>
        private static void UpgradeFodder(PlayerData pd, Player blob, PropFodder fodder, State st)
        {
            try
            {
                bool ascend;
                GameObject next = UpgradeOf(pd, blob.gameObject, out ascend);
                Vector2 at = blob.transform.position;
                // keep the blob's facing
                bool west = blob.transform.localScale.x < 0f;

                R.Set(fodder, "m_actionerInside", false);
                GameObject eye = R.Get<GameObject>(fodder, "m_ghostInhabitingEffect");
                if (eye != null) { eye.SetActive(false); eye.Despawn(); R.Set(fodder, "m_ghostInhabitingEffect", null); }

                GameObject go;
                if (ascend)
                {
                    go = blob.gameObject; // keep it, and it keeps what it has earned
                }
                else
                {
                    go = next.Spawn(at, Quaternion.identity);
                    // The new body is set up as the player before the blob is despawned.
                    go.GetComponent<Player>().InitAsPlayer(pd);
                    if (west)
                        go.transform.localScale = go.transform.localScale.WithX(-1f);
                    Room room = SystemLevel.GetCurrentRoom();
                    if (room != null) room.CloseDoors(false);
                    blob.Despawn();
                }

                // The orbs are spent only after the body swap has gone through; an exception above
                // skips this line.
                st.orbs = 0;
                PlayInhabit(go, at);
                if (ascend) Ascend(go);
            }
            catch (Exception e) { Plugin.Log.LogError("Silver upgrade of a blob failed: " + e); }
        }

        /// <summary>
        /// Reuses a SilverAscended already on the body, so ascending twice calls Begin again rather
        /// than stacking a second component.
        /// </summary>
        internal static void Ascend(GameObject body)
        {
            (body.GetComponent<SilverAscended>() ?? body.AddComponent<SilverAscended>()).Begin();
        }

        //  gold: a ghost jumps out of its living monster, which stays behind as a thrall.

        /// <summary>Gold thralls: jump-outs and the counter marker.</summary>
        internal static void UpdateThralls(PlayerData pd, State st)
        {
            // A thrall that has ended frees the player to make a new one.
            if (st.thrall != null && !st.thrall.Live) st.thrall = null;

            GameObject go = pd.GameObject;
            bool count = st.thrall != null; // the counter stays until the monster ends
            if (go != st.countOn || count != st.countShown)
            {
                if (st.countOn != null && st.countOn != go) ModInd.Set(st.countOn, Count, false, 0f);
                if (go != null) ModInd.Set(go, Count, count, 0f);
                st.countOn = go;
                st.countShown = count;
            }

            Player target = MonsterBody(pd);
            if (target == null) return;
            if (st.cd > 0f) return;
            // no jump while the monster's special sits on the ghost button
            if (BlobSpecialInput.SpecialOnGhostButton(target)) return;
            if (!CrawlFurther.Ghosts.GhostControls.Down(pd)) return;
            // Any handled press sets a 0.4 s cooldown, even one that is refused below, so a held
            // button does not repeat the locked effect every pass.
            st.cd = 0.4f;

            // Only one thrall is allowed at a time, none during a boss fight, and never from a
            // monster that is already a thrall. Each refusal shows the locked effect instead.
            if (st.thrall != null || SystemLevel.GetBossEncounterActive()
                || target.GetComponent<ThrallMark>() != null)
            {
                if (ThrallLocked != null) SystemPool.Spawn(ThrallLocked, target.transform.position);
                return;
            }
            JumpOut(pd, target, st);
        }

        /// <summary>
        /// Turns a living monster into an AI-driven thrall and sends the player out as a ghost. An
        /// inhabited blob is released through its own ReleasePlayer method; any other monster gets
        /// an AI and has its movement switched over. The health cut and the ThrallMark are applied
        /// even if the jump itself threw.
        /// </summary>
        private static void JumpOut(PlayerData pd, Player p, State st)
        {
            Health health = p.GetComponent<Health>();
            if (health == null || !health.IsAlive()) return;

            // The full jump cooldown replaces the 0.4 s press cooldown only once the body is known
            // to be alive.
            st.cd = JumpCooldown;

            Vector2 from = p.transform.position;
            PlayerAI created = null;
            ThrallMark.Undo undo = null;
            PropFodder fod = p.GetComponent<PropFodder>();

            try
            {
                // The blob path runs only if ReleasePlayer was found by reflection; otherwise even
                // a blob takes the generic path below.
                if (fod != null && fod.GetInhabited() && s_release != null)
                {
                    // a blob lets its ghost go the game's own way
                    s_release.Invoke(fod, null);
                    fod.DisableAction();
                }
                else
                {
                    PlayerAI ai = p.GetComponent<PlayerAI>();
                    if (ai == null)
                    {
                        // a monster without AI gets one, tuned for a thrall
                        ai = created = p.gameObject.AddComponent<PlayerAI>();
                        TuneAI(ai, p);
                    }

                    // Created before the AI and movement are changed, so the state it captures
                    // comes from before the change.
                    undo = new ThrallMark.Undo(p); // remembers what to restore when the thrall ends

                    R.Set(p, "m_playerAI", ai);
                    PlayerMovement mv = p.GetComponent<PlayerMovement>();
                    if (mv != null) mv.InitAsAI(ai);

                    // the ghost leaves the body
                    Singleton<SystemLevel>.Get.SpawnGhost(pd, p.gameObject, 0f);

                    // the new ghost may act at once
                    if (pd.GameObject != null && pd.GameObject != p.gameObject)
                        pd.GameObject.SendMessage("SkipGhostSpawnDelay", SendMessageOptions.DontRequireReceiver);

                    p.SendMessage("OnUninhabitAI", SendMessageOptions.DontRequireReceiver);
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Thrall jump-out failed: " + e); }

            R.Set(p, "m_spawner", pd);

            // Halves the maximum and refills to three quarters of that, with a floor of 0.5.
            // Example: a maximum of 40 gives 20, and current health becomes 15. A maximum of zero
            // or less is left unchanged.
            float max = R.Get<float>(health, "m_healthMaxFinal");
            if (max > 0f)
            {
                float target = max * GhostSlots.ThrallMaxHealth;
                R.Set(health, "m_healthMaxFinal", target);
                R.Set(health, "m_healthCurrent", Mathf.Max(0.5f, target * GhostSlots.ThrallHealTo));
            }

            // The old maximum is passed on along with the created AI, the blob and the undo
            // record, and the player's state points at this mark until it is no longer live.
            ThrallMark mark = p.gameObject.AddComponent<ThrallMark>();
            mark.Init(pd, created, fod, max, undo);
            st.thrall = mark;

            if (ThrallJump != null) SystemPool.Spawn(ThrallJump, from);
        }

        /// <summary>Thrall AI: chase ranges and the plain attacks below its special.</summary>
        private static void TuneAI(PlayerAI ai, Player p)
        {
            try
            {
                var attacks = Kit.Attacks(p);
                float reach = 30f;
                if (attacks != null && attacks.Count > 0 && attacks[0] != null
                    && attacks[0].m_botData != null && attacks[0].m_botData.m_rangeOuter > 0f)
                    reach = Mathf.Clamp(attacks[0].m_botData.m_rangeOuter, 14f, 90f);

                R.Set(ai, "m_chaseStartRadius", new MinMaxRange(110f, 140f));
                R.Set(ai, "m_chaseStopRadius", new MinMaxRange(Mathf.Max(4f, reach * 0.4f), reach * 0.85f));
                R.Set(ai, "m_chaseMoveMultiplier", 1f);

                var table = R.Get<System.Collections.IList>(ai, "m_attacks");
                // The table is cleared only when an attack entry type exists to refill it, so a
                // failed lookup leaves the existing table in place.
                if (table == null || AiSpecial.AttackType == null) return;
                table.Clear();

                int ownId = p.GetAttackComponent() != null ? p.GetAttackComponent().GetSpecialAttackId() : -1;
                int limit = attacks != null ? Mathf.Max(1, attacks.Count) : 1;
                // Example: four attacks with the special at index 2 gives limit 2, so attacks 0
                // and 1 are added with priorities 2 and 1. A special at index 0 gives limit 0 and
                // an empty table.
                if (ownId >= 0 && ownId < limit) limit = ownId;

                for (int i = 0; i < limit; i++)
                {
                    float range = reach;
                    if (attacks != null && i < attacks.Count && attacks[i] != null
                        && attacks[i].m_botData != null && attacks[i].m_botData.m_rangeOuter > 0f)
                        range = Mathf.Clamp(attacks[i].m_botData.m_rangeOuter, 14f, 90f);

                    object conf = Activator.CreateInstance(AiSpecial.AttackType);
                    R.Set(conf, "m_attackId", i);
                    R.Set(conf, "m_attackPriority", limit - i);
                    R.Set(conf, "m_attackRadius", range);
                    R.Set(conf, "m_attackCooldown", new MinMaxRange(1.6f, 2.6f));
                    table.Add(conf);
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Thrall AI: " + e.Message); }
        }

    #endregion

        public static readonly Color GoldTint = new Color(1f, 0.86f, 0.5f, 1f);
    }
}
