/*
 * Defines three rare top-tier monster forms for one ghost's upgrade, the theming they share, the
 * chance roll that picks between them, and a self-check of the finished setup. Register builds the
 * effects and the three monsters once, records the prefab names that built in SilverUniques.Ids,
 * and installs Roll only when all three are there. SelfCheck must run after Register: it reads
 * those names, the built prefabs, spawn groups, statue exclusions and god starters, and samples
 * Roll. SilMoonPhase, on a monster, counts a moon phase over time, and animation events named
 * after its public methods spend that phase.
 */
using BepInEx.Logging;
using CrawlFurther.Art;
using CrawlFurther.Content.Gods.Vhorrul;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Content.Secrets
{
    /// <summary>
    /// The Silver Ghost's three tier-3 uniques: Silver Moonwarden, Comet Stag and Astrarch,
    /// with their kits, their shared theming, the tier-3 roll and the self-check.
    /// </summary>
    public static class SilverPack
    {
        /// <summary>
        /// Each def joins a kit method, which replaces the attacks, and Silver, which adds the
        /// shared death and hit theming. All three use evolveCost 4.5, the value SelfCheck requires
        /// of a built prefab within 0.01.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new() {
            new MonsterDef { id = "SilverMoonwarden", art = "SilMoonwarden",
                basePrefab = "EnemyDarkGuardian", health = 13f, speedMult = 1.15f,
                evolveCost = 4.5f, kit = WardenKit, customize = Silver },
            new MonsterDef { id = "SilverCometStag", art = "SilCometStag",
                basePrefab = "EnemyEyelessBeast", health = 12.5f, speedMult = 1.1f,
                evolveCost = 4.5f, kit = StagKit, customize = Silver },
            new MonsterDef { id = "SilverAstrarch", art = "SilAstrarch",
                basePrefab = "EnemyPriestess", health = 13.5f, speedMult = 0.92f,
                evolveCost = 4.5f, kit = AstrarchKit, customize = Silver },
        };

        /// <summary>
        /// Rolled tier-3 chances: 20% Moonwarden, 20% Comet Stag, 4% Astrarch.
        /// </summary>
        public const float OddsMoonwarden = 20f, OddsCometStag = 20f, OddsAstrarch = 4f;

        /// <summary>
        /// Guards Register so it runs its body once per process; nothing ever clears it.
        /// </summary>
        private static bool s_done;

        /// <summary>
        /// A cast animation: input and momentum cut a frame before frame
        /// <paramref name="release"/>, movement stops on it.
        /// </summary>
        private static ClipBuilder Cast(SpriteSheet sh, string anim, string clip, int release)
        {
            // Mathf.Max keeps the two cut events at frame 0 when release is 0, so none lands on
            // frame -1; with release 5 they fire on frame 4 and the stop on frame 5.
            return new ClipBuilder(sh, anim, clip).Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0.0f, 0.0f)
                .Ev(Mathf.Max(0, release - 1), "AnimInputMultiplyStop")
                .Ev(Mathf.Max(0, release - 1), "AnimInputOff")
                .Ev(release, "AnimMoveStop");
        }

        private static void WardenKit(Player p, SpriteSheet sh)
        {
            // The current attack list is reused in place: its first entry is kept as the template
            // for all three new attacks before the list is cleared.
            var A = Kit.Attacks(p);
            // Must be read before A.Clear below, which would otherwise leave no template.
            var melee = A[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var aMark = Strike.Mark(p);
            // The int returned is what the strike arrays and AnimAttack events below refer to, so
            // each effect must be added before the clips that name it.
            int fHit = Kit.AddEffect(p, SilverFx.GlaiveHit, attach: true, destroyOnAnimEnd: true,
                offsetX: 16f, offsetY: 11f);
            int fRim = Kit.AddEffect(p, SilverFx.GlaiveFx, attach: true, destroyOnAnimEnd: false,
                offsetX: 14f, offsetY: 14f);
            // The strike arrays come in groups of three whose first value is the frame, here 2,
            // the same frame that fires AnimAttack with the rim effect and the sweep wave event.
            var strike1 = Kit.Melee(sh, "Sweep", "ModSilWardenSweep", voice, new[] { 2f, fHit, 40f })
                .Ev(2, "AnimAttack", fRim).Ev(2, "SilSweepWave")
                .Build();
            var strike2 = Kit.Melee(sh, "Sweep", "ModSilWardenSweep2", null, new[] { 2f, fHit, 50f })
                .Speed(1.10f).Ev(2, "AnimAttack", fRim).Ev(2, "SilSweepWave")
                .Build();
            // Two groups, at frames 2 and 3, each matching an AnimAttack event, and the wave fires
            // on frame 3; the 0.85 speed slows this combo relative to the plain sweeps.
            var crescent = Kit.Melee(sh, "Sweep", "ModSilWardenCrescent", voice, new[] { 2f, fHit, 100f, 3f, fHit, 30f })
                .Speed(0.85f).Ev(2, "AnimAttack", fRim).Ev(3, "AnimAttack", fRim)
                .Ev(3, "SilSweepWave")
                .Build();
            // Release frame 5 fires SilMoonfall on SilMoonPhase, so the moonfall size follows
            // whatever phase the monster holds at that moment.
            var moonfall = Cast(sh, "Moonfall", "ModSilWardenMoonfall", 5).Ev(5, "SilMoonfall")
                .EvO(5, "AnimSound", voice)
                .Ev(-1, "AnimRun").Build();
            A.Clear();
            // The three attacks share one inner range; the crescent's 2.0 against 0.45 and
            // its longer outer range of 54 set it apart from the two sweeps.
            A.Add(Kit.Attack(melee, strike1, 0.45f, rangeInner: 12f, rangeOuter: 36f));
            A.Add(Kit.Attack(melee, strike2, 0.45f, rangeInner: 12f, rangeOuter: 38f));
            A.Add(Kit.Attack(melee, crescent, 2.0f, rangeInner: 12f, rangeOuter: 54f));
            // The special's cooldown of 0 leaves the timing to the cast clip's own events; the last
            // argument, 6.5, is the charge time passed to SetSpecial alongside it.
            Kit.SetSpecial(p, Kit.Attack(special, moonfall, cooldown: 0f, rangeOuter: 140f, rangeRetreat: 0f, rangeInner: 20f), 6.5f);
            // Random order means the three attacks above are not tried in list order.
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);
            // aMark was taken before the attacks were replaced and is handed back here with 12.
            Strike.Feet(p, aMark, 12f);
        }

        private static void StagKit(Player p, SpriteSheet sh)
        {
            var A = Kit.Attacks(p);
            var melee = A[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var aMark = Strike.Mark(p);
            int fHit = Kit.AddEffect(p, SilverFx.GoreHit, attach: true, destroyOnAnimEnd: true,
                offsetX: 19f, offsetY: 12f);
            int fFx = Kit.AddEffect(p, SilverFx.AntlerFx, attach: true, destroyOnAnimEnd: false,
                offsetX: 12f, offsetY: 14f);
            int fComet = Kit.AddEffect(p, SilverFx.CometHit, attach: true, destroyOnAnimEnd: true,
                offsetX: 4f, offsetY: 12f);
            var strike1 = Kit.Melee(sh, "Gore", "ModSilStagGore", voice, new[] { 3f, fHit, 60f })
                .Ev(3, "AnimAttack", fFx).Build();
            var strike2 = Kit.Melee(sh, "Gore", "ModSilStagGore2", null, new[] { 3f, fHit, 70f })
                .Speed(1.10f).Ev(3, "AnimAttack", fFx).Build();
            // A finisher built on GoreHit, used only as the second hit of the charge at frame 3,
            // after the frame 2 hit with the normal gore effect.
            var fToss = Kit.AddEffect(p, FxKit.Finisher(SilverFx.GoreHit, "ModSilGoreHitToss", 1f, 1.1f, null, 2.4f, null, 1f, null, 18f),
                attach: true, destroyOnAnimEnd: true, offsetX: 19f, offsetY: 12f);
            var charge = Kit.Melee(sh, "Gore", "ModSilStagCharge", voice, new[] { 2f, fHit, 140f, 3f, fToss, 40f })
                .Speed(0.9f).Ev(2, "AnimAttack", fFx).Ev(3, "AnimAttack", fFx).Build();
            // Rise plays once, then six loop frames and one end frame; the frame numbers below run
            // across the whole chain.
            var comet = new ClipBuilder(sh, "CometRise", "ModSilStagComet").Once()
                .Then("CometLoop", 6).Then("CometEnd", 1)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff").Ev(2, "AnimMoveStop")
                .Ev(2, "AnimStartInvincibility")
                .Ev(3, "AnimCollideOff").Ev(3, "SilCometStart").Ev(3, "AnimAttack", fComet)
                .EvO(3, "AnimSound", voice)
                .Ev(21, "SilCometEnd").Ev(21, "AnimCollideOn").Ev(21, "AnimStopInvincibility")
                .Ev(-1, "AnimRun").Build();
            A.Clear();
            A.Add(Kit.Attack(melee, strike1, 0.4f, rangeInner: 10f, rangeOuter: 36f));
            A.Add(Kit.Attack(melee, strike2, 0.4f, rangeInner: 10f, rangeOuter: 38f));
            A.Add(Kit.Attack(melee, charge, 1.9f, rangeInner: 10f, rangeOuter: 56f));
            Kit.SetSpecial(p, Kit.Attack(special, comet, cooldown: 0f, rangeOuter: 150f, rangeRetreat: 0f, rangeInner: 30f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);
            Strike.Feet(p, aMark, 12f);
        }

        private static void AstrarchKit(Player p, SpriteSheet sh)
        {
            var A = Kit.Attacks(p);
            var melee = A[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var aMark = Strike.Mark(p);
            // attach and destroyOnAnimEnd are both false here, unlike the melee effects of the
            // other two kits.
            var starshot = Kit.AddEffect(p, SilverFx.Starshot, attach: false, destroyOnAnimEnd: false,
                offsetX: 9f, offsetY: 1f);
            // Shots fire on frame 3 and carry the starshot effect as their projectile.
            var strike = Kit.Shot(sh, "Starshot", "ModSilAstrarchStarshot", 3, voice, effects: new[] { starshot }).Build();
            Kit.AddEffect(p, SilverFx.Starshot, attach: false, destroyOnAnimEnd: false,
                offsetX: 9f, offsetY: 1f, angle: -20f);
            Kit.AddEffect(p, SilverFx.Starshot, attach: false, destroyOnAnimEnd: false,
                offsetX: 9f, offsetY: 1f, angle: 20f);
            var strike2 = Kit.Shot(sh, "Starshot", "ModSilAstrarchStarshot2", 3, null, effects: new[] { starshot }).Speed(1.15f).Build();
            // A finisher around Starshot with an emitter of 6 Starshot pieces, used only by the
            // slower nova cast.
            var nova = Kit.AddEffect(p, FxKit.Finisher(SilverFx.Starshot, "ModSilStarshotNova", 1.6f, 1.1f, null, 1f,
                    FxKit.Emitter("ModSilStarRing", SilverFx.Starshot, 6), 0.75f, null, 18f),
                attach: false, destroyOnAnimEnd: false, offsetX: 9f, offsetY: 1f);
            var novaCast = Kit.Shot(sh, "Starshot", "ModSilAstrarchNova", 3, voice, effects: new[] { nova }).Speed(0.85f).Build();
            var constellation = Cast(sh, "Constellation", "ModSilAstrarchConstellation", 5).Ev(5, "SilConstellation")
                .EvO(5, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            A.Clear();
            // A retreat range of 40 is passed to the three ranged attacks, and inner 40 with outer
            // 100 is much wider than the melee kits' 10 to 12 and 36 to 56.
            A.Add(Kit.Attack(melee, strike, 0.45f, rangeInner: 40f, rangeOuter: 100f, rangeRetreat: 40f));
            A.Add(Kit.Attack(melee, strike2, 0.45f, rangeInner: 40f, rangeOuter: 100f, rangeRetreat: 40f));
            A.Add(Kit.Attack(melee, novaCast, 2.0f, rangeInner: 35f, rangeOuter: 95f, rangeRetreat: 40f));
            // Unlike the other two specials, the inner range is 0 and the retreat range 30, with a
            // longer 7 second charge for SetSpecial.
            Kit.SetSpecial(p, Kit.Attack(special, constellation, cooldown: 0f, rangeOuter: 160f, rangeRetreat: 30f, rangeInner: 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);
            // The Astrarch passes 8 here where the two melee forms pass 12.
            Strike.Feet(p, aMark, 8f);
        }

        /// <summary>Theming shared by the three uniques: the Vhorrul visual family and the death.</summary>
        private static void Silver(GameObject go, Player p)
        {
            // Runs as the customize step of every def, after the kit has been applied to the same
            // Player.
            Kit.AddDeathSpawn(p, SilverFx.DeathFx);
            Strike.DeathAtFeet(p);
            GodArt.UseHitSplat(p, SilverFx.HitSplat);
        }

        /// <summary>Tier-3 odds for the ghost upgrade.</summary>
        public static string Roll(string current)
        {
            // Returns null, the same as a miss, until all three names exist, so the indices below
            // are never out of range.
            if (SilverUniques.Ids.Count < 3)
            {
                return null;
            }
            // Random.value covers 0 to 1 inclusive, so r runs from 0 to 100.
            float r = UnityEngine.Random.value * 100f;
            // Bands are cumulative: below 20 Moonwarden, 20 to 40 Comet Stag, 40 to 44 Astrarch;
            // for example r = 41.3 falls in the third band and r = 44 or more returns null, which
            // is the remaining 56%.
            if (r < OddsMoonwarden) return SilverUniques.Ids[0];
            if (r < OddsMoonwarden + OddsCometStag) return SilverUniques.Ids[1];
            if (r < OddsMoonwarden + OddsCometStag + OddsAstrarch) return SilverUniques.Ids[2];
            return null;
        }

        public static void Register()
        {
            if (s_done)
            {
                return;
            }
            // Set before any building, so a repeated call returns at once even if this one stopped
            // partway.
            s_done = true;
            // Effects are built first because the kits read SilverFx fields while each monster is
            // built.
            SilverFx.Build();
            foreach (var def in Monsters)
            {
                MonsterFactory.Build(def);
            }
            // Ids holds prefab names, not def ids, and keeps the order of Monsters only for defs
            // that built; Roll's index 0, 1, 2 match Moonwarden, Comet Stag, Astrarch only when
            // all three are present, which is why RollTier3 is set at exactly three.
            SilverUniques.Ids.Clear();
            foreach (var d in Monsters)
            {
                if (MonsterFactory.Built.ContainsKey(d.id))
                {
                    SilverUniques.Ids.Add(d.PrefabName);
                }
            }
            if (SilverUniques.Ids.Count == 3)
            {
                SilverUniques.RollTier3 = Roll;
            }
            else
            {
                Plugin.Log.LogError("Silver uniques: only " + SilverUniques.Ids.Count + " of 3 built; the tier-3 upgrade stays Ascended-only");
            }
            // Runs whether or not all three built.
            Strike.KeepAllScales();
        }

        /// <summary>Verifies the full chain; messages name the failure.</summary>
        public static void SelfCheck(Action<string> bad)
        {
            // Reported, but the checks below still run so every failure is listed in one pass.
            if (SilverUniques.Ids.Count != 3)
            {
                bad("silver uniques: " + SilverUniques.Ids.Count + " of 3 registered");
            }
            // No evolutions: no unique has a parent, and none evolves further.
            var offered = new HashSet<string>();
            // Collects the name of every prefab that any built monster can evolve into, so a
            // Silver name in this set means some monster is its parent.
            foreach (var kv in MonsterFactory.Built)
            {
                var children = kv.Value != null ? kv.Value.GetEvolveTo() : null;
                if (children != null)
                {
                    foreach (var c in children)
                    {
                        if (c != null)
                        {
                            offered.Add(c.gameObject.name);
                        }
                    }
                }
            }
            foreach (var def in Monsters)
            {
                if (!MonsterFactory.Built.TryGetValue(def.id, out var p) || p == null)
                {
                    bad("silver unique " + def.id + " failed to build");
                    continue;
                }
                var toward = p.GetEvolveTo();
                if (toward != null && toward.Length > 0) bad(def.PrefabName + " evolves further (" + toward.Length + ")");
                if (offered.Contains(def.PrefabName)) bad(def.PrefabName + " is offered by an evolution (must have no parent)");
                // The cost is read from the private field by reflection; a tolerance of 0.01
                // avoids failing on float rounding.
                if (Mathf.Abs(R.Get<float>(p, "m_evolveCost") - 4.5f) > 0.01f) bad(def.PrefabName + " is not a tier-3 cost");
                var st = p.GetAnimationStatue();
                // A null statue and a statue without the ModStatue_ prefix both fail, and the
                // message shows which.
                if (st == null || !st.name.StartsWith("ModStatue_")) bad(def.PrefabName + " has no carved statue (" + (st == null ? "none" : st.name) + ")");
                if (!Content.Tips.MonsterTipsData.TryGet(def.PrefabName, out _)) bad(def.PrefabName + " has no monster tip");
            }
            var fx = new Dictionary<string, object> {
                { "GlaiveHit", SilverFx.GlaiveHit }, { "GlaiveFx", SilverFx.GlaiveFx },
                { "CrescentWave", SilverFx.CrescentWave },
                { "MoonfallS", SilverFx.MoonfallS }, { "MoonfallM", SilverFx.MoonfallM },
                { "MoonfallL", SilverFx.MoonfallL },
                { "GoreHit", SilverFx.GoreHit }, { "AntlerFx", SilverFx.AntlerFx },
                { "ChargeBurst", SilverFx.ChargeBurst }, { "CometHit", SilverFx.CometHit },
                { "CometTrail", SilverFx.CometTrail }, { "Bounce", SilverFx.Bounce },
                { "Starshot", SilverFx.Starshot }, { "Star", SilverFx.Star },
                { "StarBurst", SilverFx.StarBurst }, { "Link", SilverFx.Link },
                { "Starfall", SilverFx.Starfall }, { "StarHit", SilverFx.StarHit },
                { "Arrival", SilverFx.Arrival }, { "HitSplat", SilverFx.HitSplat },
                { "DeathFx", SilverFx.DeathFx }, { "AntlerGlow", SilverFx.AntlerGlow },
                { "Veil", SilverFx.Veil },
            };
            foreach (var kv in fx)
            {
                // The second test catches Unity objects that were destroyed: the reference is not
                // null, but Unity's == reports them equal to null.
                if (kv.Value == null || kv.Value is UnityEngine.Object o && o == null)
                {
                    bad("silver FX " + kv.Key + " missing");
                }
            }
            // Fails both when the indicator array is missing and when any single entry in it is
            // null.
            if (SilverFx.Phase == null || Array.Exists(SilverFx.Phase, d => d == null))
            {
                bad("silver moon phase indicators missing");
            }
            // Prefab assets only, not scene instances.
            foreach (var group in Resources.FindObjectsOfTypeAll<SpawnGroup>())
            {
                // A prefab asset belongs to no loaded scene, so a valid scene marks a live
                // instance, which is skipped.
                if (group == null || group.gameObject.scene.IsValid()) continue;
                var items = R.Get<List<SpawnItem>>(group, "m_items");
                if (items == null) continue;
                foreach (var it in items)
                {
                    if (it != null && it.m_object != null && SilverUniques.Ids.Contains(it.m_object.name))
                    {
                        bad(it.m_object.name + " is in spawn group " + group.gameObject.name + " (silver uniques come only from the silver ghost upgrade)");
                    }
                }
            }
            // The Count check is needed because TrueForAll on an empty list returns true and would
            // pass.
            if (SilverUniques.Ids.Count == 0 || !SilverUniques.Ids.TrueForAll(Statues.Excluded))
            {
                bad("Statues.Excluded does not cover the silver uniques");
            }
            // No god's starting monsters may be a Silver unique.
            var deities = SystemDeity.GetDeities();
            if (deities != null)
            {
                foreach (var d in deities)
                {
                    var starters = d != null ? d.GetStartingMonsters() : null;
                    if (starters == null) continue;
                    foreach (var s in starters)
                    {
                        if (s != null && SilverUniques.Ids.Contains(s.name))
                        {
                            bad(s.name + " is a starter of " + d.GetName());
                        }
                    }
                }
            }
            // The altar roll: 20% Moonwarden, 20% Comet Stag, 4% Astrarch, 56% original.
            if (SilverUniques.Ids.Count == 3)
            {
                // Counts land in slots 0 to 2 by index in Ids and slot 3 for a null roll.
                var n = new int[4];
                for (int i = 0; i < 10000; i++)
                {
                    var r = SilverUniques.RollTier3("ModVhAshSeraph");
                    n[r == null ? 3 : SilverUniques.Ids.IndexOf(r)]++;
                }
                var want = new[] { OddsMoonwarden, OddsCometStag, OddsAstrarch, 100f - OddsMoonwarden - OddsCometStag - OddsAstrarch };
                for (int i = 0; i < 4; i++)
                {
                    // Counts over 10000 divided by 100 give percent, e.g. 2000 hits give 20.0; the
                    // 1.5 point allowance is well above the sampling spread, about 0.4 points at
                    // 20% and 0.2 at 4%.
                    if (Mathf.Abs(n[i] / 100f - want[i]) > 1.5f) bad("silver roll " + i + ": " + (n[i] / 100f) + " in 100, want " + want[i]);
                }
            }
        }
    }

    /// <summary>Base for the three Silver uniques: the core components and the geometry.</summary>
    public abstract class SilverBrain : MonoBehaviour
    {
        protected Health m_health;
        protected Player m_player;
        protected exSprite m_sprite;
        protected PlayerMovement m_move;

        /// <summary>
        /// Any of the four may be missing; the members below check for null before using them.
        /// </summary>
        protected virtual void Awake()
        {
            m_health = GetComponent<Health>();
            m_player = GetComponent<Player>();
            m_sprite = GetComponent<exSprite>();
            m_move = GetComponent<PlayerMovement>();
        }

        /// <summary>
        /// False when Health is absent, so every brain action that checks it does nothing without a
        /// Health component.
        /// </summary>
        protected bool Alive => m_health != null && m_health.IsAlive();

        /// <summary>
        /// The sprite's vertical offset plus 2 above the transform; with no sprite it is the
        /// transform position itself.
        /// </summary>
        protected Vector2 Feet => (Vector2)transform.position + new Vector2(0f, m_sprite != null ? m_sprite.offset.y + 2f : 0f);

        protected DamageSource Own() => ModUtil.MonsterSource(gameObject);

        /// <summary>
        /// The unit vector of the monster's facing (its move direction when available,
        /// else its scale sign).
        /// </summary>
        protected Vector2 Facing
        {
            get
            {
                // Reads the movement's private face direction by reflection; without a movement
                // component the zero vector sends it to the fallback below.
                var d = m_move != null
                    ? R.Get<Vector2>(m_move, "m_faceDirection")
                    : Vector2.zero;
                // A length under 0.1 counts as no direction; then scale x of -1 gives (-1, 0) and
                // anything not negative gives (1, 0).
                if (d.sqrMagnitude < 0.01f)
                {
                    d = new Vector2(transform.localScale.x < 0f ? -1f : 1f, 0f);
                }
                return d.normalized;
            }
        }

        /// <summary>
        /// Degrees counterclockwise from the right, e.g. (0, 1) gives 90 and (-1, 0) gives 180.
        /// </summary>
        protected static float Angle(Vector2 d) => Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;

        protected static bool From(DamageInfo d, string prefix)
        {
            // Any null along the chain counts as no match rather than throwing.
            var src = d != null && d.m_source != null ? d.m_source.m_source : null;
            return src != null && src.name.StartsWith(prefix);
        }

        protected static bool HeroAlive(GameObject hero)
        {
            var h = hero != null ? hero.GetComponent<Health>() : null;
            return h != null && h.IsAlive();
        }
    }

    /// <summary>
    /// The Moonwarden's moon phase: it climbs one step every <see cref="Step"/> seconds up
    /// to four, feeding the crescent wave and the size of the moonfall.
    /// </summary>
    public class SilMoonPhase : SilverBrain
    {
        /// <summary>
        /// Runs 0 to 4; the indicator shows phase + 1 marks, so 1 to 5.
        /// </summary>
        public int phase;
        private float m_t;
        /// <summary>
        /// -1 means no indicator is shown; any other value is the phase last drawn, so Update
        /// redraws only on change.
        /// </summary>
        private int m_shown = -1;

        /// <summary>Seconds per phase.</summary>
        public const float Step = 2f;
        /// <summary>Moonfall's farthest reach toward the hero.</summary>
        public const float Reach = 150f;

        private void OnEnable()
        {
            // Resets on every enable, so a reused object starts at phase 0 rather than keeping an
            // earlier count.
            phase = 0;
            m_t = 0f;
            m_shown = -1;
        }

        private void OnDisable()
        {
            // Clears the indicator, since Update stops running while disabled.
            ModInd.Count(gameObject, SilverFx.Phase, 0);
            m_shown = -1;
        }

        private void Show()
        {
            // m_shown changes only when drawing happens, so with no indicator array or a dead
            // monster Update retries on later frames.
            if (SilverFx.Phase != null && Alive)
            {
                ModInd.Count(gameObject, SilverFx.Phase, phase + 1);
                m_shown = phase;
            }
        }

        private void Update()
        {
            if (!Alive)
            {
                // Clears the indicator once on death, then stays idle until alive again.
                if (m_shown >= 0)
                {
                    ModInd.Count(gameObject, SilverFx.Phase, 0);
                    m_shown = -1;
                }
                return;
            }
            if (m_shown != phase)
            {
                Show();
            }
            // Phase stops at 4 and time is no longer counted, so the moon stays full until the
            // moonfall spends it.
            if (phase >= 4)
            {
                return;
            }
            m_t += Time.deltaTime;
            if (m_t < Step)
            {
                return;
            }
            // m_t resets to zero rather than subtracting Step, so leftover frame time is dropped
            // and four steps take at least 8 seconds.
            m_t = 0f;
            phase++;
            Show();
        }

        /// <summary>The crescent wave on a sweep, once the moon is full.</summary>
        public void SilSweepWave()
        {
            // The sweep clips fire this event on every swing, but a wave appears only at full
            // moon; the phase is not spent here.
            if (phase < 4 || !Alive || SilverFx.CrescentWave == null)
            {
                return;
            }
            var face = Facing;
            // Spawned 12 units up and 12 units times the horizontal facing ahead of the feet, so a
            // diagonal facing moves it less sideways, and it is rotated to the facing angle.
            FxFactory.SpawnOwned(SilverFx.CrescentWave, Feet + new Vector2(face.x * 12f, 12f), Own(), Angle(face));
        }

        /// <summary>The special: a moonfall sized by the current phase, which then resets.</summary>
        public void SilMoonfall()
        {
            if (!Alive)
            {
                return;
            }
            // The size is picked before the reset: phase 4 gives large, 2 or 3 medium, 0 or 1
            // small.
            var impact = phase >= 4 ? SilverFx.MoonfallL : phase >= 2 ? SilverFx.MoonfallM : SilverFx.MoonfallS;
            // The phase is spent even when the chosen impact is missing and nothing spawns.
            phase = 0;
            m_t = 0f;
            Show();
            if (impact == null)
            {
                return;
            }
            var target = ModUtil.Hero();
            var feet = Feet;
            // Lands on a live hero, capped at Reach, else ahead of the monster.
            Vector2 p;
            if (target != null && HeroAlive(target))
            {
                p = target.transform.position;
                var d = p - feet;
                // Caps the distance: a hero 200 units away puts the impact 150 units along the
                // line toward them.
                if (d.magnitude > Reach)
                {
                    p = feet + d.normalized * Reach;
                }
            }
            else
            {
                // With no live hero the impact lands 60 units along the facing.
                p = feet + Facing * 60f;
            }
            // The point is passed with the feet and 6 before spawning, and the impact itself is
            // never rotated.
            p = ModUtil.SafePoint(feet, p, 6f);
            FxFactory.SpawnOwned(impact, p, Own(), 0f);
        }
    }

    // Cometstag: a charge armed by a straight run, and a bouncing comet ram.
    public class SilCometRun : SilverBrain
    {
        public const float Speed = 230f, ChargeTime = 1f, ChargeLife = 6f, TrailGap = .05f;
        public const int MaxBounces = 3;
        bool m_comet;
        Vector2 m_dir;
        int m_bounces;
        float m_trail;
        Vector2 m_last;
        Vector2 m_runDir;
        float m_straight, m_charged;
        float m_flown;
        public bool Charged { get { return m_charged > 0f; } }

        void OnEnable()
        {
            m_comet = false; m_straight = 0f; m_charged = 0f;
            m_last = transform.position;
            SetGlow(false);
            if (m_player != null) m_player.AnimCollideOn();   // evolve/respawn may leave it off
        }
        void OnDisable() { m_comet = false; SetGlow(false); }
        void SetGlow(bool on) { if (SilverFx.AntlerGlow != null) ModInd.Set(gameObject, SilverFx.AntlerGlow, on, 0f); }

        public void SilCometStart()
        {
            if (!Alive) return;
            m_comet = true; m_dir = Facing; m_bounces = 0; m_trail = 0f; m_flown = 0f;
            if (m_move != null) m_move.Stop();
        }
        public void SilCometEnd() { m_comet = false; if (m_move != null) m_move.Stop(); }

        void Update()
        {
            if (!Alive) { if (m_charged > 0f) { m_charged = 0f; SetGlow(false); } m_comet = false; return; }
            if (m_comet)
            {
                m_flown += Time.deltaTime;
                if (m_flown > 1.4f)
                {
                    // safety net: everything that normally ends the ride has failed.
                    SilCometEnd();
                    if (m_player != null) m_player.AnimCollideOn();
                }
                else Fly();
                m_last = transform.position;
                return;
            }
            // Wind-up guard: run speed sustained in one direction for a second arms 6 s of charge.
            Vector2 pos = transform.position;
            float dt = Mathf.Max(.0001f, Time.deltaTime);
            Vector2 velocity = (pos - m_last) / dt;
            m_last = pos;
            float steady = m_move != null ? R.Get<float>(m_move, "m_speedMax") : 90f;
            if (m_charged > 0f)
            {
                m_charged -= Time.deltaTime;
                if (m_charged <= 0f) SetGlow(false);
                return;
            }
            if (velocity.magnitude >= steady * .75f)
            {
                Vector2 dir = velocity.normalized;
                if (m_straight > 0f && Vector2.Angle(dir, m_runDir) > 20f) m_straight = 0f;
                if (m_straight <= 0f) m_runDir = dir;
                m_straight += Time.deltaTime;
                if (m_straight >= ChargeTime)
                {
                    m_straight = 0f; m_charged = ChargeLife; SetGlow(true);
                }
            }
            else m_straight = Mathf.Max(0f, m_straight - Time.deltaTime * 2f);
        }

        void Fly()
        {
            Vector2 pos = transform.position;
            float step = Speed * Time.deltaTime;
            RaycastHit wall;
            if (m_bounces <= MaxBounces
                && Physics.Raycast(new Vector3(pos.x, pos.y, 0f), new Vector3(m_dir.x, m_dir.y, 0f), out wall, step + 7f, Constants.COL_MASK_WALLS))
            {
                if (m_bounces >= MaxBounces) { m_bounces++; if (m_move != null) m_move.Stop(); return; }
                m_bounces++;
                Vector2 n = wall.normal;
                m_dir = Vector2.Reflect(m_dir, n).normalized;
                if (SilverFx.Bounce != null)
                    FxFactory.SpawnOwned(SilverFx.Bounce, (Vector2)wall.point + n * 4f + new Vector2(0, -2f), Own(), 0f);
                if (m_move != null) m_move.SetDirection(m_dir);
                return;
            }
            if (m_bounces > MaxBounces) return;        // the fourth wall: parked until the label ends
            ModUtil.Teleport(gameObject, pos + m_dir * step);
            if (m_move != null) { m_move.Stop(); m_move.SetDirection(m_dir); }
            m_trail -= Time.deltaTime;
            if (m_trail <= 0f && SilverFx.CometTrail != null)
            {
                m_trail = TrailGap;
                FxFactory.SpawnOwned(SilverFx.CometTrail, Feet + new Vector2(0, 12f), Own(), Angle(m_dir));
            }
        }

        // A charged gore hit on the hero spends the charge in a burst.
        void MsgOnAttackContact(DamageInfo d)
        {
            var hero = ModUtil.Hero();
            if (m_charged <= 0f || !Alive || d == null || hero == null || d.m_victim != hero || !From(d, "ModSilGoreHit")) return;
            m_charged = 0f; SetGlow(false);
            if (SilverFx.ChargeBurst != null)
                FxFactory.SpawnOwned(SilverFx.ChargeBurst, hero.transform.position, Own(), 0f);
        }
    }

    // A placed star marker, listed while it is enabled.
    public class SilStarFx : MonoBehaviour
    {
        public static readonly List<SilStarFx> All = new List<SilStarFx>();
        public float born;
        GameObject m_owner;
        public bool consumed;

        public void Reset()
        {
            born = Time.time; consumed = false; m_owner = null;
        }

        void OnEnable() { if (!All.Contains(this)) All.Add(this); }
        void OnDisable() { All.Remove(this); }

        public GameObject Owner
        {
            get
            {
                if (m_owner == null)
                {
                    var src = FxFactory.SourceOf(gameObject);
                    if (src != null) m_owner = src.m_sourceOwner != null ? src.m_sourceOwner : src.m_source;
                }
                return m_owner;
            }
            set { m_owner = value; }
        }
        public Vector2 Pos { get { return transform.position; } }

        // Bursts once, then goes back to the pool.
        public void Burst()
        {
            if (consumed) return;
            consumed = true;
            if (SilverFx.StarBurst != null)
                SystemPool.Spawn(SilverFx.StarBurst, transform.position);
            SystemPool.Despawn(gameObject);
        }
    }
}
