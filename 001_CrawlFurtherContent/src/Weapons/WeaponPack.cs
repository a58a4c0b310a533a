/*
 * Declares two lists of weapon definitions and registers them as items. Each WeaponDef holds shop
 * and combo data, a list of WeaponAttack entries, and an effects delegate that uses the Melee and
 * Fire helpers to build that weapon's DamageEffectData layers. Register builds WeaponFx, appends
 * Defs2 onto Defs, and passes each def through Build. Build attaches a hero-frame remapper from
 * WeaponHands before handing the def to ItemRegistry. A failing weapon is logged and skipped, and
 * the closing log compares the registry's weapon count with the number of defs.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Items;
using UnityEngine;

namespace CrawlFurther.Content.Weapons
// Data-driven weapon pack. Each weapon is one WeaponDef: cycling metadata plus bodies that build
// DamageEffectData effects.
{
    /// <summary>
    /// Static holder. Its list initializers run when the class is first touched, but every effects
    /// field is a lambda, so the WeaponFx members named inside are read only when some caller
    /// invokes that delegate, not at class initialization.
    /// </summary>
    public static class WeaponPack
    {
        // Starter lineup. 'effects' builds this weapon's actual sprite/damage layers.
        public static readonly List<WeaponDef> Defs = new List<WeaponDef>
        {
            new WeaponDef {
                // In every def here, the integer after each string in a WeaponAttack stays within
                // the bounds of that def's effects list. Tidebreaker, for example, has three
                // effects and uses 0, 1 and 2, while Grudgestone has one and uses only 0. Treat
                // the two as linked when adding, removing or reordering effects entries. Each call
                // to effects builds a fresh list of new DamageEffectData objects, so callers never
                // share one instance between calls.
                id = "Gravehook", name = "Gravehook", family = "Tether", baseWeapon = "WeaponSpear", baseCombo = 1,
                cost = 85f, damageMult = 0.95f, comboCooldown = 0.4f, description = "Jab, then hook a monster and drag it to you",
                effects = () => L(
                    Melee(WeaponFx.HookJab, 14f, 2f, 3f, 3f),
                    Fire(WeaponFx.Hook, 0f, -2f)),
                attacks = { new WeaponAttack(0, 0.33f, 1f, "a1",0), new WeaponAttack(1, 0.40f, 0.95f, "a1",0), new WeaponAttack(5, 0.55f, 1.10f, "a0",1) },
            },
            new WeaponDef {
                id = "Moonglaive", name = "Moonglaive", family = "Returning", baseWeapon = "WeaponThrowingKnives", baseCombo = 0,
                cost = 70f, damageMult = 1.00f, comboCooldown = 0.30f, description = "Slash, then throw a glaive that comes back to you",
                effects = () => L(
                    Melee(WeaponFx.GlaiveSlash, 0f, -1f, 2f, 2f),
                    Fire(WeaponFx.Glaive, 6f, -2f)),
                attacks = { new WeaponAttack(0, 0.35f, 1f, "a1",0), new WeaponAttack(1, 0.45f, 1f, "a0",1) },
            },
            new WeaponDef {
                id = "Riftblade", name = "Riftblade", family = "Rift", baseWeapon = "Weapon1HandedSword", baseCombo = 1,
                cost = 60f, damageMult = 0.75f, comboCooldown = 0.35f, description = "Quick cuts open a rift that snaps shut on your foes",
                effects = () => L(
                    Melee(WeaponFx.RiftSlashA, 0f, 0f, 3f, 2f),
                    Melee(WeaponFx.RiftSlashB, 0f, 0f, 4f, 3f)),
                attacks = { new WeaponAttack(0, 0.30f, 0.9f, "a1",0), new WeaponAttack(1, 0.34f, 0.9f, "a0",1), new WeaponAttack(2, 0.36f, 0.95f, "a1",0) },
            },
            new WeaponDef {
                id = "SnakeEyes", name = "Snake-Eyes", family = "Chance", baseWeapon = "WeaponClub", baseCombo = 0,
                cost = 45f, damageMult = 1.10f, comboCooldown = 0.25f, description = "Every blow rolls a die. Roll high to hit hard",
                effects = () => L(
                    Melee(WeaponFx.DiceSwing, 0f, -1f, 3f, 6f)),
                attacks = { new WeaponAttack(0, 0.55f, 1f, "a1",0), new WeaponAttack(2, 0.45f, 1f, "a0",0) },
            },
            new WeaponDef {
                id = "Tidebreaker", name = "Tidebreaker", family = "Tide", baseWeapon = "Weapon2HandedSword", baseCombo = 1,
                cost = 90f, damageMult = 0.92f, comboCooldown = 0.35f, description = "Every third swing sends a wave that sweeps monsters away",
                effects = () => L(
                    Melee(WeaponFx.TideCleave, 4f, 0f),
                    Melee(WeaponFx.TideCrash, 0f, 1f),
                    Fire(WeaponFx.Wave, 10f, -4f)),
                attacks = { new WeaponAttack(4, 0.32f, 1f, "a1",0), new WeaponAttack(2, 0.39f, 1f, "a1",0), new WeaponAttack(9, 0.45f, 1.05f, "a12",1,"a16",2) },
            },
            new WeaponDef {
                id = "Leechfang", name = "Leechfang", family = "Siphon", baseWeapon = "WeaponDagger", baseCombo = 2,
                cost = 55f, damageMult = 0.95f, comboCooldown = 0.2f, description = "Fast stabs that bleed foes and heal you",
                effects = () => L(
                    Melee(WeaponFx.LeechStab, 5f, 0f, 5f, 5f),
                    Melee(WeaponFx.LeechSlash, 0f, 0f, 5f, 2f)),
                attacks = { new WeaponAttack(2, 0.29f, 1f, "a0",1), new WeaponAttack(3, 0.29f, 1f, "a2",0), new WeaponAttack(4, 0.3f, 1f, "a3",1) },
            },
            new WeaponDef {
                id = "Briarbow", name = "Briarbow", family = "Seed", baseWeapon = "WeaponBow", baseCombo = 0,
                cost = 65f, damageMult = 1.00f, comboCooldown = 0.0f, description = "Arrows plant thorny briars where they land",
                effects = () => L(
                    Fire(WeaponFx.BriarArrow, 0f, -2f)),
                attacks = { new WeaponAttack(0, 1f, 1f, "a0",0) },
            },
            new WeaponDef {
                id = "DirgeMaul", name = "Dirge Maul", family = "Bell", baseWeapon = "WeaponBattleAxe", baseCombo = 0,
                cost = 80f, damageMult = 1.55f, comboCooldown = 0.0f, description = "Each slam rings a bell that stuns nearby monsters",
                effects = () => L(
                    Melee(WeaponFx.BellHit, 2f, -9f, 0f, 0f, destroyOnAnimEnd: true),
                    Fire(WeaponFx.BellRing, 18f, -10f, up: new Vector2(0f, -8f), dn: new Vector2(0f, 8f))),
                attacks = { new WeaponAttack(0, 1.10f, 1f, "a3",0,"a2",1) },
            },
            new WeaponDef {
                id = "Wickstaff", name = "Wickstaff", family = "Lantern", baseWeapon = "WeaponMagicStaff", baseCombo = -1,
                cost = 85f, damageMult = 1.00f, comboCooldown = 0.0f, description = "Lantern bolts leave soul fire that spawns seeking wisps",
                effects = () => L(
                    Melee(WeaponFx.LanternSwing, 0f, 1f),
                    Fire(WeaponFx.SoulBolt, 4f, -2f)),
                attacks = { new WeaponAttack(0, 1.10f, 1f, "a0",0,"mprj",1) },
            },
            new WeaponDef {
                id = "Arcbolt", name = "Arcbolt", family = "Storm", baseWeapon = "WeaponCrossbow", baseCombo = 1,
                cost = 75f, damageMult = 1.00f, comboCooldown = 0.50f, description = "Bolts that arc lightning between foes",
                effects = () => L(
                    Fire(WeaponFx.ArcBolt, 5f, 0f)),
                attacks = { new WeaponAttack(0, 0.6f, 1f, "a1",0), new WeaponAttack(1, 0.6f, 1f, "a1",0) },
            },
        };
        // The second set of weapons
        public static readonly List<WeaponDef> Defs2 = new List<WeaponDef>
        {
            new WeaponDef {
                // Built with the same helpers as the starter lineup. Register copies these entries
                // onto the end of Defs, so after registration Defs holds all 25 weapons (10
                // followed by 15), while Defs2 itself is left as declared.
                id = "Frostbrand", name = "Frostbrand", family = "Frost", baseWeapon = "Weapon1HandedSword", baseCombo = 1,
                cost = 60f, damageMult = 0.7f, comboCooldown = 0.3f, description = "Chilling cuts that slow, then shatter frozen foes",
                effects = () => L(Melee(WeaponFx.FrostSlash, 0f, 0f, 3f, 2f)),
                attacks = { new WeaponAttack(3,0.46f,1f,"a3",0), new WeaponAttack(4,0.28f,1f,"a2",0), new WeaponAttack(5,0.20f,1f,"a3",0) },
            },
            new WeaponDef {
                id = "Mercyblade", name = "Mercyblade", family = "Execute", baseWeapon = "Weapon1HandedSword", baseCombo = 0,
                cost = 50f, damageMult = 0.75f, comboCooldown = 0.3f, description = "Strikes twice against badly hurt foes",
                effects = () => L(Melee(WeaponFx.MercySlash, 0f, 0f, 4f, 3f)),
                attacks = { new WeaponAttack(0,0.33f,1f,"a1",0), new WeaponAttack(1,0.38f,1f,"a0",0), new WeaponAttack(2,0.36f,1f,"a1",0) },
            },
            new WeaponDef {
                id = "Reaper", name = "Reaper", family = "Harvest", baseWeapon = "Weapon2HandedSword", baseCombo = 2,
                cost = 90f, damageMult = 0.8f, comboCooldown = 0.35f, description = "Each kill sharpens the scythe, until you are hit",
                effects = () => L(Melee(WeaponFx.ReapA, 4f, 0f), Melee(WeaponFx.ReapB, 0f, 1f, angle: 15f), Melee(WeaponFx.ReapB, 0f, 1f, angle: -15f)),
                attacks = { new WeaponAttack(4,0.3f,1f,"a1",0), new WeaponAttack(1,0.32f,1f,"a1",0), new WeaponAttack(6,0.48f,1f,"a9",1,"a10",2) },
            },
            new WeaponDef {
                id = "Starfall", name = "Starfall Maul", family = "Gravity", baseWeapon = "WeaponBattleAxe", baseCombo = 0,
                cost = 85f, damageMult = 1.45f, comboCooldown = 0f, description = "Slams open a star well that drags foes in",
                effects = () => L(Melee(WeaponFx.StarSlam, 2f, -9f, destroyOnAnimEnd: true), Fire(WeaponFx.StarWell, 18f, -10f, up: new Vector2(0f, -8f), dn: new Vector2(0f, 8f))),
                attacks = { new WeaponAttack(0,1.1f,1f,"a3",0,"a2",1) },
            },
            new WeaponDef {
                id = "HydraBow", name = "Hydra Bow", family = "Split", baseWeapon = "WeaponBow", baseCombo = 0,
                cost = 70f, damageMult = 1f, comboCooldown = 0f, description = "Arrows that split into three fangs",
                effects = () => L(Fire(WeaponFx.HydraArrow, 0f, -2f)),
                attacks = { new WeaponAttack(0,1f,1f,"a0",0) },
            },
            new WeaponDef {
                id = "Bulwark", name = "Bulwark Mace", family = "Guard", baseWeapon = "WeaponClub", baseCombo = 0,
                cost = 50f, damageMult = 1.15f, comboCooldown = 0.3f, description = "Every third hit raises a ward that blocks a blow",
                effects = () => L(Melee(WeaponFx.GuardBash, 0f, -1f, 3f, 6f)),
                attacks = { new WeaponAttack(1,0.39f,1f,"a1",0), new WeaponAttack(6,0.46f,1f,"a1",0) },
            },
            new WeaponDef {
                id = "Heartseeker", name = "Heartseeker", family = "Pierce", baseWeapon = "WeaponCrossbow", baseCombo = 0,
                cost = 70f, damageMult = 1f, comboCooldown = 1.3f, description = "Heavy bolts that pierce through foes, hitting harder as they go",
                effects = () => L(Fire(WeaponFx.HeartBolt, 5f, 0f)),
                attacks = { new WeaponAttack(3,0.7f,1f,"a0",0) },
            },
            new WeaponDef {
                id = "Kris", name = "Shadow Kris", family = "Backstab", baseWeapon = "WeaponDagger", baseCombo = 0,
                cost = 50f, damageMult = 0.7f, comboCooldown = 0.2f, description = "Quick stabs that hit harder from behind",
                effects = () => L(Melee(WeaponFx.KrisStab, 5f, 0f, 5f, 5f)),
                attacks = { new WeaponAttack(0,0.27f,1f,"a1",0), new WeaponAttack(1,0.32f,1f,"a1",0), new WeaponAttack(2,0.31f,1f,"a0",0) },
            },
            new WeaponDef {
                id = "Blightstaff", name = "Blightstaff", family = "Contagion", baseWeapon = "WeaponMagicStaff", baseCombo = -1,
                cost = 80f, damageMult = 1f, comboCooldown = 0f, description = "Plague bolts that spread sickness from foe to foe",
                effects = () => L(Melee(WeaponFx.BlightSwing, 0f, 1f), Fire(WeaponFx.BlightBolt, 4f, -2f)),
                attacks = { new WeaponAttack(0,1.1f,1f,"a0",0,"mprj",1) },
            },
            new WeaponDef {
                id = "Orrery", name = "Orrery Staff", family = "Orbit", baseWeapon = "WeaponMagicStaff", baseCombo = -1,
                cost = 80f, damageMult = 1f, comboCooldown = 0f, description = "Shoots star bolts and gathers stars that circle you",
                effects = () => L(Melee(WeaponFx.OrrerySwing, 0f, 1f), Fire(WeaponFx.OrreryBolt, 4f, -2f), Fire(WeaponFx.OrreryStar, 0f, -2f)),
                attacks = { new WeaponAttack(0,1.1f,1f,"a0",0,"mprj",1,"msmn1",2) },
            },
            new WeaponDef {
                id = "Grudgestone", name = "Grudgestone", family = "Vendetta", baseWeapon = "WeaponSling", baseCombo = 0,
                cost = 35f, damageMult = 1f, comboCooldown = 0f, description = "Stones seek out the last monster that hurt you",
                effects = () => L(Fire(WeaponFx.GrudgeStone, 0f, -9f)),
                attacks = { new WeaponAttack(0,0.30f,1f), new WeaponAttack(1,0.86f,1f,"a0",0) },
            },
            new WeaponDef {
                id = "Midas", name = "Midas Sling", family = "Wealth", baseWeapon = "WeaponSling", baseCombo = 0,
                cost = 40f, damageMult = 1f, comboCooldown = 0f, description = "Throws coins that hit harder the richer you are",
                effects = () => L(Fire(WeaponFx.MidasCoin, 0f, -9f)),
                attacks = { new WeaponAttack(0,0.30f,1f), new WeaponAttack(1,0.86f,1f,"a0",0) },
            },
            new WeaponDef {
                id = "Lance", name = "Charger Lance", family = "Momentum", baseWeapon = "WeaponSpear", baseCombo = 0,
                cost = 80f, damageMult = 1f, comboCooldown = 0.3f, description = "Run, then charge to bowl monsters over",
                effects = () => L(Melee(WeaponFx.LanceThrust, 14f, 2f, 3f, 3f)),
                attacks = { new WeaponAttack(0,0.35f,1f,"a1",0), new WeaponAttack(1,0.46f,1f,"a1",0) },
            },
            new WeaponDef {
                id = "Lash", name = "Viper Lash", family = "Sweet spot", baseWeapon = "WeaponThrowingKnives", baseCombo = 0,
                cost = 65f, damageMult = 1f, comboCooldown = 0.3f, description = "A long whip. Its tip cracks hardest",
                effects = () => L(Melee(WeaponFx.LashBody, 0f, -1f, 2f, 2f)),
                attacks = { new WeaponAttack(0,0.35f,1f,"a1",0), new WeaponAttack(2,0.35f,1f,"a0",0), new WeaponAttack(3,0.45f,1f,"a2",0) },
            },
            new WeaponDef {
                id = "Kunai", name = "Hunter's Kunai", family = "Mark", baseWeapon = "WeaponThrowingKnives", baseCombo = 1,
                cost = 65f, damageMult = 1f, comboCooldown = 0.4f, description = "Throw a kunai to mark a foe, then slash it for extra damage",
                effects = () => L(Fire(WeaponFx.Kunai, 0f, -2f), Melee(WeaponFx.KunaiSlash, 0f, -1f, 2f, 2f)),
                attacks = { new WeaponAttack(1,0.35f,1f,"a0",0), new WeaponAttack(3,0.45f,1f,"a2",1), new WeaponAttack(4,0.25f,1f,"a3",1) },
            },
        };

        /// <summary>
        /// Builds a layer that rides the weapon. The two end-of-animation flags are always
        /// opposites: by default the layer detaches when the animation ends, and with
        /// destroyOnAnimEnd it is destroyed instead. ox and oy become single-value MinMaxRange
        /// offsets. upX and dnX set only the X part of the aim-up and aim-down offsets, whose Y
        /// stays 0. Gravehook's HookJab, for example, gives offset (14, 2) with aim offsets (3, 0)
        /// both ways. angle lets Reaper add the same ReapB layer twice, at +15 and -15.
        /// </summary>
        static DamageEffectData Melee(GameObject o, float ox, float oy, float upX = 0f, float dnX = 0f, bool destroyOnAnimEnd = false, float angle = 0f)
        {
            // Melee swing on a weapon slot, riding the weapon (attach) -- vanilla melee geometry.
            return new DamageEffectData {
                m_angle = new MinMaxRange(angle), m_object = o, m_attach = true,
                m_destroyOnAnimEnd = destroyOnAnimEnd, m_detatchOnAnimEnd = !destroyOnAnimEnd,
                m_offsetX = new MinMaxRange(ox), m_offsetY = new MinMaxRange(oy),
                m_offsetAimUp = new Vector2(upX, 0f), m_offsetAimDown = new Vector2(dnX, 0f),
                m_rotateOffsetX = true,
            };
        }

        /// <summary>
        /// Builds a layer that is not attached to the weapon and is not destroyed when the
        /// animation ends. Unlike Melee, it never sets m_angle or m_detatchOnAnimEnd, so those keep
        /// DamageEffectData's own defaults.
        /// </summary>
        static DamageEffectData Fire(GameObject o, float ox, float oy, Vector2 up = default(Vector2), Vector2 dn = default(Vector2))
        {
            // The aim offsets default to the zero vector, so only callers that pass up or dn get a
            // shift. DirgeMaul and Starfall pass (0, -8) and (0, 8) to move the layer vertically
            // in opposite directions for the two aims.
            return new DamageEffectData {
                m_object = o, m_attach = false, m_destroyOnAnimEnd = false,
                m_offsetX = new MinMaxRange(ox), m_offsetY = new MinMaxRange(oy),
                m_offsetAimUp = up, m_offsetAimDown = dn, m_rotateOffsetX = true,
            };
        }

        /// <summary>
        /// Copies the params array into a new List. Called with no arguments, it returns an empty
        /// list, but every def here passes at least one layer.
        /// </summary>
        static List<DamageEffectData> L(params DamageEffectData[] e) { return new List<DamageEffectData>(e); }

        /// <summary>
        /// Returns ItemRegistry's own dictionary rather than a copy, so its Count covers every
        /// weapon the registry holds, not only those registered from this class.
        /// </summary>
        public static Dictionary<string, Weapon> Built { get { return ItemRegistry.Weapons; } }

        /// <summary>
        /// Entry point that turns the declared defs into registered weapons. The order of its steps
        /// matters, and each failure is contained to a log line rather than thrown.
        /// </summary>
        public static void Register()
        {
            // Runs before any def is built. Because effects lambdas read WeaponFx members only
            // when invoked, anything Build sets up there is in place before ItemRegistry first
            // receives a def.
            WeaponFx.Build();
            // Mutates the public Defs list in place, so Defs.Count below and any later reader of
            // Defs see both sets together.
            Defs.AddRange(Defs2);
            // Iterates the merged list, so starter weapons register first and Defs2 weapons follow
            // in declaration order.
            foreach (WeaponDef def in Defs)
            {
                // A per-weapon try keeps one bad def from stopping the rest. The error line
                // carries the def's id and the full exception, and the loop moves on.
                try { Build(def); }
                catch (Exception ex) { Plugin.Log.LogError("Weapon " + def.id + " failed: " + ex); }
            }
            // Runs after all defs have gone through Build, inside its own try. A failure here is
            // logged separately and does not undo the weapons already registered.
            try { WeaponLooks.Register(); } catch (Exception ex) { Plugin.Log.LogError("Weapon in-hand colours failed: " + ex); }
            // Counts are read from the registry and from the merged list. With nothing else in the
            // registry and no failures, the line reads 25/25, and a lower first number points at
            // errors logged above.
            Plugin.Log.LogInfo("Weapons built: " + Built.Count + "/" + Defs.Count);
        }

        /// <summary>
        /// Wires in-hand frame remapping for one def and then registers it, logging a warning when
        /// registration leaves hero frames without a redraw.
        /// </summary>
        static void Build(WeaponDef def)
        {
            // Looked up once per def by id, before registration, so the remapper below works
            // against a fixed set for this weapon.
            WeaponHands.Set hands = WeaponHands.For(def.id);
            // The lambda captures this def's own hands local. Each HeroFrameMap call forwards the
            // atlas and index to WeaponHands.Remap with that set, and Remap fills in both out
            // values.
            def.heroFrames = new HeroFrameMap((exAtlas atlas, int index, out exAtlas outAtlas, out int outIndex) =>
                WeaponHands.Remap(atlas, index, hands, out outAtlas, out outIndex));
            // A snapshot of the shared Unmapped counter. Any rise across the Register call is
            // attributed to this def alone.
            int before = WeaponHands.Unmapped;
            // The def goes in with heroFrames already set, so anything Register does with hero
            // frames sees the remapper.
            ItemRegistry.Register(def);
            // Only an increase is reported. If Unmapped goes from 3 to 5, for example, the warning
            // reports 2 hero frames for this weapon, and a def that adds none logs nothing.
            if (WeaponHands.Unmapped > before)
                Plugin.Log.LogWarning(def.id + ": " + (WeaponHands.Unmapped - before) + " hero frames have no in-hand redraw (vanilla weapon shows)");
        }
    }
}
