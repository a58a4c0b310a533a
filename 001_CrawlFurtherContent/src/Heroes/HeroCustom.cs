/*
 * Defines the player's customisable silver and gold heroes: which looks can be chosen, which
 * weapons and spells can be picked and what stat penalties they cost, how each player's choice is
 * saved, and what art the choice produces. A Choice holds one option index per look part plus a
 * weapon id and a spell id. Get loads a Choice lazily from a BepInEx config entry, and Set stores
 * a copy and writes its Key string back. Resolve turns the choice into an ordinary OriginDef whose
 * stats are the summed penalties. The same Choice also drives ColorSwap sets, recoloured head and
 * face gear sheets and a composed portrait sheet, each cached under a key built from the choice.
 * The pick lists rebuild whenever the mod packs' built counts change, and SelfCheck tests the
 * tables, the art and the caches against each other.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using CrawlFurther.Art;
using CrawlFurther.Content.Items;
using CrawlFurther.Content.Weapons;
using CrawlFurther.Gods;
using CrawlFurther.Heroes;
using CrawlFurther.UI;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CrawlFurther.Content.Heroes
{
    /// <summary>The silver and gold hero editor (the player's own unnamed heroes, which a god blesses
    /// with one silver or one gold slot each). Picks are made in the game's own look editor (and the
    /// weapon/spell lists below the preview) and saved per player; what gets made is a normal
    /// OriginDef, so bonuses, debuffs and outcomes behave exactly as for official heroes.</summary>
    public static partial class HeroCustom
    {
        #region picks and parts

        /// <summary>
        /// Part ids are written into every saved Choice key (Outfit=...;Colour=...). If an id is
        /// renamed, Parse no longer recognises that part in older saves, and the part falls back to
        /// its default option.
        /// </summary>
        public const string PartOutfit = "Outfit";
        public const string PartColour = "Colour";
        public const string PartTrim = "Trim";
        public const string PartSkin = "Skin";
        public const string PartHair = "Hair";
        public const string PartHead = "Head";
        public const string PartFace = "Face";

        /// <summary>
        /// One selectable value of a part. Saves store the id, and art lookups build their names
        /// from it. The icon field names an anim in the HcIcons sheet.
        /// </summary>
        public class Option
        {
            public string id;
            /// <summary>The chooser's label (can differ from the id).</summary>
            public string name;
            public string text;        // card text
            internal string icon;       // icon anim name
            internal bool perSlot;     // player colours: one icon per player

            /// <summary>
            /// A per-slot option appends _P1 to _P4 based on the player's slot. For example, a
            /// player whose slot is 2 gets Colour_Player_P3. The clip comes from IconClip's cache
            /// and is null when the sheet has no such anim.
            /// </summary>
            public exSpriteAnimClip Icon(int playerId)
            {
                return IconClip(perSlot
                    ? icon + "_P" + (HeroLooks.SlotOfId(playerId) + 1)
                    : icon);
            }
        }
        /// <summary>
        /// An ordered list of options. A Choice stores positions in this list, while saved keys
        /// store option ids, so saved looks survive a reordering of options.
        /// </summary>
        public class Part
        {
            public string id, name;
            public readonly List<Option> options = new List<Option>();
            public int Count { get { return options.Count; } }
            /// <summary>
            /// Searches the options by id in order and returns -1 when the id is absent. Parse
            /// treats -1 as a signal to keep the default index for that part.
            /// </summary>
            public int IndexOf(string optionId)
            {
                for (int j = 0; j < options.Count; j++) if (options[j].id == optionId) return j;
                return -1;
            }
        }

        /// <summary>
        /// Built on first access and never rebuilt afterwards. Every Choice.look array is indexed
        /// by position in this list.
        /// </summary>
        static List<Part> s_parts;
        public static List<Part> Parts { get { if (s_parts == null) s_parts = BuildParts(); return s_parts; } }
        /// <summary>
        /// Returns the position of a part in Parts, or -1 for an unknown id. The Choice methods use
        /// -1 to return null or to do nothing.
        /// </summary>
        public static int PartIndex(string partId)
        {
            var all = Parts;
            for (int i = 0; i < all.Count; i++) if (all[i].id == partId) return i;
            return -1;
        }

        /// <summary>
        /// The order of the Add calls here fixes the layout of Choice.look: Outfit 0, Colour 1,
        /// Trim 2, Skin 3, Hair 4, Head 5, Face 6. Each option's icon anim is its part prefix
        /// followed by its id, for example Head_Hood.
        /// </summary>
        static List<Part> BuildParts()
        {
            var parts = new List<Part>();

            var outfit = new Part { id = PartOutfit, name = "OUTFIT" };
            for (int i = 0; i < s_outfitIds.Length; i++)
                outfit.options.Add(new Option { id = s_outfitIds[i], name = s_outfitNames[i], text = s_outfitText[i],
                                               icon = "Outfit_" + s_outfitIds[i] });
            parts.Add(outfit);

            // The main and trim colour parts share one colour list. Only their labels and card
            // texts differ, so a colour index means the same colour in both parts.
            foreach (var id in new[] { PartColour, PartTrim })
            {
                var p = new Part { id = id, name = id == PartColour ? "MAIN COLOUR" : "TRIM COLOUR" };
                for (int i = 0; i < s_colourIds.Length; i++)
                    p.options.Add(new Option { id = s_colourIds[i], name = s_colourNames[i], icon = "Colour_" + s_colourIds[i],
                        perSlot = s_colourIds[i] == "Player",
                        // The card text says which clothes this part recolours.
                        text = s_colourIds[i] == "Player" ? "Your player colour" : (id == PartColour ? "Main clothes" : "Vest, trim and hat dye") });
                parts.Add(p);
            }
            var skin = new Part { id = PartSkin, name = "SKIN" };
            for (int i = 0; i < s_skinIds.Length; i++)
                skin.options.Add(new Option { id = s_skinIds[i], name = s_skinNames[i], text = "Skin tone", icon = "Skin_" + s_skinIds[i] });
            parts.Add(skin);
            var hair = new Part { id = PartHair, name = "HAIR" };
            for (int i = 0; i < s_hairIds.Length; i++)
                hair.options.Add(new Option { id = s_hairIds[i], name = s_hairNames[i], text = "Hair and beard colour", icon = "Hair_" + s_hairIds[i] });
            parts.Add(hair);

            var head = new Part { id = PartHead, name = "HEAD" };
            for (int i = 0; i < s_headIds.Length; i++)
                head.options.Add(new Option { id = s_headIds[i], name = s_headNames[i], text = "Hair or headwear", icon = "Head_" + s_headIds[i] });
            parts.Add(head);
            var face = new Part { id = PartFace, name = "FACE" };
            for (int i = 0; i < s_faceIds.Length; i++)
                face.options.Add(new Option { id = s_faceIds[i], name = s_faceNames[i], text = PartFace, icon = "Face_" + s_faceIds[i] });
            parts.Add(face);
            return parts;
        }

        /// <summary>A saved look: one index per part plus the weapon and spell ids.</summary>
        public class Choice
        {
            /// <summary>
            /// Holds one option index per entry of Parts, in Parts order. Default sizes this array
            /// to Parts.Count.
            /// </summary>
            public int[] look;
            public string weapon = "";      // "" = your god's weapon
            public string spell = "";       // "" = the god's spell

            /// <summary>
            /// Copies the look array so that the copy no longer follows later edits to this
            /// instance. A null weapon or spell becomes an empty string.
            /// </summary>
            public Choice Clone()
            {
                return new Choice { look = (int[])look.Clone(), weapon = weapon ?? "", spell = spell ?? "" };
            }
            /// <summary>
            /// A part whose slot lies beyond the array reads as index 0, and an out-of-range index
            /// is clamped. A short or stale look array therefore still yields a valid option. The
            /// method returns null only for an unknown part id.
            /// </summary>
            public Option Get(string partId)
            {
                int i = PartIndex(partId);
                if (i < 0) return null;
                var p = Parts[i];
                int k = i < look.Length ? look[i] : 0;
                return p.options[Mathf.Clamp(k, 0, p.Count - 1)];
            }
            public string Id(string partId)
            {
                var o = Get(partId);
                return o == null ? "" : o.id;
            }
            /// <summary>
            /// Cycles the part's index with wrap-around in both directions. With seven outfits,
            /// index 0 and delta -1 give ((0-1)%7+7)%7 = 6, and index 6 with delta 1 gives 0.
            /// </summary>
            public void Step(string partId, int delta)
            {
                int i = PartIndex(partId);
                if (i < 0) return;
                int n = Parts[i].Count;
                look[i] = ((look[i] + delta) % n + n) % n;
            }
            public void StepWeapon(int delta) { weapon = StepPick(Weapons, weapon, delta); }
            public void StepSpell(int delta) { spell = StepPick(Spells, spell, delta); }
            /// <summary>
            /// Starts from the current pick's position, or position 0 if the id is not listed, and
            /// moves by delta with wrap-around until it reaches a pick whose item is loaded. It
            /// tries at most one full lap. Entry 0 has an empty id, which Available always accepts,
            /// so a nonzero step that goes all the way round ends there at the latest.
            /// </summary>
            static string StepPick(List<Pick> l, string cur, int delta)
            {
                int i = 0;
                for (int j = 0; j < l.Count; j++) if (l[j].id == (cur ?? "")) i = j;
                for (int step = 0; step < l.Count; step++)
                {
                    i = ((i + delta) % l.Count + l.Count) % l.Count;
                    if (l[i].Available) return l[i].id;
                }
                return "";
            }

            /// <summary>Cache and save key of the look.</summary>
            public string Key
            {
                // Builds a string such as
                // Outfit=Tunic;Colour=Player;...;Face=Plain;Weapon=WeaponBow;Spell=, using option
                // ids rather than indices. The same string is the saved config value and part of
                // the swap and portrait cache keys, so any change to its format changes those keys
                // too.
                get
                {
                    var sb = new System.Text.StringBuilder();
                    var all = Parts;
                    for (int i = 0; i < all.Count; i++)
                        sb.Append(all[i].id).Append('=').Append(Get(all[i].id).id).Append(';');
                    sb.Append("Weapon=").Append(weapon ?? "").Append(";Spell=").Append(spell ?? "");
                    return sb.ToString();
                }
            }

            /// <summary>
            /// Starts from Default and overwrites only what it recognises. Fragments with no '=' or
            /// with '=' first are skipped, and an unknown part or option id leaves the default
            /// index in place. Weapon and Spell values are kept verbatim; later lookups map an
            /// unlisted id to entry 0. Null or empty input gives the default look.
            /// </summary>
            public static Choice Parse(string s)
            {
                var c = Default();
                if (string.IsNullOrEmpty(s)) return c;
                foreach (var part in s.Split(';'))
                {
                    int eq = part.IndexOf('=');
                    if (eq <= 0) continue;
                    string key = part.Substring(0, eq), val = part.Substring(eq + 1);
                    if (key == "Weapon") c.weapon = val;
                    else if (key == "Spell") c.spell = val;
                    else
                    {
                        int pi = PartIndex(key);
                        if (pi >= 0)
                        {
                            int vi = Parts[pi].IndexOf(val);
                            if (vi >= 0) c.look[pi] = vi;
                        }
                    }
                }
                return c;
            }
        }

        /// <summary>
        /// Every part starts at index 0 except trim, which starts on Umber. If Umber were missing,
        /// IndexOf would return -1 and Math.Max would lift it to 0.
        /// </summary>
        public static Choice Default()
        {
            var c = new Choice { look = new int[Parts.Count] };
            c.look[PartIndex(PartTrim)] = Math.Max(0, Parts[PartIndex(PartTrim)].IndexOf("Umber"));
            return c;
        }

        #endregion
        #region debuffs

        /// <summary>
        /// Stat changes applied to a custom hero; the tables hold zero or negative values. Points
        /// gives their total as a positive number, so (-2,-1,0) gives 3.
        /// </summary>
        public class Debuff
        {
            public int vit, str, dex;
            /// <summary>
            /// The lowest value any single stat may keep after Sum rebalances.
            /// </summary>
            public const int Floor = -4;
            public Debuff() { }
            public Debuff(int v, int s, int d) { vit = v; str = s; dex = d; }
            public int Points { get { return -(vit + str + dex); } }
            public bool IsEmpty { get { return vit == 0 && str == 0 && dex == 0; } }

            /// <summary>
            /// Adds two debuffs, counting null as zero. Then, one point at a time, it raises the
            /// lowest stat while it is below Floor and lowers the highest stat, so the total stays
            /// the same. Example: (-3,0,-2) + (-2,-1,0) = (-5,-1,-2). Vit is below -4 and str is
            /// highest, so one move gives (-4,-2,-2) and the loop stops. The guard allows at most
            /// 12 moves.
            /// </summary>
            public static Debuff Sum(Debuff a, Debuff b)
            {
                var r = new Debuff((a != null ? a.vit : 0) + (b != null ? b.vit : 0),
                                   (a != null ? a.str : 0) + (b != null ? b.str : 0),
                                   (a != null ? a.dex : 0) + (b != null ? b.dex : 0));
                // Nobody drops below the Floor; the freed points go to whoever has the most to spare.
                for (int guard = 0; guard < 12; guard++)
                {
                    var v = new[] { r.vit, r.str, r.dex };
                    int lo = 0; for (int k = 1; k < 3; k++) if (v[k] < v[lo]) lo = k;
                    if (v[lo] >= Floor) break;            // nobody is below: nothing left to distribute
                    int hi = 0; for (int k = 1; k < 3; k++) if (v[k] > v[hi]) hi = k;
                    if (v[hi] <= Floor) break;            // defensive: cannot happen while lo is below
                    v[lo]++; v[hi]--;
                    r.vit = v[0]; r.str = v[1]; r.dex = v[2];
                }
                return r;
            }
            /// <summary>
            /// Lists only the non-zero stats, in VIT, STR, DEX order. For example, (-1,0,-1) gives
            /// "-1 VIT, -1 DEX". A positive value would get a leading '+'.
            /// </summary>
            public string Text
            {
                get
                {
                    if (IsEmpty) return "no cost";
                    var sb = new System.Text.StringBuilder();
                    Add(sb, vit, "VIT"); Add(sb, str, "STR"); Add(sb, dex, "DEX");
                    return sb.ToString();
                }
            }
            static void Add(System.Text.StringBuilder sb, int v, string n)
            {
                if (v == 0) return;
                if (sb.Length > 0) sb.Append(", ");
                sb.Append(v > 0 ? "+" : "").Append(v).Append(' ').Append(n);
            }
        }

        /// <summary>One point per 20 of the item's cost, rounded and clamped to 1..3 (spells) or
        /// 1..5 (weapons), spread over vitality, strength and dexterity.</summary>
        public static Debuff CostDebuff(float cost, bool spell)
        {
            // Points are dealt round the pattern in order. A weapon costing 64 gives round(3.2) =
            // 3 points over vit, str, dex, which is (-1,-1,-1). A spell of the same cost gets 3
            // points over vit, str, vit, which is (-2,-1,0). Because of the clamp, even a cost of
            // 0 costs one vit.
            int n = Mathf.Clamp(Mathf.RoundToInt(cost / 20f), 1, spell ? 3 : 5);
            var d = new Debuff();
            int[] pattern = spell ? new[] { 0, 1, 0 } : new[] { 0, 1, 2, 0, 1 };
            for (int i = 0; i < n; i++)
            {
                int a = pattern[i % pattern.Length];
                if (a == 0) d.vit--; else if (a == 1) d.str--; else d.dex--;
            }
            return d;
        }

        /// <summary>
        /// Hand-set debuffs for mod weapons, keyed by the def id without the ModWeapon prefix. A
        /// def missing from this table falls back to CostDebuff, and SelfCheck reports it.
        /// </summary>
        static readonly Dictionary<string, int[]> s_modWeapons = new Dictionary<string, int[]>
        {   // id: vit, str, dex
            {"Gravehook", new[]{-2,0,-2}}, {"Moonglaive", new[]{-2,-1,-1}}, {"Riftblade", new[]{-2,-1,0}}, {"SnakeEyes", new[]{-2,0,-1}},
            {"Tidebreaker", new[]{-3,0,-2}}, {"Leechfang", new[]{-3,-1,0}}, {"Briarbow", new[]{-2,-2,-1}}, {"DirgeMaul", new[]{-2,-1,-3}},
            {"Wickstaff", new[]{-3,-2,0}}, {"Arcbolt", new[]{-3,-2,-1}}, {"Frostbrand", new[]{-2,-1,-1}}, {"Mercyblade", new[]{-2,-1,0}},
            {"Reaper", new[]{-3,0,-2}}, {"Starfall", new[]{-2,-1,-3}}, {"HydraBow", new[]{-2,-2,-1}}, {"Bulwark", new[]{-2,0,-1}},
            {"Heartseeker", new[]{-3,-2,0}}, {"Kris", new[]{-2,-1,0}}, {"Blightstaff", new[]{-3,-2,0}}, {"Orrery", new[]{-3,-2,0}},
            {"Grudgestone", new[]{-2,-1,0}}, {"Midas", new[]{-2,-1,0}}, {"Lance", new[]{-2,0,-2}}, {"Lash", new[]{-2,-1,-1}}, {"Kunai", new[]{-2,-1,-1}} };

        /// <summary>
        /// BuildWeapons reads these rows through positional casts. Each row must keep this exact
        /// column order and these types (string, string, string, bool, int, int, int, string), or
        /// the cast throws while the list is built.
        /// </summary>
        static readonly object[][] s_vanillaWeapons =
        {   // id, name, family, magic, vit, str, dex, text
            new object[]{"WeaponStartingThievingKnife","PRACTICE KNIFE","Dagger",false,-1,0,0,"A dull training knife"},
            new object[]{"WeaponSlingStarting","SLING","Sling",false,-1,-1,0,"A makeshift ranged weapon"},
            new object[]{"WeaponSling","SHEPHERD SLING","Sling",false,-2,-1,0,"A better sling, a little further"},
            new object[]{"WeaponClubStarting","OLD CLUB","Club",false,-2,0,-1,"Slow, heavy knocks"},
            new object[]{"WeaponBowStarting","CRACKED BOW","Bow",false,-2,-2,0,"A low powered bow"},
            new object[]{"Weapon1HandedSword","SWORD","Sword",false,-1,-1,-1,"A sound blade, quick combos"},
            new object[]{"WeaponDagger","DAGGER","Dagger",false,-2,-1,0,"Fast stabs, short reach"},
            new object[]{"WeaponSpear","SPEAR","Spear",false,-2,0,-1,"Long reach thrusts"},
            new object[]{"WeaponClub","CLUB","Club",false,-2,0,-1,"Heavy hits that stagger"},
            new object[]{"WeaponThrowingKnives","THROWING KNIVES","Knives",false,-2,-1,-1,"Quick thrown blades"},
            new object[]{"Weapon2HandedSword","GREATSWORD","Greatsword",false,-2,0,-2,"Wide, slow, strong swings"},
            new object[]{"WeaponBattleAxe","BATTLE AXE","Axe",false,-2,0,-3,"The hardest hits, the slowest swings"},
            new object[]{"WeaponBow","BOW","Bow",false,-2,-2,-1,"Arrows at a safe distance"},
            new object[]{"WeaponCrossbow","CROSSBOW","Crossbow",false,-3,-2,0,"Heavy bolts, slow to reload"},
            new object[]{"WeaponMagicStaff","MAGIC STAFF","Staff",true,-3,-2,0,"Casts magic bolts"},
            new object[]{"WeaponSlingProjectile","MAGIC SLING","Sling",true,-2,-2,0,"Stones that carry a spell"},
            new object[]{"WeaponBowMagic","MAGIC BOW","Bow",true,-3,-2,-1,"Arrows of eternal fire"},
            new object[]{"Weapon1HandedSwordBeam","SUN RAY SWORD","Sword",true,-1,-2,-1,"A sword that casts the sun ray"},
            new object[]{"Weapon1HandedSwordProjectile","HEXED SWORD","Sword",true,-1,-2,-1,"A sword that throws a spell"},
            new object[]{"Weapon1HandedSwordSummon","BLOODSTRIKE SWORD","Sword",true,-1,-2,-1,"A sword that calls bloodstrike"},
            new object[]{"Weapon2HandedSwordBeam","SUN RAY GREATSWORD","Greatsword",true,-2,-1,-2,"A greatsword that casts the sun ray"},
            new object[]{"Weapon2HandedSwordProjectile","HEXED GREATSWORD","Greatsword",true,-2,-1,-2,"A greatsword that throws cyclones"},
            new object[]{"Weapon2HandedSwordSummon","BLOODSTRIKE GREATSWORD","Greatsword",true,-2,-1,-2,"A greatsword that calls bloodstrike"},
            new object[]{"WeaponClubBeam","SUN RAY CLUB","Club",true,-2,-1,-1,"A club that casts fire or the sun ray"},
            new object[]{"WeaponClubProjectile","HEXED CLUB","Club",true,-2,-1,-1,"A club that throws a spell"},
            new object[]{"WeaponClubSummon","SPEARTRAP CLUB","Club",true,-2,-1,-1,"A club that springs the speartrap"},
            new object[]{"WeaponDaggerBeam","SUN RAY DAGGER","Dagger",true,-2,-2,0,"A dagger that casts the sun ray"},
            new object[]{"WeaponDaggerProjectile","HEXED DAGGER","Dagger",true,-2,-2,0,"A dagger that throws a spell"},
            new object[]{"WeaponDaggerSummon","BLOODSTRIKE DAGGER","Dagger",true,-2,-2,0,"A dagger that calls bloodstrike"},
            new object[]{"WeaponSpearBeam","SUN RAY SPEAR","Spear",true,-2,-1,-1,"A spear that casts the sun ray"},
            new object[]{"WeaponSpearProjectile","HEXED SPEAR","Spear",true,-2,-1,-1,"A spear that throws a spell"},
            new object[]{"WeaponSpearSummon","SPEARTRAP SPEAR","Spear",true,-2,-1,-1,"A spear that springs the speartrap"},
            new object[]{"WeaponThrowingKnivesBeam","SUN RAY KNIVES","Knives",true,-2,-2,-1,"Knives that cast the sun ray"},
            new object[]{"WeaponThrowingKnivesProjectile","HEXED KNIVES","Knives",true,-2,-2,-1,"Knives that throw a spell"},
            new object[]{"WeaponThrowingKnivesSummon","BLOODSTRIKE KNIVES","Knives",true,-2,-2,-1,"Knives that call bloodstrike"},
        };

        /// <summary>
        /// Rows are read by position in BuildSpells: id, name, then vit, str, dex as ints, then
        /// text. A wrong type in any column makes the cast throw.
        /// </summary>
        static readonly object[][] s_vanillaSpells =
        {   // id, name, vit, str, dex, text
            new object[]{"SpellTribalShield","TRIBAL SHIELD",-1,0,0,"Summon a shield in front of you"},
            new object[]{"SpellBerserker","BERSERKER",0,0,-1,"A frenzy: more damage, faster, but fragile"},
            new object[]{"SpellFetidDischarge","FETID DISCHARGE",-1,0,0,"Emit a dangerous putrid sludge"},
            new object[]{"SpellCycloneSummon","CYCLONE SUMMON",-1,-1,0,"Throw cyclones at your foes"},
            new object[]{"SpellDodgeRollAdvanced","ADVANCED ROLL",-1,-1,0,"Roll further and more often"},
            new object[]{"SpellBullCharge","RAGING BULL",-1,-1,0,"Charge your foes as a spirit bull"},
            new object[]{"SpellFloatingBeam","FLOATING BEAM",-1,-1,0,"A floating rune casts an energy beam"},
            new object[]{"SpellSpiritBow","SPIRIT BOW",-1,-1,0,"Conjure a bow of pure energy"},
            new object[]{"SpellHyperdash","HYPERDASH",-2,-1,0,"Dash forwards at super speed"},
            new object[]{"ArtifactSpellbookFireball","BOOK OF FLAME",-2,-1,0,"A tome follows you and casts fireballs"},
            new object[]{"ArtifactSpellbookTears","BOOK OF TEARS",-2,-1,0,"A tome follows you and weeps on foes"},
            new object[]{"ArtifactSpellbookBeam","BOOK OF THE SUN",-2,-2,0,"A holy tome follows you and casts beams"},
        };

        /// <summary>
        /// Keys match ItemPack.Built keys. In the chooser, the built spells listed here come before
        /// any other built key that starts with Spell.
        /// </summary>
        static readonly Dictionary<string, int[]> s_modSpells = new Dictionary<string, int[]>
        {   // id: vit, str, dex
            {"SpellEmberVolley", new[]{-1,-1,0}}, {"SpellWaxSlick", new[]{-1,0,0}}, {"SpellMarrowSpikes", new[]{-1,-1,0}},
            {"SpellBoneBoomerang", new[]{-1,-1,0}}, {"SpellSporeBomb", new[]{-1,0,0}}, {"SpellRootSnare", new[]{-1,-1,0}},
            {"SpellShardNova", new[]{-2,-1,0}}, {"SpellShadowSwap", new[]{-1,0,-1}}, {"SpellSoulLantern", new[]{-1,-1,0}},
            {"SpellBellToll", new[]{-2,-1,0}}, {"SpellUndertow", new[]{-1,-1,0}}, {"SpellRiptide", new[]{-1,0,-1}},
            {"SpellWildCard", new[]{-1,0,0}}, {"SpellLoadedDice", new[]{-1,0,0}}, {"SpellPuppetStrings", new[]{-1,0,0}},
            {"SpellWickwalk", new[]{-1,0,0}}, {"SpellGraveCall", new[]{-1,-1,0}}, {"SpellThornwall", new[]{-1,0,0}},
            {"SpellMirrorStep", new[]{-1,-1,-1}}, {"SpellYsvRequiem", new[]{-1,-1,0}}, {"SpellZhkAcidSpit", new[]{-1,-1,0}},
            {"SpellKrnChainSpark", new[]{-1,-1,0}} };

        /// <summary>One selectable weapon or spell. Rebuilt while the game's registries fill (the mod
        /// packs add entries late). Ids of mod additions are namespaced Mod*.</summary>
        public class Pick
        {
            public string id;        // "" = the god's own
            public string name;      // chooser label (upper case, the game's style)
            public string text;      // card text
            public string family;    // weapons: their look family
            public bool magic;       // weapons: shows the glint
            /// <summary>
            /// Starts empty, so a pick costs nothing until BuildWeapons or BuildSpells assigns a
            /// debuff. The entry-0 god's-own picks keep it empty.
            /// </summary>
            public Debuff debuff = new Debuff();
            public bool mod;         // from a mod pack
            /// <summary>
            /// Decides which registry Available and Icon look in: the spell one or the weapon one.
            /// </summary>
            internal bool spell;

            public string DebuffText { get { return debuff.Text; } }
            /// <summary>
            /// The empty id (the god's own) is always available. Any other id must resolve in the
            /// game's registries now, and that can change while mod packs finish loading. The casts
            /// to UnityEngine.Object make the null test use Unity's check for destroyed objects.
            /// </summary>
            public bool Available
            {
                get
                {
                    if (id == "") return true;
                    return spell ? (Object)FindSpell(id) != null : (Object)FindWeapon(id) != null;
                }
            }
            /// <summary>
            /// Reads the purchasable-bubble clip from the prefab's private field through R.Get; the
            /// field name differs between Powerup and Weapon. Any exception gives null, so the
            /// chooser shows no icon instead of failing.
            /// </summary>
            public exSpriteAnimClip Icon
            {
                get
                {
                    if (string.IsNullOrEmpty(id)) return null;
                    try
                    {
                        if (spell)
                        {
                            var po = FindSpell(id);
                            return po != null ? R.Get<exSpriteAnimClip>(po, "m_animPurchasableBubble") : null;
                        }
                        var w = FindWeapon(id);
                        return w != null ? R.Get<exSpriteAnimClip>(w, "m_animationPurchasableBubble") : null;
                    }
                    catch { return null; }
                }
            }
        }

        /// <summary>
        /// Cached pick lists together with the pack counts they were built from. The initial -1
        /// forces a build on first access.
        /// </summary>
        static List<Pick> s_weapons, s_spells;
        static int s_weaponsBuiltAt = -1, s_spellsBuiltAt = -1;

        /// <summary>
        /// Rebuilds when WeaponPack.Built's count differs from the count at the last build. Weapons
        /// added late by a pack therefore show up without a restart.
        /// </summary>
        public static List<Pick> Weapons
        {
            get
            {
                int n = WeaponPack.Built.Count;
                if (s_weapons == null || s_weaponsBuiltAt != n) { s_weapons = BuildWeapons(); s_weaponsBuiltAt = n; }
                return s_weapons;
            }
        }
        public static List<Pick> Spells
        {
            get
            {
                int n = ItemPack.Built.Count;
                if (s_spells == null || s_spellsBuiltAt != n) { s_spells = BuildSpells(); s_spellsBuiltAt = n; }
                return s_spells;
            }
        }
        /// <summary>
        /// An unknown or null id maps to index 0, the god's-weapon entry. A saved id from a pack
        /// that is not loaded therefore resolves to the god's weapon.
        /// </summary>
        public static int WeaponIndex(string id) { var l = Weapons; for (int i = 0; i < l.Count; i++) if (l[i].id == (id ?? "")) return i; return 0; }
        public static int SpellIndex(string id) { var l = Spells; for (int i = 0; i < l.Count; i++) if (l[i].id == (id ?? "")) return i; return 0; }

        /// <summary>A description without the game's markup characters.</summary>
        static string Plain(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // '%' becomes " percent", newlines become spaces, and the other markup characters are
            // dropped. For example, "+10% {dmg}" becomes "+10 percent dmg". The result avoids the
            // characters that SelfCheck rejects in pick text.
            s = s.Replace("%", " percent").Replace("{", "").Replace("}", "").Replace("|", "")
                 .Replace("~", "").Replace("[", "").Replace("]", "").Replace("\n", " ");
            return s.Trim();
        }

        /// <summary>
        /// The list order is: the god's-weapon entry at index 0 (WeaponIndex and StepPick treat
        /// index 0 as the fallback), then the vanilla table, then each mod def as ModWeapon plus
        /// its id. Mod weapons are flagged magic, so their portrait gets the glint, and their look
        /// family comes from the base prefab.
        /// </summary>
        static List<Pick> BuildWeapons()
        {
            var list = new List<Pick>();
            list.Add(new Pick { id = "", name = "GOD'S WEAPON", text = "Keep the weapon your god gives" });
            foreach (var row in s_vanillaWeapons)
                list.Add(new Pick { id = (string)row[0], name = (string)row[1], family = (string)row[2],
                    magic = (bool)row[3], debuff = new Debuff((int)row[4], (int)row[5], (int)row[6]), text = (string)row[7] });
            foreach (var def in WeaponPack.Defs)
            {
                var p = new Pick { id = "ModWeapon" + def.id, name = (def.name ?? def.id).ToUpperInvariant(),
                    family = FamilyOf(def.baseWeapon), magic = true, mod = true, text = Plain(def.description) };
                int[] tbl;
                p.debuff = s_modWeapons.TryGetValue(def.id, out tbl) ? new Debuff(tbl[0], tbl[1], tbl[2]) : CostDebuff(def.cost, false);
                list.Add(p);
            }
            return list;
        }

        /// <summary>
        /// Entry 0 is "no spell" with an empty id, and SpellOf returns it for silver slots. Mod
        /// spells come from ItemPack.Built: first the built keys listed in s_modSpells, then any
        /// other key starting with Spell in ordinal order, with no key added twice. Each gets the
        /// Mod prefix on its id and loses " (MOD)" from its name.
        /// </summary>
        static List<Pick> BuildSpells()
        {
            var list = new List<Pick>();
            list.Add(new Pick { id = "", name = "NO SPELL", text = "Keep your god's spell", spell = true });
            foreach (var row in s_vanillaSpells)
                list.Add(new Pick { id = (string)row[0], name = (string)row[1], debuff = new Debuff((int)row[2], (int)row[3], (int)row[4]),
                    text = (string)row[5], spell = true });
            var all = new List<string>(ItemPack.Built.Keys); all.Sort(StringComparer.Ordinal);
            var picked = new List<string>();
            foreach (var key in s_modSpells.Keys) if (ItemPack.Built.ContainsKey(key)) picked.Add(key);
            foreach (var key in all)
                if (key.StartsWith("Spell", StringComparison.Ordinal) && !picked.Contains(key)) picked.Add(key);
            foreach (var key in picked)
            {
                var po = ItemPack.Built[key];
                if (po == null) continue;
                string nm = (po.m_displayName ?? key).Replace(" (MOD)", "").ToUpperInvariant();
                int[] tbl;
                list.Add(new Pick { id = "Mod" + key, name = nm, mod = true, spell = true, text = Plain(po.m_description),
                    debuff = s_modSpells.TryGetValue(key, out tbl) ? new Debuff(tbl[0], tbl[1], tbl[2]) : CostDebuff(po.m_cost, true) });
            }
            return list;
        }

        /// <summary>The look family of a weapon prefab (longest-prefix rules).</summary>
        public static string FamilyOf(string prefab)
        {
            // Null or empty gives null, which ComposePortrait treats as no weapon layer. Prefixes
            // are tested in order and anything unmatched becomes Sword. For example,
            // WeaponSlingProjectile gives Sling, the exact name WeaponStartingThievingKnife gives
            // Dagger, and WeaponStarting gives Sword.
            if (string.IsNullOrEmpty(prefab)) return null;
            if (prefab.StartsWith("Weapon2Handed", StringComparison.Ordinal)) return "Greatsword";
            if (prefab.StartsWith("Weapon1Handed", StringComparison.Ordinal) || prefab == "WeaponStarting") return "Sword";
            if (prefab.StartsWith("WeaponBattleAxe", StringComparison.Ordinal)) return "Axe";
            if (prefab.StartsWith("WeaponCrossbow", StringComparison.Ordinal)) return "Crossbow";
            if (prefab.StartsWith("WeaponBow", StringComparison.Ordinal)) return "Bow";
            if (prefab.StartsWith("WeaponClub", StringComparison.Ordinal)) return "Club";
            if (prefab.StartsWith("WeaponDagger", StringComparison.Ordinal) || prefab == "WeaponStartingThievingKnife") return "Dagger";
            if (prefab.StartsWith("WeaponSpear", StringComparison.Ordinal)) return "Spear";
            if (prefab.StartsWith("WeaponMagicStaff", StringComparison.Ordinal)) return "Staff";
            if (prefab.StartsWith("WeaponSling", StringComparison.Ordinal)) return "Sling";
            if (prefab.StartsWith("WeaponThrowingKnives", StringComparison.Ordinal)) return "Knives";
            return "Sword";
        }

        /// <summary>
        /// Registry lookups used by Pick.Available and Pick.Icon.
        /// </summary>
        public static Weapon FindWeapon(string id) { return HeroClasses.FindWeapon(id); }
        public static Powerup FindSpell(string id) { return HeroClasses.FindSpell(id); }

        /// <summary>
        /// A pick whose item is not loaded is left out, so the hero pays nothing for an item it
        /// will not receive. Sum then applies the Floor rebalance. For a silver slot, SpellOf
        /// returns entry 0, whose debuff is empty.
        /// </summary>
        public static Debuff TotalDebuff(Choice c, SlotTier tier)
        {
            var w = WeaponOf(c); var s = SpellOf(c, tier);
            return Debuff.Sum(w.Available ? w.debuff : null, s.Available ? s.debuff : null);
        }
        /// <summary>
        /// A null choice or an unknown weapon id resolves to entry 0, the god's weapon.
        /// </summary>
        public static Pick WeaponOf(Choice c) { return Weapons[WeaponIndex(c != null ? c.weapon : "")]; }
        /// <summary>
        /// Only a gold slot may carry a spell. Any other tier, or a null choice, gets the "no
        /// spell" entry whatever spell the choice saved.
        /// </summary>
        public static Pick SpellOf(Choice c, SlotTier tier)
        {
            if (!AllowsSpell(tier) || c == null) return Spells[0];
            return Spells[SpellIndex(c.spell)];
        }
        /// <summary>
        /// Decided only by whether the resolved picks have non-empty ids; it does not check whether
        /// the items are loaded.
        /// </summary>
        public static OriginKind KindOf(Choice c, SlotTier tier)
        {
            bool w = c != null && WeaponOf(c).id != "";
            bool s = c != null && SpellOf(c, tier).id != "";
            return w ? (s ? OriginKind.Both : OriginKind.WeaponOnly) : (s ? OriginKind.SpellOnly : OriginKind.None);
        }
        /// <summary>
        /// Silver and gold both allow a weapon; only gold allows a spell.
        /// </summary>
        public static bool AllowsWeapon(SlotTier tier) { return tier != SlotTier.None; }
        public static bool AllowsSpell(SlotTier tier) { return tier == SlotTier.Gold; }

        /// <summary>"Greatsword, Wax Slick, -1 VIT, -1 DEX".</summary>
        public static string Summary(Choice c, SlotTier tier)
        {
            // For a gold choice of BOW and HYPERDASH with both loaded, the result is "Bow,
            // Hyperdash, -4 VIT, -3 STR, -1 DEX": (-2,-2,-1) plus (-2,-1,0), with no stat below
            // Floor. A null choice gives an empty string.
            if (c == null) return "";
            var bits = new List<string>();
            var w = WeaponOf(c); var s = SpellOf(c, tier);
            bits.Add(w.id == "" ? "God's weapon" : Title(w.name));
            if (AllowsSpell(tier) && s.id != "") bits.Add(Title(s.name));
            var d = TotalDebuff(c, tier);
            if (!d.IsEmpty) bits.Add(d.Text);
            return string.Join(", ", bits.ToArray());
        }
        public static string Summary(int playerId, SlotTier tier) { return Summary(Get(playerId, tier), tier); }
        /// <summary>
        /// Capitalises the first letter of each word, where a word starts after a space or hyphen,
        /// and lowercases the rest. For example, "SUN RAY SWORD" becomes "Sun Ray Sword".
        /// </summary>
        static string Title(string upper)
        {
            if (string.IsNullOrEmpty(upper)) return "";
            var sb = new System.Text.StringBuilder(upper.Length);
            bool first = true;
            foreach (char ch in upper)
            {
                sb.Append(first ? char.ToUpperInvariant(ch) : char.ToLowerInvariant(ch));
                first = ch == ' ' || ch == '-';
            }
            return sb.ToString();
        }

        #endregion
        #region persistence

        // Per player and per slot: the player's slot-2 hero form must never change because they have
        // been making slot-1 heroes in the meantime.
        static readonly Dictionary<int, Choice>[] s_store = { new Dictionary<int, Choice>(), new Dictionary<int, Choice>() };
        /// <summary>
        /// Created on the first Entry call, in BepInEx's config folder. If creation throws it stays
        /// null, and the next new key tries again.
        /// </summary>
        static ConfigFile s_cfg;
        /// <summary>
        /// Bound entries keyed like P1.Silver. A null result is cached as well, so a failed bind is
        /// not retried for that key.
        /// </summary>
        static readonly Dictionary<string, ConfigEntry<string>> s_entries = new Dictionary<string, ConfigEntry<string>>();

        /// <summary>
        /// Player id 0 with Gold gives the key P1.Gold, bound as section Player1, key Gold, with an
        /// empty default. Parse reads an empty default as the default look.
        /// </summary>
        static ConfigEntry<string> Entry(int playerId, SlotTier tier)
        {
            string k = "P" + (playerId + 1) + "." + tier;
            ConfigEntry<string> e;
            if (s_entries.TryGetValue(k, out e)) return e;
            try
            {
                if (s_cfg == null) s_cfg = new ConfigFile(
                    System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "CrawlFurther.HeroCustom.cfg"), true);
                e = s_cfg.Bind("Player" + (playerId + 1), tier.ToString(), "",
                               "Player " + (playerId + 1) + "'s last " + tier.ToString().ToLowerInvariant() + " custom hero (set in the game's hero editor).");
            }
            catch (Exception e2)
            {
                Plugin.Log.LogWarning("HeroCustom: config unavailable: " + e2.Message);
                e = null;
            }
            s_entries[k] = e;
            return e;
        }

        /// <summary>The player's saved hero for this slot (the default look when none is saved).</summary>
        public static Choice Get(int playerId, SlotTier tier)
        {
            // Gold uses store 1; silver and None share store 0. The parsed choice is kept and
            // returned by reference, so a caller that edits it changes the in-memory hero without
            // saving. Set is the path that persists.
            var store = s_store[tier == SlotTier.Gold ? 1 : 0];
            Choice c;
            if (store.TryGetValue(playerId, out c)) return c;
            var e = Entry(playerId, tier);
            c = Choice.Parse(e != null ? e.Value : "");
            store[playerId] = c;
            return c;
        }

        /// <summary>
        /// Stores a copy, so later edits to the caller's working Choice do not leak into the stored
        /// hero, then writes its Key to config. A null choice is ignored. When the config is
        /// unavailable, the change lasts only in memory.
        /// </summary>
        public static void Set(int playerId, SlotTier tier, Choice c)
        {
            if (c == null) return;
            c = c.Clone();
            s_store[tier == SlotTier.Gold ? 1 : 0][playerId] = c;
            var e = Entry(playerId, tier);
            if (e != null) e.Value = c.Key;
        }

        /// <summary>The OriginDef the editor's form becomes (a plain official-shaped hero:
        /// the game runs bonuses and costs as always).</summary>
        public static OriginDef Resolve(int playerId, SlotTier tier)
        {
            // The weapon and spell ids are set only when their item is loaded, matching
            // TotalDebuff, which leaves unloaded picks out of the cost. No weapon becomes null, no
            // spell becomes an empty powerup list, and the id is CustomSilver or CustomGold.
            var c = Get(playerId, tier);
            var w = WeaponOf(c);
            var s = SpellOf(c, tier);
            var d = TotalDebuff(c, tier);
            var o = new OriginDef();
            o.id = "Custom" + tier;
            o.tier = tier;
            o.name = tier == SlotTier.Gold ? "GOLD HERO" : "SILVER HERO";
            o.weapon = (w.id != "" && w.Available) ? w.id : null;
            o.powerups = (s.id != "" && s.Available) ? new[] { s.id } : new string[0];
            o.vitality = d.vit; o.strength = d.str; o.dexterity = d.dex;
            o.summary = Summary(c, tier);
            return o;
        }

        #endregion
        #region portrait and world look

        /// <summary>
        /// Unpacks 0xRRGGBB into an opaque Color32; 0x102030 gives (16,32,48,255). The byte casts
        /// drop any bits above the lowest 24.
        /// </summary>
        static Color32 C(int v) { return new Color32((byte)(v >> 16), (byte)(v >> 8), (byte)v, 255); }

        /// <summary>Marker palettes: a marker pixel is (254, kind, shade); the kind picks one of these
        /// blocks and the shade (from 1) its colour. Other pixels are left untouched.</summary>
        static UnityEngine.Color32[][] MarkerPalette(Choice c, int slot, SlotTier tier)
        {
            // Index 0 stays null because Recolour accepts marker kinds 1 to 7 only. The block
            // sizes (four for colours, six for skin, three for hair) bound the shade byte that
            // Recolour accepts for each kind.
            return new[] { null,                                                 // 0 unused
                ColourShades(c.Id(PartColour), slot),                  // 1 main colour
                ColourShades(c.Id(PartTrim), slot),                    // 2 trim colour
                Block(s_skinShades, Array.IndexOf(s_skinIds, c.Id(PartSkin)), 6), // 3 skin
                Block(s_hairShades, Array.IndexOf(s_hairIds, c.Id(PartHair)), 3), // 4 hair
                Block(s_slotShades, slot, 4),                          // 5 player colour
                Block(s_slotBg, slot, 4),                              // 6 background
                Block(s_tierShades, tier == SlotTier.Gold ? 1 : 0, 4) }; // 7 tier parchment
        }
        /// <summary>
        /// Reads n consecutive values starting at i*n. A negative index, which comes from an
        /// unknown id, becomes 0, and reads past the end repeat the last value. For example, hair
        /// index 2 with n 3 reads entries 6, 7 and 8.
        /// </summary>
        static Color32[] Block(int[] a, int i, int n)
        {
            if (i < 0) i = 0;
            var o = new Color32[n];
            for (int j = 0; j < n; j++) o[j] = C(a[Mathf.Min(a.Length - 1, i * n + j)]);
            return o;
        }

        /// <summary>
        /// The player colour (index 0) uses the slot's own four shades, so slot 2 reads entries 8
        /// to 11. A named colour ci reads from 16 + (ci-1)*4, so Crimson (ci 1) reads 16 to 19 and
        /// Rust reads 20 to 23. An unknown id falls back to the player colour.
        /// </summary>
        static Color32[] ColourShades(string id, int slot)
        {
            int ci = Array.IndexOf(s_colourIds, id);
            if (ci < 0) ci = 0;
            int off = ci == 0 ? slot * 4 : 16 + (ci - 1) * 4;
            var o = new Color32[4];
            for (int t = 0; t < 4; t++) o[t] = C(s_colourShades[off + t]);
            return o;
        }

        /// <summary>
        /// A marker pixel has red 254, green 1 to 7 naming the palette block, and blue giving the
        /// shade counted from 1. For example, (254,3,2) takes the second skin shade. The pixel
        /// keeps its own alpha. Any other pixel, a null block, or a shade beyond the block's length
        /// comes back unchanged.
        /// </summary>
        static Color32 Recolour(Color32 p, Color32[][] pal)
        {
            if (p.r != 254 || p.g < 1 || p.g > 7) return p;
            var blk = pal[p.g];
            if (blk == null || p.b < 1 || p.b > blk.Length) return p;   // unknown marker kind: keep
            var c = blk[p.b - 1];
            c.a = p.a;
            return c;
        }

        #endregion
        #region world look

        /// <summary>Your hero's colour scheme over the game's own art as ColorSwap sets, cached per
        /// look. Null without player data.</summary>
        public static ColorSwap[] BodySwaps(PlayerData pd, SlotTier tier, out string key)
        {
            // The cache key combines the slot with the full Choice key. Two players with the same
            // look but different slots get separate swap sets, because the player colour depends
            // on the slot.
            key = null;
            if (pd == null) return null;
            var c = Get(pd.Id, tier); int slot = HeroLooks.SlotOf(pd);
            key = "custom|" + slot + "|" + c.Key;
            ColorSwap[] swaps;
            if (s_swapCache.TryGetValue(key, out swaps)) return swaps;
            var main = ColourShades(c.Id(PartColour), slot); var trim = ColourShades(c.Id(PartTrim), slot);
            var mk = Block(s_slotShades, slot, 4);
            var m = new Dictionary<string, Color32>();
            // Each outfit's role string maps a game cloth role to a source block and shade. For
            // example, vestM:t:1 makes vestM take shade 1 of the trim colour. The letter m means
            // main, t trim, l leather, s steel, and anything else the dark block. An unknown
            // outfit id falls back to the first outfit's roles.
            int oi = Math.Max(0, Array.IndexOf(s_outfitIds, c.Id(PartOutfit)));
            foreach (var tok in s_outfitRoles[oi].Split(' '))
            {
                var f = tok.Split(':');
                if (f.Length != 3) continue;
                int idx = int.Parse(f[2]);
                Color32 col;
                switch (f[1])
                {
                    case "m": col = main[idx]; break;
                    case "t": col = trim[idx]; break;
                    case "l": col = C(s_leather[idx]); break;
                    case "s": col = C(s_steel[idx]); break;
                    default: col = C(s_dark[idx]); break;
                }
                m[f[0]] = col;
            }
            // trim takes the third shade of the slot's player colour. shadow takes the fourth
            // shade only if the outfit's role string did not set it.
            m["trim"] = mk[2]; if (!m.ContainsKey("shadow")) m["shadow"] = mk[3];
            m["hair"] = Block(s_hairShades, Array.IndexOf(s_hairIds, c.Id(PartHair)), 3)[0];
            var swl = new List<ColorSwap>();
            // Every game source colour listed for a role becomes a swap to that role's colour,
            // scaled by the source's brightness factor, which keeps the shading steps of the
            // original art. For example, a factor of 880 turns a red channel of 200 into 176, and
            // factors above 1000 brighten with a clamp at 255. Roles without an s_roleSrc entry
            // are skipped.
            foreach (var kv in m)
            {
                int[] src;
                if (!s_roleSrc.TryGetValue(kv.Key, out src)) continue;
                for (int i = 0; i + 1 < src.Length; i += 2)
                {
                    float mul = src[i + 1] / 1000f;
                    var b = kv.Value;
                    var o = new Color32((byte)Mathf.Clamp(Mathf.RoundToInt(b.r * mul), 0, 255),
                                        (byte)Mathf.Clamp(Mathf.RoundToInt(b.g * mul), 0, 255),
                                        (byte)Mathf.Clamp(Mathf.RoundToInt(b.b * mul), 0, 255), 255);
                    swl.Add(new ColorSwap { m_from = C(src[i]), m_to = o });
                }
            }
            // Skin: the game's flesh tones onto the chosen skin shades.
            var skin = Block(s_skinShades, Array.IndexOf(s_skinIds, c.Id(PartSkin)), 6);
            // s_gameSkinShade gives the index, out of the six skin shades, that each game flesh
            // colour maps to.
            for (int i = 0; i < s_gameSkinFrom.Length; i++)
                swl.Add(new ColorSwap { m_from = C(s_gameSkinFrom[i]), m_to = skin[s_gameSkinShade[i]] });
            swaps = swl.ToArray();
            s_swapCache[key] = swaps;
            return swaps;
        }

        /// <summary>
        /// Has no size bound; it holds one entry per distinct combination of slot and look key
        /// seen.
        /// </summary>
        static readonly Dictionary<string, ColorSwap[]> s_swapCache = new Dictionary<string, ColorSwap[]>();

        /// <summary>The game's clothes and their shadow onto one named colour's four shades (the
        /// player colour takes the slot's), as 0xRRGGBB from/to pairs for HeroLooks.SetColours.</summary>
        internal static int[] ClothPairs(string colourId, int slot)
        {
            var shades = ColourShades(colourId, slot);
            var pairs = new List<int>();
            // The roles map in order onto the colour's four shades: clothL takes shade 0, clothM
            // 1, clothS 2 and shadow 3. The result alternates the game source colour with the
            // scaled target, both packed as 0xRRGGBB.
            string[] roles = { "clothL", "clothM", "clothS", "shadow" };
            for (int r = 0; r < roles.Length; r++)
            {
                int[] src = s_roleSrc[roles[r]];
                for (int i = 0; i + 1 < src.Length; i += 2)
                {
                    float mul = src[i + 1] / 1000f;
                    var b = shades[r];
                    pairs.Add(src[i]);
                    pairs.Add(Mathf.Clamp(Mathf.RoundToInt(b.r * mul), 0, 255) << 16
                              | Mathf.Clamp(Mathf.RoundToInt(b.g * mul), 0, 255) << 8
                              | Mathf.Clamp(Mathf.RoundToInt(b.b * mul), 0, 255));
                }
            }
            return pairs.ToArray();
        }

        /// <summary>
        /// Player must stay at position 0: ColourShades treats index 0 as the slot colour and
        /// offsets each named colour from entry 16 by ci-1.
        /// </summary>
        static readonly string[] s_colourIds = { "Player", "Crimson", "Rust", "Ochre", "Gold", "Moss", "Forest", "Teal", "Sky", "Midnight", "Plum", "Rose", "Umber", "Ash", "Coal", "Bone", "Silver" };
        static readonly string[] s_colourNames = { "PLAYER COLOUR", "CRIMSON", "RUST", "OCHRE", "GOLD", "MOSS", "FOREST", "TEAL", "SKY", "MIDNIGHT", "PLUM", "ROSE", "UMBER", "ASH", "COAL", "BONE", "SILVER" };
        /// <summary>Four shades per colour: first the four player slots, then every named colour.</summary>
        static readonly int[] s_colourShades = {6258876, 4285346, 3428225, 2636378, 12209995, 9911100, 7679530, 5054751, 6402128, 4885564, 3763246, 2573857, 13217667, 12228700, 10453316, 8610624, 11160396, 8730684, 6629923, 4201758, 11565151, 9592898, 7552832, 5123875, 12167553, 10981723, 9076810, 6709307, 13484184, 12363376, 11375185, 8875840, 9150279, 6978100, 5134892, 3028249, 4296529, 3041850, 2116136, 1189142, 4104341, 2914673, 2119506, 1322797, 8692669, 6195371, 4944272, 3954284, 4083864, 2898546, 2042193, 1185579, 9651093, 7221360, 5120592, 2757675, 12881563, 11757433, 10309473, 7881038, 10775384, 8413228, 6303517, 3942427, 10987436, 9079440, 7566201, 5923415, 5656409, 3813180, 2301732, 1183507, 15130835, 13813936, 12760208, 11312239, 13948636, 11843784, 10133680, 8357272};
        /// <summary>
        /// Holds the same values as the first 16 entries of s_colourShades, so the player-colour
        /// marker and the Player choice produce the same colours.
        /// </summary>
        static readonly int[] s_slotShades = {6258876, 4285346, 3428225, 2636378, 12209995, 9911100, 7679530, 5054751, 6402128, 4885564, 3763246, 2573857, 13217667, 12228700, 10453316, 8610624};  // player colour per slot
        /// <summary>
        /// Four values per slot, read as Block(s_slotBg, slot, 4) for marker kind 6.
        /// </summary>
        static readonly int[] s_slotBg = {856343, 1449512, 1976116, 2503492, 1510670, 2625303, 3415584, 4466211, 923405, 1648662, 2176030, 2769958, 1512461, 2630166, 3419419, 4079660};      // portrait background per slot
        /// <summary>
        /// Two blocks of four, silver first and then gold, chosen by tier in MarkerPalette.
        /// </summary>
        static readonly int[] s_tierShades = {4869208, 10396338, 14672878, 16777207, 6178328, 11043898, 14205038, 16774360};  // silver, gold
        static readonly string[] s_skinIds = { "Tan", "Pale", "Fair", "Olive", "Bronze", "Brown", "Deep", "Ashen" };
        static readonly string[] s_skinNames = { "TAN", "PALE", "FAIR", "OLIVE", "BRONZE", "BROWN", "DEEP", "ASHEN" };

        /// <summary>
        /// Six shades per skin option, in s_skinIds order; Block reads skin i from entry i*6.
        /// </summary>
        static readonly int[] s_skinShades = {14331780, 13082734, 10054723, 6247483, 10380611, 14856080, 15585461, 14860200, 13741456, 12881773, 13738378, 15847612, 15122589, 14200460, 12685165, 11036991, 12681060, 15515304, 12821871, 11571806, 8351313, 5001264, 8479299, 13411447, 12746830, 11561040, 8079180, 5254945, 7814980, 13334872, 10904373, 9068608, 6567996, 4336159, 6434595, 11884348, 7421979, 6172445, 4533539, 2957334, 4400672, 8072997, 11975347, 10791071, 8687743, 6185303, 8486778, 12633020};
        /// <summary>
        /// Game flesh colours replaced in the world look. They pair by position with
        /// s_gameSkinShade.
        /// </summary>
        static readonly int[] s_gameSkinFrom = { 13081710, 11957328 };
        static readonly int[] s_gameSkinShade = { 1, 2 };
        static readonly string[] s_hairIds = { "Brown", "Black", "Blond", "Auburn", "Ginger", "White", "Grey", "Raven" };
        static readonly string[] s_hairNames = { "BROWN", "BLACK", "BLOND", "AUBURN", "GINGER", "WHITE", "GREY", "RAVEN" };

        /// <summary>
        /// Three shades per hair option, in s_hairIds order. The world look uses only the first of
        /// the three.
        /// </summary>
        static readonly int[] s_hairShades = {9334336, 7233592, 4730651, 3811900, 3090988, 1973024, 13613178, 12955249, 12163420, 8671263, 6958880, 4334363, 11961695, 10975320, 8806979, 14999768, 14736597, 14341581, 9210508, 8355195, 6776172, 2895696, 2567489, 1645865};
        /// <summary>
        /// The game art's hair source colour, which s_roleSrc maps at full brightness.
        /// </summary>
        const int GameHairFrom = 7559992;

        /// <summary>
        /// Outfit ids, names, card texts and s_outfitRoles are parallel arrays read by the same
        /// index, so they must keep the same length and order.
        /// </summary>
        static readonly string[] s_outfitIds = { "Tunic", "Robe", "Jerkin", "Tabard", "Leathers", "Cloak", "Mail" };
        static readonly string[] s_outfitNames = { "TUNIC", "ROBE", "JERKIN", "TABARD", "LEATHERS", "CLOAK", "MAIL" };
        static readonly string[] s_outfitText = { "Main colour clothes, a trim colour vest", "One long robe in the main colour", "Leather sleeves, a main colour jerkin", "Mail sleeves under a main colour tabard", "Leather armour over a trim colour shirt", "A main colour cloak over dark clothes", "A mail shirt with main colour sleeves" };
        static readonly string[] s_headIds = { "Bare", "Long", "Topknot", "Mohawk", "Shaved", "Hood", "Helm", "Horned", "WideHat", "Cap", "Wizard", "Bandana", "Circlet" };
        static readonly string[] s_headNames = { "SHORT HAIR", "LONG HAIR", "TOPKNOT", "MOHAWK", "SHAVED", "HOOD", "IRON HELM", "HORNED HELM", "WIDE HAT", "FEATHER CAP", "POINTED HAT", "BANDANA", "CIRCLET" };
        static readonly string[] s_faceIds = { "Plain", "Soft", "Beard", "Moustache", "Scar", "Eyepatch", "Paint", "Specs", "Mask" };
        static readonly string[] s_faceNames = { "PLAIN", "SOFT", "BEARD", "MOUSTACHE", "SCARRED", "EYEPATCH", "WAR PAINT", "SPECTACLES", "MASKED" };
        /// <summary>
        /// The head options that have their own gear sheet. Bare is not listed, so GearSheets
        /// returns no head sheet for it.
        /// </summary>
        static readonly string[] s_headGear = { "Long", "Topknot", "Mohawk", "Shaved", "Hood", "Helm", "Horned", "WideHat", "Cap", "Wizard", "Bandana", "Circlet" };
        /// <summary>
        /// Face options with a gear sheet; Plain and Soft have none.
        /// </summary>
        static readonly string[] s_faceGear = { "Beard", "Moustache", "Scar", "Eyepatch", "Paint", "Specs", "Mask" };
        /// <summary>
        /// The weapon families that SelfCheck requires a portrait layer for.
        /// </summary>
        static readonly string[] s_families = { "Sword", "Greatsword", "Axe", "Club", "Dagger", "Spear", "Staff", "Bow", "Crossbow", "Sling", "Knives" };
        /// <summary>
        /// Bottom-to-top draw order of the portrait layers; each later layer overwrites the pixels
        /// of earlier ones. Names without a case in ComposePortrait, such as Bg and Tier, are drawn
        /// under their own names.
        /// </summary>
        static readonly string[] s_layerOrder = { "Bg", "Weapon", PartOutfit, PartFace, "FacePiece", PartHead, "Glint", "Spell", "Tier", "TierCrest" };

        /// <summary>
        /// Fixed four-shade blocks that outfit roles coded l, s and d draw from.
        /// </summary>
        static readonly int[] s_leather = {9068606, 7227952, 5519398, 3811358};
        static readonly int[] s_steel = {11580092, 8158858, 6053480, 3947590};
        static readonly int[] s_dark = {4866632, 3814456, 2893868, 2104352};
        /// <summary>
        /// One role string per outfit, in s_outfitIds order, parsed by BodySwaps.
        /// </summary>
        static readonly string[] s_outfitRoles = {
            "clothL:m:0 clothM:m:1 clothS:m:2 shadow:m:3 vestM:t:1 vestL:t:0",
            "clothL:m:0 clothM:m:1 clothS:m:2 shadow:m:3 vestM:m:1 vestL:m:0",
            "clothL:l:0 clothM:l:1 clothS:l:2 shadow:l:3 vestM:m:1 vestL:m:0",
            "clothL:s:0 clothM:s:1 clothS:s:2 shadow:s:3 vestM:m:1 vestL:m:0",
            "clothL:l:0 clothM:l:1 clothS:l:2 shadow:l:3 vestM:t:1 vestL:t:0",
            "clothL:d:0 clothM:d:1 clothS:m:2 shadow:m:3 vestM:m:1 vestL:m:0",
            "clothL:m:0 clothM:m:1 clothS:m:2 shadow:m:3 vestM:s:1 vestL:s:0"};
        /// <summary>Per role: pairs of a game source colour and its brightness in thousandths.</summary>
        static readonly Dictionary<string, int[]> s_roleSrc = new Dictionary<string, int[]> {
            {"clothL", new[]{13323307,1000, 13061422,997, 13126708,1001}},
            {"clothM", new[]{11294765,1000, 10835766,984, 10766119,880, 10895658,880, 10438704,880}},
            {"clothS", new[]{9389355,1000, 8865076,984, 9191462,950, 8469036,880, 8993314,895, 7422510,882}},
            {"trim", new[]{8729893,1000, 8140079,979, 8074544,976, 6831155,960, 9518628,1117, 10367786,1091}},
            {"shadow", new[]{5187629,1000, 5253164,1004, 5909035,1082, 4401206,950, 4007977,888}},
            {"vestM", new[]{8475192,1000, 8343353,976, 7819328,965, 7753537,956, 8734275,950, 6308916,880, 8865331,937}},
            {"vestL", new[]{8934472,1000, 9066055,1017, 8541774,1000, 9984584,1085, 8344655,980}},
            {"hair",  new[]{GameHairFrom,1000}},
        };
        #endregion


        #region portraits

        /// <summary>The chooser icons, one per option, cached by anim name.</summary>
        static readonly Dictionary<string, exSpriteAnimClip> s_icons = new Dictionary<string, exSpriteAnimClip>();
        /// <summary>
        /// Misses are cached as null too, so an anim missing from the sheet is looked up only once
        /// per name.
        /// </summary>
        static exSpriteAnimClip IconClip(string anim)
        {
            exSpriteAnimClip c;
            if (s_icons.TryGetValue(anim, out c)) return c;
            c = null;
            var sh = SpriteSheets.Get("HcIcons");
            if (sh != null && sh.Has(anim)) c = new ClipBuilder(sh, anim, "ModHcIcon_" + anim).Loop().Build();
            s_icons[anim] = c;
            return c;
        }

        /// <summary>Portrait cache size: past the maximum it is trimmed back toward the keep count.</summary>
        const int PortraitCacheMax = 48, PortraitCacheKeep = 40;
        /// <summary>Recently used portrait keys per player slot (most recent last).</summary>
        static readonly List<string>[] s_recent = { new List<string>(), new List<string>(), new List<string>(), new List<string>() };
        /// <summary>
        /// Each slot remembers its four most recent portrait keys, and eviction spares those keys.
        /// </summary>
        const int RecentPerSlot = 4;
        /// <summary>
        /// A monotonic counter stamped on each use; a smaller stamp means less recently used.
        /// </summary>
        static long s_portraitTick;
        /// <summary>
        /// Gives every built clip and composed sheet a unique name.
        /// </summary>
        static int s_portraitSerial;
        static int s_sweepAt = PortraitCacheMax;
        /// <summary>
        /// Reads exSpriteAnimation's private nameToState map. Its keys are the names of the clips
        /// an animation holds, and eviction spares those clips.
        /// </summary>
        static readonly AccessTools.FieldRef<exSpriteAnimation, Dictionary<string, exSpriteAnimState>> s_states =
            AccessTools.FieldRefAccess<exSpriteAnimation, Dictionary<string, exSpriteAnimState>>("nameToState");

        /// <summary>
        /// Keeps the composed sheet so that eviction can reach and destroy its atlas, texture and
        /// material.
        /// </summary>
        sealed class PortraitEntry { public SpriteSheet sheet; public exSpriteAnimClip clip; public long used; }

        /// <summary>The portrait clip of your picks; shared by every card that shows the combination.</summary>
        public static exSpriteAnimClip PortraitClip(int playerId, SlotTier tier)
        {
            // Loads or creates the player's stored choice for the tier, then uses the shared cache
            // below.
            return PortraitClip(Get(playerId, tier), playerId, tier);
        }
        /// <summary>
        /// The key adds the weapon family, a '*' for a magic weapon and a '+' when a spell is
        /// present, because each of these changes the drawn layers. Example: slot 1, Gold, with BOW
        /// and a spell gives "1|Gold|&lt;Key&gt;|Bow+".
        /// </summary>
        static string PortraitKey(Choice c, int slot, SlotTier tier)
        {
            var w = WeaponOf(c); var s = SpellOf(c, tier);
            return slot + "|" + tier + "|" + c.Key + "|" + w.family + (w.magic ? "*" : "") + (s.id != "" ? "+" : "");
        }
        /// <summary>The portrait clip of a look, built once and cached by its key.</summary>
        public static exSpriteAnimClip PortraitClip(Choice c, int playerId, SlotTier tier)
        {
            if (c == null) return null;
            // A None tier is drawn as silver.
            if (tier == SlotTier.None) tier = SlotTier.Silver;
            int slot = HeroLooks.SlotOfId(playerId);
            string key = PortraitKey(c, slot, tier);
            // The slot is clamped to 0..3 so it can index the four recent lists.
            var recent = s_recent[Mathf.Clamp(slot, 0, 3)];
            recent.Remove(key); recent.Add(key);                 // most recent last
            while (recent.Count > RecentPerSlot) recent.RemoveAt(0);
            PortraitEntry e;
            // An entry whose clip is null is rebuilt rather than returned.
            if (s_portraits.TryGetValue(key, out e) && e.clip != null)
            {
                e.used = ++s_portraitTick;
                return e.clip;
            }
            try
            {
                var w = WeaponOf(c); var s = SpellOf(c, tier);
                var sh = ComposePortrait(c, slot, tier, w.family, w.id != "" && w.magic, s.id != "");
                if (sh == null) return null;
                // The serial number keeps clip names unique. Eviction depends on that to recognise
                // clips an animation still holds.
                var clip = new ClipBuilder(sh, "Idle", "ModHcPortrait_" + (s_portraitSerial++)).Loop().Build();
                s_portraits[key] = new PortraitEntry { sheet = sh, clip = clip, used = ++s_portraitTick };
                // Eviction runs only after an insert takes the cache past 48 entries.
                if (s_portraits.Count > PortraitCacheMax) EvictPortraits();
                return clip;
            }
            catch (Exception ex) { Plugin.Log.LogWarning("HeroCustom: portrait failed: " + ex); return null; }
        }
        /// <summary>Trims the portrait cache to PortraitCacheKeep, least recently used first. The
        /// players' stored looks, each slot's recent looks and clips an animation still holds are
        /// kept; a dropped look's atlas, texture and material are destroyed.</summary>
        static void EvictPortraits()
        {
            // The protected keys are each slot's recent looks plus the stored silver and gold
            // looks of player ids 0 to 3.
            var keep = new HashSet<string>();
            foreach (var r in s_recent) keep.UnionWith(r);
            for (int pid = 0; pid < 4; pid++)
                foreach (var t in new[] { SlotTier.Silver, SlotTier.Gold })
                    keep.Add(PortraitKey(Get(pid, t), HeroLooks.SlotOfId(pid), t));
            var playing = new HashSet<string>();
            // Scans every live exSpriteAnimation so that a clip one of them still holds is not
            // destroyed while in use.
            foreach (var an in Object.FindObjectsOfType<exSpriteAnimation>())
            {
                var states = s_states(an);
                if (states != null) playing.UnionWith(states.Keys);
            }
            var byAge = new List<KeyValuePair<string, PortraitEntry>>(s_portraits);
            // Sorted oldest first, so trimming removes the least recently used looks first.
            byAge.Sort((a, b) => a.Value.used.CompareTo(b.Value.used));
            foreach (var kv in byAge)
            {
                // Stops once the count is back at 40. When protected entries make up more than
                // that, the cache stays above 40.
                if (s_portraits.Count <= PortraitCacheKeep) break;
                if (keep.Contains(kv.Key) || (kv.Value.clip != null && playing.Contains(kv.Value.clip.name))) continue;
                s_portraits.Remove(kv.Key);
                // Removing the entry releases the clip. The atlas, texture and material are
                // destroyed explicitly because Unity objects created at run time are not freed by
                // garbage collection.
                var atlas = kv.Value.sheet != null ? kv.Value.sheet.atlas : null;
                if (atlas == null) continue;
                Object.Destroy(atlas.material);
                Object.Destroy(atlas.texture);
                Object.Destroy(atlas);
            }
        }
        /// <summary>Whether the clip's first-frame atlas, its texture and its material are still alive.</summary>
        static bool ClipAlive(exSpriteAnimClip c)
        {
            // Relies on Unity's overloaded null test, so destroyed objects count as dead.
            // SelfCheck uses this to detect stored clips broken by eviction.
            if (c == null || c.frameInfos == null || c.frameInfos.Count == 0) return false;
            var atlas = c.frameInfos[0].atlas;
            return atlas != null && atlas.texture != null && atlas.material != null;
        }

        /// <summary>Composite one look into a single sheet the game's hero panel animates frame by frame
        /// like any hero portrait (layers, marker colours and the weapon, glint, spell and crest choices).</summary>
        static SpriteSheet ComposePortrait(Choice c, int slot, SlotTier tier, string family, bool magic, bool spell)
        {
            // Returns null when the layer sheet or its atlas is not loaded. PortraitClip then
            // returns null as well, without caching anything.
            var layers = SpriteSheets.Get("HcPortrait");
            if (layers == null || layers.atlas == null) return null;
            // The layer texture's pixels are read once and reused by every later composition.
            if (s_layerPx == null)
            {
                var at = layers.atlas.texture;
                s_layerPx = at.GetPixels32();
                s_layerW = at.width; s_layerH = at.height;
            }
            var pal = MarkerPalette(c, slot, tier);
            // The Soft face swaps the outfit layer for its OutfitF_ variant.
            bool soft = c.Id(PartFace) == "Soft";
            var anims = new List<string>();
            foreach (var nm in s_layerOrder)
            {
                switch (nm)
                {
                    // A null family, as on the god's-weapon entry, means no weapon layer. The
                    // glint layer is drawn only when there is a weapon and it is magic.
                    case "Weapon": if (string.IsNullOrEmpty(family)) continue; anims.Add("Weapon_" + family); break;
                    case PartOutfit: anims.Add((soft ? "OutfitF_" : "Outfit_") + c.Id(PartOutfit)); break;
                    case PartFace: anims.Add("Face_" + c.Id(PartFace)); break;
                    case "FacePiece": anims.Add("FacePiece_" + c.Id(PartFace)); break;
                    case PartHead: anims.Add("Head_" + c.Id(PartHead)); break;
                    case "Glint": if (!magic || string.IsNullOrEmpty(family)) continue; anims.Add("Glint"); break;
                    case "Spell": if (!spell) continue; anims.Add("Spell"); break;
                    case "TierCrest": if (tier != SlotTier.Gold) continue; anims.Add("TierCrest"); break;
                    default: anims.Add(nm); break;
                }
            }
            var px = new Color32[128 * 32];  // the composed 128x32 sheet starts transparent
            int lc = layers.manifest.cols;
            foreach (var name in anims)
            {
                var a = layers.Anim(name);
                if (a == null || a.frames == null) continue;
                // Each layer contributes up to four frames, placed in consecutive 29-pixel
                // columns. A layer with a single frame appears only in frame 0.
                for (int i = 0; i < 4 && i < a.frames.Length; i++)
                {
                    // cell is the layer's grid index. With lc = 4, cell 5 is column 1 of row 1, so
                    // its top-left corner lies at (29, 24) counted from the top.
                    int cell = a.frames[i], lx = (cell % lc) * PW, ly = (cell / lc) * PH;
                    for (int y = 0; y < PH; y++)
                    {
                        int srcRow = s_layerH - 1 - (ly + y);     // texture rows run bottom-up
                        int dstRow = 31 - y;                      // the cells sit at the top of the 32-row sheet
                        if (srcRow < 0) continue;
                        for (int x = 0; x < PW; x++)
                        {
                            var p = s_layerPx[srcRow * s_layerW + lx + x];
                            // Transparent source pixels let the layer below show through; every
                            // pixel drawn is made opaque.
                            if (p.a == 0) continue;
                            var out8 = Recolour(p, pal); out8.a = 255;
                            px[dstRow * 128 + i * PW + x] = out8;
                        }
                    }
                }
            }
            // Four 29x24 frames sit side by side in the 128x32 sheet, leaving the last 12 columns
            // and the bottom 8 rows transparent.
            var m = new SheetManifest { cellW = PW, cellH = PH, cols = 4,
                anims = new[] { new SheetAnim { name = "Idle", frames = new[] { 0, 1, 2, 3 }, durations = s_durs } } };
            var sheet = MakeSheet("HcPortrait_" + slot + "_" + tier + "_" + s_portraitSerial, px, 128, 32, m);
            ModMark.MarkArt(sheet.atlas);
            return sheet;
        }
        /// <summary>
        /// The cell size shared by the layer sheet and the composed portrait.
        /// </summary>
        const int PW = 29, PH = 24;
        static Color32[] s_layerPx;
        static int s_layerW, s_layerH;
        /// <summary>
        /// Seconds per Idle frame, 0.74 s per loop.
        /// </summary>
        static readonly float[] s_durs = { 0.2f, 0.18f, 0.2f, 0.16f };
        /// <summary>
        /// Portraits keyed by PortraitKey and bounded by EvictPortraits.
        /// </summary>
        static readonly Dictionary<string, PortraitEntry> s_portraits = new Dictionary<string, PortraitEntry>();

        /// <summary>Recoloured gear sheets: one per (gear, marker palette); identical look choices
        /// share one sheet instance.</summary>
        static readonly Dictionary<string, SpriteSheet> s_gearCache = new Dictionary<string, SpriteSheet>();
        /// <summary>
        /// Only head and face options listed as gear get a sheet; the others stay null. The cache
        /// key holds the slot, the tier and the four colour ids, which are exactly the inputs to
        /// the marker palette, so looks that differ only in other parts share one sheet.
        /// </summary>
        public static void GearSheets(PlayerData pd, SlotTier tier, out SpriteSheet head, out SpriteSheet face)
        {
            head = face = null;
            if (pd == null) return;
            var c = Get(pd.Id, tier); int slot = HeroLooks.SlotOf(pd);
            string hOpt = c.Id(PartHead), fOpt = c.Id(PartFace);
            var pal = MarkerPalette(c, slot, tier);
            string ck = "|" + slot + "|" + ((int)tier) + "|" + c.Id(PartColour) + "," + c.Id(PartTrim) + "," + c.Id(PartSkin) + "," + c.Id(PartHair);
            if (Array.IndexOf(s_headGear, hOpt) >= 0) head = Recoloured("HcHead_" + hOpt, ck, pal);
            if (Array.IndexOf(s_faceGear, fOpt) >= 0) face = Recoloured("HcFace_" + fOpt, ck, pal);
        }
        /// <summary>
        /// Recolours each visible pixel of the source sheet and builds a new sheet with the
        /// source's manifest. On failure, null is cached under the key, so the same combination is
        /// not tried again.
        /// </summary>
        static SpriteSheet Recoloured(string sid, string ckey, Color32[][] pal)
        {
            string key = sid + ckey;
            SpriteSheet sh;
            if (s_gearCache.TryGetValue(key, out sh)) return sh;
            sh = null;
            try
            {
                var s = SpriteSheets.Get(sid);
                if (s != null && s.atlas != null)
                {
                    var at = s.atlas.texture;
                    var px = at.GetPixels32();
                    for (int i = 0; i < px.Length; i++)
                        if (px[i].a > 0) px[i] = Recolour(px[i], pal);
                    sh = MakeSheet("Mod_" + key, px, at.width, at.height, s.manifest);
                }
            }
            catch (Exception ex) { Plugin.Log.LogWarning("HeroCustom: gear " + sid + " recolour failed: " + ex.Message); }
            if (s_gearCache.Count > 256) s_gearCache.Clear();  // safety valve
            s_gearCache[key] = sh;
            return sh;
        }
        /// <summary>
        /// Builds a point-filtered texture, one atlas element per grid cell in left-to-right,
        /// top-to-bottom order, and a material made from the template. For the 128x32 portrait with
        /// 29x24 cells, n = 4 x 1 = 4. Element 2 gets x = 58 and a bottom-up y of (32-0-24)/32 =
        /// 0.25.
        /// </summary>
        static SpriteSheet MakeSheet(string id, Color32[] px, int w, int h, SheetManifest m)
        {
            var tex = new Texture2D(w, h, TextureFormat.ARGB32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, name = id };
            tex.SetPixels32(px); tex.Apply();
            SpriteSheets.Keep(tex);
            int n = (w / m.cellW) * (h / m.cellH);
            var els = new exAtlas.Element[n];
            for (int i = 0; i < n; i++)
            {
                // grid is left->right, top->bottom; atlas coords are bottom-up
                int col = i % m.cols, row = i / m.cols;
                int x = col * m.cellW, y = row * m.cellH;
                els[i] = new exAtlas.Element
                {
                    name = id + "_" + i, originalWidth = m.cellW, originalHeight = m.cellH,
                    trimRect = new Rect(0, 0, m.cellW, m.cellH),
                    coords = new Rect((float)x / w, (float)(h - y - m.cellH) / h, (float)m.cellW / w, (float)m.cellH / h),
                    rotated = false
                };
            }
            var at = ScriptableObject.CreateInstance<exAtlas>(); at.name = "ModAtlas_" + id; at.texture = tex; at.elements = els;
            var mat = new Material(SpriteSheets.TemplateMaterial) { name = "ModMat_" + id, mainTexture = tex };
            at.material = mat;
            SpriteSheets.Keep(at); SpriteSheets.Keep(mat);
            return new SpriteSheet(id, at, m);
        }

        #endregion
        #region self check (-simulate QA)

        /// <summary>
        /// Reports each problem through bad and keeps checking. It checks that the custom heroes
        /// come last, that official origins have slot art and colour tables, and that options have
        /// icons and portrait layers. It checks that picks are loaded, cost something, have no
        /// positive stats and have clean text, and that mod picks have table debuffs. It then
        /// pushes 60 new looks through the portrait cache and checks that the stored clips survive,
        /// and finally checks that a Choice key survives Parse.
        /// </summary>
        public static void SelfCheck(Action<string> bad)
        {
            // The last two heroes are the silver and gold custom slots.
            var all = HeroClasses.All;
            // Needs at least three origins, with silver second to last and gold last.
            if (all.Count < 3
                || all[all.Count - 2].tier != SlotTier.Silver || all[all.Count - 1].tier != SlotTier.Gold)
                bad("hero origins: silver and gold custom heroes are not the last two entries");
            // Every official origin needs its per-slot portrait and gear sheets and player colour tables.
            foreach (var o in HeroClasses.All)
            {
                // Custom-tier origins are skipped; only official ones need per-slot art.
                if (o.tier != SlotTier.None) continue;
                for (int p = 1; p <= 4; p++)
                {
                    var sh = SpriteSheets.Get(o.portraitArt + "_P" + p);
                    if (sh == null || !sh.Has("Idle")) bad("origin " + o.id + ": slot portrait " + o.portraitArt + "_P" + p + " missing");
                    if (!string.IsNullOrEmpty(o.gearArt) && SpriteSheets.Get(o.gearArt + "_P" + p) == null)
                        bad("origin " + o.id + ": slot gear " + o.gearArt + "_P" + p + " missing");
                }
                int miss = 0;
                // Wanderer is exempt from the per-slot colour tables.
                for (int p = 0; p < 4; p++) if (o.id != "Wanderer" && !HeroLooks.HasSlotTable(o.id, p)) miss++;
                if (miss > 0) bad("origin " + o.id + ": " + miss + " player slot colour table(s) missing (run tools/sprites/hero_looks.py)");
            }
            var ports = SpriteSheets.Get("HcPortrait");
            if (ports == null) bad("custom hero: HcPortrait layers missing");
            var icons = SpriteSheets.Get("HcIcons");
            if (icons == null) bad("custom hero: HcIcons missing");
            // Outfit, face, face-piece and head layers are named per option and checked in the
            // option loop below. Weapon layers are checked per family.
            foreach (var nm in s_layerOrder)
                if (ports != null && nm != "Weapon" && nm != PartOutfit && nm != PartFace && nm != "FacePiece" && nm != PartHead && !ports.Has(nm)) bad("custom hero: portrait layer " + nm + " missing");
            foreach (var p in Parts)
                foreach (var o in p.options)
                {
                    if (icons != null)
                    {
                        // Per-slot icons are checked at the first and fourth slot only.
                        bool ok = o.perSlot
                            ? icons.Has(o.icon + "_P1") && icons.Has(o.icon + "_P4")
                            : icons.Has(o.icon);
                        if (!ok) bad("custom hero: no icon for " + p.id + " " + o.id);
                    }
                    if (ports != null)
                    {
                        if (p.id == PartOutfit) { if (!ports.Has("Outfit_" + o.id) || !ports.Has("OutfitF_" + o.id)) bad("custom hero: no outfit layer " + o.id); }
                        if (p.id == PartHead && !ports.Has("Head_" + o.id)) bad("custom hero: no head layer " + o.id);
                        if (p.id == PartFace) { if (!ports.Has("Face_" + o.id) || !ports.Has("FacePiece_" + o.id)) bad("custom hero: no face layer " + o.id); }
                    }
                }
            foreach (var gc in s_headGear) if (SpriteSheets.Get("HcHead_" + gc) == null) bad("custom hero: head gear sheet HcHead_" + gc + " missing");
            foreach (var gc in s_faceGear) if (SpriteSheets.Get("HcFace_" + gc) == null) bad("custom hero: face gear sheet HcFace_" + gc + " missing");
            foreach (var f in s_families) if (ports != null && !ports.Has("Weapon_" + f)) bad("custom hero: no portrait weapon " + f);
            // Custom slot hero art
            foreach (var id in new[] { "HeroCustomSilver", "HeroCustomGold" })
                if (SpriteSheets.Get(id) == null || !SpriteSheets.Get(id).Has("Idle"))
                    bad("custom hero: slot portrait " + id + " missing");
            int unloaded = 0;
            foreach (var items in new[] { Weapons, Spells })
                foreach (var p in items)
                {
                    // Each unloaded pick is logged by id, and the total is reported once after the
                    // loop.
                    if (!p.Available) { unloaded++; Plugin.Log.LogWarning("HeroCustom: pick not loaded: " + p.id); }
                    if (p.debuff.vit > 0 || p.debuff.str > 0 || p.debuff.dex > 0) bad("custom hero: " + p.id + " has a positive debuff");
                    if (p.id != "" && p.debuff.IsEmpty) bad("custom hero: " + p.id + " costs nothing");
                    foreach (var tx in new[] { p.name, p.text, p.DebuffText })
                        if (tx != null && tx.IndexOfAny(new[] { '%', '{', '}', '|', '~', '[' }) >= 0)
                            bad("custom hero: text of " + p.id + " has a special character: " + tx);
                }
            if (unloaded > 0) bad("custom hero: " + unloaded + " weapon/spell pick(s) not loaded (see log)");
            foreach (var def in WeaponPack.Defs)
                if (!s_modWeapons.ContainsKey(def.id)) bad("custom hero: mod weapon " + def.id + " has no debuff entry (uses the cost rule)");
            foreach (var key in ItemPack.Built.Keys)
                if (key.StartsWith("Spell", StringComparison.Ordinal) && !s_modSpells.ContainsKey(key))
                    bad("custom hero: mod spell " + key + " has no debuff entry (uses the cost rule)");
            // The stored portrait clips must survive a burst of new looks going through the cache.
            try
            {
                // The stored clips are captured first. The burst that follows forces evictions,
                // and afterwards each captured clip must still have its atlas, texture and
                // material.
                var clips = new List<exSpriteAnimClip>();
                for (int o = 0; o < 4; o++)
                    foreach (var t in new[] { SlotTier.Silver, SlotTier.Gold })
                        clips.Add(PortraitClip(o, t));
                var c = Default();
                for (int i = 0; i < 60; i++)
                {
                    // The colour steps every iteration and the head every 17th, which keeps
                    // producing new keys, while player ids and tiers alternate.
                    c.Step(PartColour, 1);
                    if (i % 17 == 16) c.Step(PartHead, 1);
                    PortraitClip(c, i % 4, ((i & 1) == 0) ? SlotTier.Silver : SlotTier.Gold);
                }
                int dead = 0;
                foreach (var cl in clips) if (!ClipAlive(cl)) dead++;
                if (dead > 0) bad("custom hero: " + dead + " stored portrait clip(s) destroyed by the portrait cache");
                if (s_portraits.Count > 64) bad("custom hero: portrait cache grew to " + s_portraits.Count + " looks");
            }
            catch (Exception ex) { bad("custom hero: portrait cache check crashed: " + ex.Message); }
            // Save/load survival and validity
            var cc = Default(); cc.Step(PartHead, 3); cc.weapon = "WeaponBow"; cc.spell = "SpellHyperdash";
            // A non-default head plus a weapon and a spell must give back the same key after
            // Parse.
            if (Choice.Parse(cc.Key).Key != cc.Key) bad("custom hero: choice does not survive a save / load round trip");
        }

        #endregion
    }
}
