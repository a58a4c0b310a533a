/*
 * Defines three extra monsters, builds their attack kits, registers them once and can swap the
 * tier-3 upgrade result for one of them, with a self-check and the moon-phase behaviour. Each
 * definition carries a kit delegate and the shared Silver customize delegate. Register builds the
 * effects, builds every definition through MonsterFactory, records the built prefab names in
 * SilverUniques.Ids and installs Roll as SilverUniques.RollTier3 only when all three built.
 * SelfCheck reads the state Register leaves behind. SilMoonPhase's public methods carry the same
 * names as the events WardenKit places in its clips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Gods;
using CrawlFurther.Content.Gods.Vhorrul;
using CrawlFurther.Content.Tips;
using CrawlFurther.UI;
using CrawlFurther.Util;
namespace CrawlFurther.Content.Secrets {
// The Silver Pack: three silver uniques, reached only through the silver
// ghost's tier-3 upgrade. None sits in a spawn group or starts with a deity.
public static class SilverPack
{
    /// <summary>
    /// Filled once by the static constructor. The order here fixes the order of SilverUniques.Ids,
    /// which Roll maps to its three odds in turn.
    /// </summary>
    public static readonly List<MonsterDef> Monsters;
    // The tier-3 wheel: Moonwarden 20%, Cometstag 20%, Astrarch 4%, Ashseraph 56%.
    public const float OddsMoonwarden = 20f, OddsCometStag = 20f, OddsAstrarch = 4f;

    static SilverPack()
    {
        // All three share evolveCost 4.5, the value SelfCheck tests as the tier-3 cost.
        Monsters = new List<MonsterDef>
        {
            new MonsterDef {
                id = "SilverMoonwarden", art = "SilMoonwarden", basePrefab = "EnemyDarkGuardian",
                health = 11.5f, speedMult = 1.15f, evolveCost = 4.5f,
                kit = WardenKit, customize = Silver },
            new MonsterDef {
                id = "SilverCometStag", art = "SilCometStag", basePrefab = "EnemyEyelessBeast",
                health = 10.5f, speedMult = 1.10f, evolveCost = 4.5f,
                kit = StagKit, customize = Silver },
            new MonsterDef {
                id = "SilverAstrarch", art = "SilAstrarch", basePrefab = "EnemyPriestess",
                health = 12.5f, speedMult = 0.92f, evolveCost = 4.5f,
                kit = AstrarchKit, customize = Silver },
        };
    }

    // One-shot clip with an early animation cut:
    // free the face, lock input off before the release, then stop moving.
    static ClipBuilder Cast(SpriteSheet sh, string anim, string clip, int release)
    {
        // The release frame sets the cut. With release 5, input multiply stops and input goes off
        // at frame 4, and movement stops at frame 5. Mathf.Max keeps release 0 from placing events
        // at frame -1.
        return new ClipBuilder(sh, anim, clip).Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
            .Ev(Mathf.Max(0, release - 1), "AnimInputMultiplyStop")
            .Ev(Mathf.Max(0, release - 1), "AnimInputOff")
            .Ev(release, "AnimMoveStop");
    }

    // Moonwarden: a sweep and a moonfall.
    static void WardenKit(Player p, SpriteSheet sh)
    {
        // The existing first attack slot and special are read before slots is cleared below, so
        // they can serve as templates for the rebuilt attacks. Clearing first would lose them.
        var slots = Kit.Attacks(p);
        var combo = slots[0];
        var finisher = Kit.Special(p);
        var voice = Kit.Voice(p);
        // Taken before the attacks are rebuilt and handed back to Strike.Feet at the end together
        // with 12f.
        int mark = Strike.Mark(p);
        int cFist = Kit.AddEffect(p, SilverFx.GlaiveHit, true, true, 16f, 11f, 0f);
        int cGlow = Kit.AddEffect(p, SilverFx.GlaiveFx, true, false, 14f, 14f, 0f);
        var melee = Kit.Melee(sh, "Sweep", "ModSilWardenSweep", voice, 2f, cFist, 40f);
        // At frame 2 the glow effect is attached and SilSweepWave fires, which does nothing below
        // the full moon.
        melee.Ev(2, "AnimAttack", cGlow, 0f).Ev(2, "SilSweepWave");
        var moon = Cast(sh, "Moonfall", "ModSilWardenMoonfall", 5)
            .Ev(5, "SilMoonfall").EvO(5, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();

        // After this the monster has exactly one normal attack, so the Random order has only that
        // attack to pick among its normal attacks.
        slots.Clear();
        slots.Add(Kit.Attack(combo, melee.Build(), 1.5f, 12f, 34f, -1f, null));
        Kit.SetSpecial(p, Kit.Attack(finisher, moon, 0f, 20f, 140f, 0f, null), 6.5f);
        Kit.Order(p, Attacks.eAttackOrderType.Random, -1f);
        Strike.Feet(p, mark, 12f);
    }

    // Cometstag, a gore with an antler flare and a comet charge.
    static void StagKit(Player p, SpriteSheet sh)
    {
        var slots = Kit.Attacks(p);
        var slam = slots[0];
        var charge = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Strike.Mark(p);
        int cHit = Kit.AddEffect(p, SilverFx.GoreHit, true, true, 19f, 12f, 0f);
        int cFlare = Kit.AddEffect(p, SilverFx.AntlerFx, true, false, 12f, 14f, 0f);
        int cRam = Kit.AddEffect(p, SilverFx.CometHit, true, true, 4f, 12f, 0f);

        var melee = Kit.Melee(sh, "Gore", "ModSilStagGore", voice, 3f, cHit, 60f);
        melee.Ev(3, "AnimAttack", cFlare, 0f);
        // Rise, a loop of 6 and an end of 1 play as one clip. Invincibility starts at frame 2 and
        // collision goes off at frame 3. Both are restored at frame 21 together with SilCometEnd,
        // so these on and off events must move together.
        var comet = new ClipBuilder(sh, "CometRise", "ModSilStagComet")
            .Once().Then("CometLoop", 6).Then("CometEnd", 1)
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop")
            .Ev(2, "AnimInputOff").Ev(2, "AnimMoveStop")
            .Ev(2, "AnimStartInvincibility").Ev(3, "AnimCollideOff")
            .Ev(3, "SilCometStart").Ev(3, "AnimAttack", cRam, 0f)
            .EvO(3, "AnimSound", voice, 0f)
            .Ev(21, "SilCometEnd").Ev(21, "AnimCollideOn").Ev(21, "AnimStopInvincibility")
            .Ev(-1, "AnimRun").Build();

        slots.Clear();
        slots.Add(Kit.Attack(slam, melee.Build(), 1.3f, 10f, 34f, -1f, null));
        Kit.SetSpecial(p, Kit.Attack(charge, comet, 0f, 30f, 150f, 0f, null), 6.5f);
        Kit.Order(p, Attacks.eAttackOrderType.Random, -1f);
        Strike.Feet(p, mark, 12f);
    }

    // Astrarch, new bodies for the shot and the targeting.
    static void AstrarchKit(Player p, SpriteSheet sh)
    {
        var slots = Kit.Attacks(p);
        var shot = slots[0];
        var quiver = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Strike.Mark(p);
        // Unlike the melee effects, this one is added with both flags false.
        int cStar = Kit.AddEffect(p, SilverFx.Starshot, false, false, 9f, 1f, 0f);

        var melee = Kit.Shot(sh, "Starshot", "ModSilAstrarchStarshot", 3, voice, 0f, cStar).Build();
        var match = Cast(sh, "Constellation", "ModSilAstrarchConstellation", 5)
            .Ev(5, "SilConstellation").EvO(5, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();

        slots.Clear();
        slots.Add(Kit.Attack(shot, melee, 1.4f, 40f, 100f, 40f, null));
        Kit.SetSpecial(p, Kit.Attack(quiver, match, 0f, 0f, 160f, 30f, null), 7f);
        Kit.Order(p, Attacks.eAttackOrderType.Random, -1f);
        Strike.Feet(p, mark, 8f);
    }

    /// <summary>
    /// Shared customize step for all three: a death spawn, death at the feet and the silver hit
    /// splat.
    /// </summary>
    static void Silver(GameObject go, Player p)
    {
        Kit.AddDeathSpawn(p, SilverFx.DeathFx, 0f);
        Strike.DeathAtFeet(p);
        GodArt.UseHitSplat(p, SilverFx.HitSplat);
    }

    /// <summary>
    /// current is ignored. r falls in 0..100. For example, r = 30 fails the 20 test and passes the
    /// 40 test, giving Ids[1]. r = 41 passes the 44 test, giving Ids[2]. r = 50 returns null. Null
    /// is also returned when fewer than three ids exist.
    /// </summary>
    public static string Roll(string current)
    {
        if (SilverUniques.Ids.Count < 3) return null;
        float r = UnityEngine.Random.value * 100f;
        if (r < OddsMoonwarden) return SilverUniques.Ids[0];
        if (r < OddsMoonwarden + OddsCometStag) return SilverUniques.Ids[1];
        if (r < OddsMoonwarden + OddsCometStag + OddsAstrarch) return SilverUniques.Ids[2];
        return null;   // everyone else keeps the Ashseraph
    }

    private static bool s_done = false;

    public static void Register()
    {
        // The flag is set before any work, so a second call, or one made after a failing build,
        // returns at once.
        if (s_done) return; s_done = true;
        SilverFx.Build();
        // Every definition is built before any id is collected. Built is keyed by id, but Ids
        // stores the prefab name.
        foreach (var m in Monsters) MonsterFactory.Build(m);
        SilverUniques.Ids.Clear();
        foreach (var m in Monsters)
            if (MonsterFactory.Built.ContainsKey(m.id)) SilverUniques.Ids.Add(m.PrefabName);
        // With only one or two built, RollTier3 is left as it was and an error is logged.
        if (SilverUniques.Ids.Count == 3) SilverUniques.RollTier3 = Roll;
        else Plugin.Log.LogError("Silver uniques: only " + SilverUniques.Ids.Count
            + " of 3 built; the tier-3 upgrade stays Ascended-only");
        // Runs whether or not all three built.
        Strike.KeepAllScales();
    }

    // Self check: the pack built, holds no evolution, has no parent, sits outside
    // every spawn group and starter list, and rolls the promised odds.
    public static void SelfCheck(Action<string> bad)
    {
        // Failures are reported through bad and checking continues, so one call can report many
        // problems.
        if (SilverUniques.Ids.Count != 3) bad("silver uniques: " + SilverUniques.Ids.Count + " of 3 registered");
        // No-parents is measured against every prefab's evolve-to list.
        var offered = new HashSet<string>();
        // Gathers the name of every evolve target across all built prefabs. A silver prefab found
        // here would have a parent.
        foreach (var kv in MonsterFactory.Built)
        {
            var evolves = kv.Value != null ? kv.Value.GetEvolveTo() : null;
            if (evolves != null)
                foreach (var e in evolves)
                    if (e != null) offered.Add(e.gameObject.name);
        }
        foreach (var m in Monsters)
        {
            Player built;
            // A definition that did not build skips its remaining checks.
            if (!MonsterFactory.Built.TryGetValue(m.id, out built) || built == null)
            { bad("silver unique " + m.id + " failed to build"); continue; }
            var evolves = built.GetEvolveTo();
            if (evolves != null && evolves.Length > 0)
                bad(m.PrefabName + " evolves further (" + evolves.Length + ")");
            if (offered.Contains(m.PrefabName)) bad(m.PrefabName + " is offered by an evolution (must have no parent)");
            // Reads the private field by name and allows a tolerance of 0.01 around 4.5.
            if (Mathf.Abs(R.Get<float>(built, "m_evolveCost") - 4.5f) > .01f) bad(m.PrefabName + " is not a tier-3 cost");
            var stat = built.GetAnimationStatue();
            if (stat == null || !stat.name.StartsWith("ModStatue_"))
                bad(m.PrefabName + " has no carved statue (" + (stat == null ? "none" : stat.name) + ")");
            MonsterTip _t;
            if (!MonsterTipsData.TryGet(m.PrefabName, out _t)) bad(m.PrefabName + " has no monster tip");
        }
        // Assets named by constants, all present.
        var art = new Dictionary<string, object> {
            { "GlaiveHit", SilverFx.GlaiveHit }, { "GlaiveFx", SilverFx.GlaiveFx },
            { "CrescentWave", SilverFx.CrescentWave }, { "MoonfallS", SilverFx.MoonfallS },
            { "MoonfallM", SilverFx.MoonfallM }, { "MoonfallL", SilverFx.MoonfallL },
            { "GoreHit", SilverFx.GoreHit }, { "AntlerFx", SilverFx.AntlerFx },
            { "ChargeBurst", SilverFx.ChargeBurst }, { "CometHit", SilverFx.CometHit },
            { "CometTrail", SilverFx.CometTrail }, { "Bounce", SilverFx.Bounce },
            { "Starshot", SilverFx.Starshot }, { "Star", SilverFx.Star },
            { "StarBurst", SilverFx.StarBurst }, { "Link", SilverFx.Link },
            { "Starfall", SilverFx.Starfall }, { "StarHit", SilverFx.StarHit },
            { "Arrival", SilverFx.Arrival }, { "HitSplat", SilverFx.HitSplat },
            { "DeathFx", SilverFx.DeathFx }, { "AntlerGlow", SilverFx.AntlerGlow },
            { "Veil", SilverFx.Veil } };
        // The second test catches destroyed Unity objects. The cast is needed because == on object
        // compares references and skips Unity's overloaded null check.
        foreach (var kv in art) if (kv.Value == null || (kv.Value is UnityEngine.Object && (UnityEngine.Object)kv.Value == null))
            bad("silver FX " + kv.Key + " missing");
        if (SilverFx.Phase == null || Array.Exists(SilverFx.Phase, d => d == null))
            bad("silver moon phase indicators missing");
        // Never spawns or starts.
        foreach (var sg in Resources.FindObjectsOfTypeAll<SpawnGroup>())
        {
            // Only assets are checked. Objects whose scene is valid are scene instances and are
            // skipped.
            if (sg == null || sg.gameObject.scene.IsValid()) continue;
            var items = R.Get<List<SpawnItem>>(sg, "m_items");
            if (items == null) continue;
            foreach (var it in items)
                if (it != null && it.m_object != null && SilverUniques.Ids.Contains(it.m_object.name))
                    bad(it.m_object.name + " is in spawn group " + sg.gameObject.name + " (silver uniques come only from the silver ghost upgrade)");
        }
        // An empty Ids is counted as a failure because TrueForAll returns true on an empty list.
        if (SilverUniques.Ids.Count == 0 || !SilverUniques.Ids.TrueForAll(Statues.Excluded))
            bad("Statues.Excluded does not cover the silver uniques");
        // A null deity list is treated as empty.
        foreach (var deity in SystemDeity.GetDeities() ?? new List<Deity>())
        {
            var starters = deity != null ? deity.GetStartingMonsters() : null;
            if (starters == null) continue;
            foreach (var s in starters)
                if (s != null && SilverUniques.Ids.Contains(s.name)) bad(s.name + " is a starter of " + deity.GetName());
        }
        // The wheel promised in the header.
        if (SilverUniques.Ids.Count == 3)
        {
            // Slot 3 counts null rolls. Over 10000 rolls, n[i]/100 is the rate per 100. For
            // example, 2000 Moonwarden rolls give 20.0 against a target of 20, and anything more
            // than 1.5 off is reported.
            int[] n = new int[4];
            for (int i = 0; i < 10000; i++)
            {
                var rolled = SilverUniques.RollTier3("ModVhAshSeraph");
                n[rolled == null ? 3 : SilverUniques.Ids.IndexOf(rolled)]++;
            }
            float[] want = { OddsMoonwarden, OddsCometStag, OddsAstrarch,
                100f - OddsMoonwarden - OddsCometStag - OddsAstrarch };
            for (int i = 0; i < 4; i++)
                if (Mathf.Abs(n[i] / 100f - want[i]) > 1.5f)
                    bad("silver roll " + i + ": " + (n[i] / 100f) + " in 100, want " + want[i]);
        }
    }
}

// Shared base of the silver uniques' behaviours.
public abstract class SilverBrain : MonoBehaviour
{
    /// <summary>
    /// Cached once in Awake. Any of them may be null, and the members below guard for that. A
    /// subclass that overrides Awake has to call base.Awake.
    /// </summary>
    protected Health m_health;
    protected Player m_player;
    protected exSprite m_sprite;
    protected PlayerMovement m_move;

    protected virtual void Awake()
    {
        m_health = GetComponent<Health>();
        m_player = GetComponent<Player>();
        m_sprite = GetComponent<exSprite>();
        m_move = GetComponent<PlayerMovement>();
    }

    /// <summary>
    /// False when there is no Health component.
    /// </summary>
    protected bool Alive { get { return m_health != null && m_health.IsAlive(); } }

    protected Vector2 Feet
    {
        // Raised from the transform by the sprite's offset.y plus 2. Without a sprite, the
        // transform position itself is used.
        get { return (Vector2)transform.position + new Vector2(0f, m_sprite != null ? m_sprite.offset.y + 2f : 0f); }
    }

    protected DamageSource Own() { return ModUtil.MonsterSource(gameObject); }

    protected Vector2 Facing
    {
        get
        {
            // Reads the movement's private field. A vector shorter than about 0.1 falls back to
            // facing by scale sign, so scale.x -1 gives (-1, 0).
            Vector2 d = m_move != null ? R.Get<Vector2>(m_move, "m_faceDirection") : Vector2.zero;
            if (d.sqrMagnitude < .01f) d = new Vector2(transform.localScale.x < 0f ? -1f : 1f, 0f);
            return d.normalized;
        }
    }

    /// <summary>
    /// Degrees, so (0, 1) gives 90.
    /// </summary>
    protected static float Angle(Vector2 d) { return Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg; }

    protected static bool From(DamageInfo d, string prefix)
    {
        // Any missing link in the chain gives null, so From returns false.
        GameObject src = d != null && d.m_source != null ? d.m_source.m_source : null;
        return src != null && src.name.StartsWith(prefix);
    }

    protected static bool HeroAlive(GameObject hero)
    {
        Health h = hero != null ? hero.GetComponent<Health>() : null;
        return h != null && h.IsAlive();
    }
}

// Moonwarden's moon phase: climbs every 2 s up to 4. The sweep wave needs the
// full moon, and the moonfall grows with the phase and resets it.
public class SilMoonPhase : SilverBrain
{
    /// <summary>
    /// Step is the seconds per phase. Reach caps how far the moonfall may land from Feet.
    /// </summary>
    public const float Step = 2f, Reach = 150f;
    public int phase;            // 0..4
    /// <summary>
    /// m_t accumulates time toward the next step. m_shown is the phase last shown, and -1 means
    /// none.
    /// </summary>
    float m_t;
    int m_shown = -1;

    /// <summary>
    /// Every enable starts from phase 0 with nothing shown.
    /// </summary>
    void OnEnable() { phase = 0; m_t = 0f; m_shown = -1; }
    void OnDisable() { ModInd.Count(gameObject, SilverFx.Phase, 0); m_shown = -1; }
    /// <summary>
    /// Shows phase + 1 indicators, so phase 0 still shows one. Nothing is shown while the monster
    /// is dead.
    /// </summary>
    void Show() { if (SilverFx.Phase != null && Alive) { ModInd.Count(gameObject, SilverFx.Phase, phase + 1); m_shown = phase; } }

    void Update()
    {
        // On death the indicator is cleared once. m_shown going to -1 stops repeat clears.
        if (!Alive) { if (m_shown >= 0) { ModInd.Count(gameObject, SilverFx.Phase, 0); m_shown = -1; } return; }
        if (m_shown != phase) Show();
        // The phase climbs 0 to 4 over 8 s and then holds. The timer resets to zero instead of
        // subtracting Step, so the frame time past 2 s is dropped.
        if (phase >= 4) return;
        m_t += Time.deltaTime;
        if (m_t < Step) return;
        m_t = 0f; phase++;
        Show();
    }

    public void SilSweepWave()
    {
        // Fires only at phase 4. The wave spawns 12 units ahead horizontally, 12 up, and is
        // rotated to the facing angle.
        if (phase < 4 || !Alive || SilverFx.CrescentWave == null) return;
        var d = Facing;
        FxFactory.SpawnOwned(SilverFx.CrescentWave, Feet + new Vector2(d.x * 12f, 12f), Own(), Angle(d));
    }

    public void SilMoonfall()
    {
        if (!Alive) return;
        // Phase 4 gives the large fall, 2 to 3 the medium and 0 to 1 the small. The phase resets
        // before the null check, so a missing effect still spends the phase.
        var fx = phase >= 4 ? SilverFx.MoonfallL : phase >= 2 ? SilverFx.MoonfallM : SilverFx.MoonfallS;
        phase = 0; m_t = 0f; Show();
        if (fx == null) return;
        var hero = ModUtil.Hero();
        Vector2 spot;
        if (hero != null && HeroAlive(hero))
        {
            spot = hero.transform.position;
            Vector2 off = spot - Feet;
            // A hero 200 away is pulled in to 150 along the same line.
            if (off.magnitude > Reach) spot = Feet + off.normalized * Reach;
        }
        else spot = Feet + Facing * 60f;
        // The spot is passed through ModUtil.SafePoint from Feet with 6f before spawning.
        spot = ModUtil.SafePoint(Feet, spot, 6f);
        FxFactory.SpawnOwned(fx, spot, Own(), 0f);
    }
}
}
