/*
 * Builds mod items and weapons by cloning existing game prefabs, rewriting their text, art and
 * cost, and storing them by def id. Each Register ends by adding the clone to a shop spawn group
 * through SellFrom. Weapon animations go through HeroClip, which retimes frames, redraws them
 * through the hero frame map and rewrites attack and magic events. Damage hooks live in an ordered
 * list that RunDamageHooks walks until one returns true.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Items
{
    public static class ItemRegistry
    {
        /// <summary>
        /// Keyed by def id without the "Mod" prefix the cloned prefab's name carries;
        /// HeroClasses.FindSpell strips that prefix before looking here.
        /// </summary>
        public static readonly Dictionary<string, Powerup> Items = new Dictionary<string, Powerup>();
        /// <summary>
        /// Keyed by def id without the "ModWeapon" prefix; HeroClasses.FindWeapon strips it to look
        /// here.
        /// </summary>
        public static readonly Dictionary<string, Weapon> Weapons = new Dictionary<string, Weapon>();

        /// <summary>
        /// Hooks are kept in the order they were added, which is the order they run.
        /// </summary>
        private static readonly List<Func<Health, DamageInfo, GameObject, bool>> s_damageHooks =
            new List<Func<Health, DamageInfo, GameObject, bool>>();

        // --- hook points: mods append these at patch time, core runs them ---

        public static void AddDamageHook(Func<Health, DamageInfo, GameObject, bool> hook)
        {
            if (hook != null) s_damageHooks.Add(hook);
        }
        internal static bool RunDamageHooks(Health health, DamageInfo damage, GameObject attacker)
        {
            // The first hook returning true ends the loop, so later hooks never see that hit; an
            // empty list gives false.
            foreach (var hook in s_damageHooks)
                if (hook(health, damage, attacker)) return true;
            return false;
        }

        // --- items: an item is a clone of an existing powerup with our text, icons
        // and cost, plus one entry in a shop group ---

        public const string WeaponShopGroup = "GroupWeaponsPurchasable";

        public static Powerup Register(ItemDef def)
        {
            // An unknown donor name returns null here, and nothing is cloned, registered or sold.
            var donor = FxFactory.Vanilla(def.cloneFrom);
            if (donor == null) return null;
            // The clone's name "Mod" plus id is what ShopPedestal.KeyFor strips back to the id, so
            // the id also serves as the item's picture key.
            var go = MonsterFactory.ClonePrefab(donor, "Mod" + def.id);
            var pu = go.GetComponent<Powerup>();
            pu.m_displayName = def.name;
            pu.m_description = def.description;
            pu.m_cost = def.cost;
            // Icon falls back to the sheet's Idle animation when the named one is missing; a null
            // result leaves the donor's icon in place.
            var bubble = Icon(def.bubbleArt, "Bubble");
            if (bubble != null) Util.R.Set(pu, "m_animPurchasableBubble", bubble);
            var hud = Icon(def.hudArt, "Hud");
            if (hud != null) Util.R.Set(pu, "m_guiIcon", hud);
            // Runs after text and icons are set, so it can override them, and before the item is
            // registered and sold.
            if (def.customize != null) def.customize(go, pu);
            Items[def.id] = pu;
            // Items are always offered at chance 100; a missing group is only logged, and the item
            // stays in Items.
            if (!SellFrom(def.group, go, 100f))
                FurtherCore.Log.LogWarning("Shop group not found: " + def.group);
            FurtherCore.Log.LogInfo("Item built: " + def.name + " (" + def.cloneFrom + ")");
            return pu;
        }

        // -------- weapons --------

        // A weapon is a clone of a base weapon with one combo (optionally copied from
        // the base), its attacks taken from the base's and redrawn through the hero
        // frame map, its own damage effects, and no magic or special attacks.
        public static Weapon Register(WeaponDef def)
        {
            var donor = FxFactory.Vanilla(def.baseWeapon);
            var baseWeapon = donor != null ? donor.GetComponent<Weapon>() : null;
            if (baseWeapon == null)
            {
                FurtherCore.Log.LogError("Weapon base missing: " + def.baseWeapon);
                return null;
            }

            // The "ModWeapon" prefix is what FindWeapon and KeyFor (which turns it into "Wpn" plus
            // id) rely on.
            var go = MonsterFactory.ClonePrefab(donor, "ModWeapon" + def.id);
            var w = go.GetComponent<Weapon>();
            w.m_weaponName = def.name;
            w.m_weaponDescription = def.description;
            // Cost is a float rounded to whole gold; Mathf.RoundToInt rounds halves to even, so
            // 12.5 becomes 12.
            w.m_cost = Mathf.RoundToInt(def.cost);
            w.m_shouldBotPurchase = true;

            var art = SpriteSheets.Get("IconWpn" + def.id + "Bubble");
            if (art != null)
                w.m_animationPurchasableBubble = new ClipBuilder(art, "Bubble", "ModWpn" + def.id + "Bubble").Loop().Build();

            // With the default -1 or an out-of-range index the combo starts empty, so its idle and
            // run animations are null and the base weapon's are used below.
            Combo baseCombo = def.baseCombo >= 0 && def.baseCombo < baseWeapon.m_combos.Count
                ? Util.R.Clone(baseWeapon.m_combos[def.baseCombo])
                : new Combo();
            baseCombo.m_name = def.name;
            baseCombo.m_description = def.description;
            baseCombo.m_costMultiplier = 1f;
            baseCombo.m_comboCooldown = def.comboCooldown;
            baseCombo.m_damageMult = def.damageMult;
            baseCombo.m_speedMult = 1f;
            // One bit per defined attack: three attacks give (1 << 3) - 1 = 7, binary 111,
            // enabling attacks 0 to 2; the mask holds for up to 31 attacks.
            baseCombo.m_attacks = (1 << def.attacks.Count) - 1;
            // Relative stats always come from the base weapon, whichever combo was copied.
            baseCombo.m_relativeDamage = baseWeapon.m_relativeDamage;
            baseCombo.m_relativeSpeed = baseWeapon.m_relativeSpeed;
            baseCombo.m_relativeRange = baseWeapon.m_relativeRange;
            baseCombo.m_powerup = null;
            baseCombo.m_playerColorSwap = new ColorSwap[0];
            w.m_combos = new List<Combo> { baseCombo };

            // Idle and run share one empty event map: they keep no attack or magic events.
            var noAttackEvents = new Dictionary<string, int>();
            // The empty map makes HeroClip drop every AnimAttack and AnimMagic event while keeping
            // other events; scale 1 keeps the original timing.
            exSpriteAnimClip idle = HeroClip(baseCombo.m_animationIdle ?? baseWeapon.m_animationIdle,
                "ModW_" + def.id + "_idle", 1f, noAttackEvents, def.heroFrames);
            exSpriteAnimClip run = HeroClip(baseCombo.m_animationRun ?? baseWeapon.m_animationRun,
                "ModW_" + def.id + "_run", 1f, noAttackEvents, def.heroFrames);
            // The magic variants get the same clips, since the weapon is left with no magic.
            if (idle != null) { w.m_animationIdle = idle; w.m_animationIdleMagic = idle; baseCombo.m_animationIdle = idle; }
            if (run != null) { w.m_animationRun = run; w.m_animationRunMagic = run; baseCombo.m_animationRun = run; }

            // Each attack is a copy of the base attack, its front and angle animations
            // redrawn; angle entries without an animation are dropped.
            var attacks = new List<AttackData>();
            for (int a = 0; a < def.attacks.Count; a++)
            {
                WeaponAttack wa = def.attacks[a];
                // wa.src must be a valid index into the base weapon's attack list.
                AttackData src = baseWeapon.m_attacks[wa.src];
                AttackData ad = Util.R.Clone(src);
                ad.m_animationFront = HeroClip(src.m_animationFront,
                    "ModW_" + def.id + "_" + a, wa.scale, wa.map, def.heroFrames);
                ad.m_animAngles = new List<AttackDataAnimAngle>();
                // ak counts only kept angles, so names stay consecutive: if the second of three
                // angles has no animation, the clips are _ang0 and _ang1.
                int ak = 0;
                foreach (var aa in src.m_animAngles)
                {
                    if (aa == null || aa.m_animation == null) continue;
                    ad.m_animAngles.Add(new AttackDataAnimAngle
                    {
                        m_animation = HeroClip(aa.m_animation, "ModW_" + def.id + "_" + a + "_ang" + (ak++), wa.scale, wa.map, def.heroFrames),
                        m_angleRange = new MinMaxRange(aa.m_angleRange)
                    });
                }
                // The def's cooldown replaces the one carried over from the base attack.
                ad.m_cooldown = wa.cooldown;
                attacks.Add(ad);
            }
            w.m_attacks = attacks;

            // The effects factory is called once per build; null gives no effects, and entries
            // without a template are logged but kept.
            w.m_attackDamageEffects = def.effects != null ? def.effects() : new List<DamageEffectData>();
            foreach (DamageEffectData fx in w.m_attackDamageEffects)
                if (fx.m_object == null)
                    FurtherCore.Log.LogWarning(def.id + ": an effect template is missing");

            // Magic, special attacks and status chances are cleared, so the weapon only does the
            // attacks defined above.
            w.m_magic = new List<WeaponMagic>();
            w.m_magicLevelRange = new MinMaxRange(0f);
            w.m_magicChanceRange = new MinMaxRange(0f);
            w.m_specialAttacks = new List<SpecialAttackData>();
            w.m_chanceOfStatus = 0f;
            w.m_chanceOfOwnerStatus = 0f;

            Weapons[def.id] = w;
            // Weapons sell at the def's shopChance, 25 unless set.
            if (!SellFrom(WeaponShopGroup, go, def.shopChance))
                FurtherCore.Log.LogWarning("Weapon shop group not found");
            FurtherCore.Log.LogInfo("Weapon built: " + def.name + " (" + def.family + ", from " + def.baseWeapon +
                                    ", cost " + def.cost + ")");
            return w;
        }

        public static SpawnGroup FindGroup(string name)
        {
            // Live scene objects have a valid scene and are skipped, so only loaded prefabs match;
            // the first match by name wins.
            foreach (var g in Resources.FindObjectsOfTypeAll<SpawnGroup>())
                if (g.gameObject.name == name && !g.gameObject.scene.IsValid())
                    return g;
            return null;
        }

        public static bool SellFrom(string group, GameObject go, float chance)
        {
            var g = FindGroup(group);
            if (g == null) return false;
            // The group's private list is read by reflection and appended to in place; the new
            // entry copies the first existing entry's settings, or starts blank when the group is
            // empty.
            var items = Util.R.Get<List<SpawnItem>>(g, "m_items");
            SpawnItem donor = items.Count > 0 ? items[0] : null;
            SpawnItem si = donor != null ? Util.R.Clone(donor) : new SpawnItem();
            si.m_object = go;
            si.m_chance = chance;
            items.Add(si);
            return true;
        }

        // -------- sprites --------

        private static exSpriteAnimClip Icon(string art, string anim)
        {
            if (art == null) return null;
            var sheet = SpriteSheets.Get(art);
            if (sheet == null) return null;
            // A missing animation falls back to Idle; if neither exists the result is null.
            if (!sheet.Has(anim)) anim = sheet.Has("Idle") ? "Idle" : anim;
            return sheet.Has(anim) ? new ClipBuilder(sheet, anim, "Mod" + art + anim).Loop().Build() : null;
        }

        // Another weapon's animation, retimed by scale and redrawn frame by frame through
        // the hero frame map. Attack and magic events are kept only where the map gives
        // them an attack index, and then fire as that attack; other events pass through.
        private static exSpriteAnimClip HeroClip(exSpriteAnimClip src, string name, float scale,
            Dictionary<string, int> map, HeroFrameMap frames)
        {
            if (src == null) return null;
            // Instantiate makes a copy, so the source weapon's clip keeps its frames and events.
            var clip = UnityEngine.Object.Instantiate(src);
            clip.name = name;
            var infos = new List<exSpriteAnimClip.FrameInfo>();
            float t = 0;
            foreach (var f in src.frameInfos)
            {
                var atlas = f.atlas;
                int index = f.index;
                // Without a frame map each frame keeps its atlas and index.
                if (frames != null) frames(f.atlas, f.index, out atlas, out index);
                infos.Add(new exSpriteAnimClip.FrameInfo
                {
                    atlas = atlas,
                    index = index,
                    length = f.length * scale,
                    textureGUID = f.textureGUID
                });
                // t is the new clip length: frames of 0.1, 0.1 and 0.2 with scale 0.5 give 0.2.
                t += f.length * scale;
            }
            clip.frameInfos = infos;
            clip.length = t;

            var events = new List<exSpriteAnimClip.EventInfo>();
            foreach (var ev in src.eventInfos)
            {
                // AnimAttack events key as "a" plus their index, AnimMagic events as "m" plus
                // their string; other events get no key and always pass through.
                string key = ev.methodName == "AnimAttack" ? "a" + ev.intParam
                    : ev.methodName == "AnimMagic" ? "m" + ev.stringParam : null;
                int rel = -1;
                // A keyed event is dropped when the map lacks its key or maps it below zero.
                if (key != null && (!map.TryGetValue(key, out rel) || rel < 0)) continue;
                var copy = new exSpriteAnimClip.EventInfo
                {
                    time = Mathf.Min(ev.time * scale, t),
                    methodName = ev.methodName,
                    paramType = ev.paramType,
                    intParam = ev.intParam,
                    floatParam = ev.floatParam,
                    stringParam = ev.stringParam,
                    objectParam = ev.objectParam,
                    boolParam = ev.boolParam,
                    msgOptions = ev.msgOptions
                };
                // Every kept keyed event becomes AnimAttack with the mapped index: with map {"a2":
                // 0}, AnimAttack 2 fires as attack 0, and a magic event mapped to 1 fires as
                // attack 1.
                if (key != null)
                {
                    copy.methodName = "AnimAttack";
                    copy.paramType = exSpriteAnimClip.EventInfo.ParamType.Int;
                    copy.intParam = rel;
                    copy.stringParam = "";
                }
                events.Add(copy);
            }
            // Events leave in ascending time order.
            events.Sort((x, y) => x.time.CompareTo(y.time));
            clip.eventInfos = events;
            SpriteSheets.Keep(clip);
            return clip;
        }
    }
}
