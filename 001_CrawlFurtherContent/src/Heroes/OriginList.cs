/*
 * Defines the hero origin table and patches the deity-select menu so that a player picks an origin
 * there instead of going through the stock selection. Register hands each entry to HeroClasses.
 * The OnSelect prefix then takes one of three paths: it finishes a non-bronze slot selection
 * through GodSlots when Bypass is set, gives bots a random origin, or opens an OriginPicker
 * component on the menu. The Update prefix stops the menu's own Update while that picker or the
 * slot editor is open, and otherwise lets GodSlots decide. Both prefixes log any exception and let
 * the stock method run.
 */
using CrawlFurther.Content.Gods;
using CrawlFurther.Gods;
using CrawlFurther.Heroes;
using CrawlFurther.Util;
using HarmonyLib;
using System;
using UnityEngine;

namespace CrawlFurther.Content.Heroes
{
    public static class OriginList
    {
        /// <summary>
        /// Register passes the entries to HeroClasses in array order. Only Wanderer has isVanilla
        /// set, and only the last two entries set a tier. Stat fields hold signed offsets: Gambler,
        /// for example, has vitality -2, strength -1 and gold 15.
        /// </summary>
        public static readonly OriginDef[] All = new OriginDef[]
        {
            new OriginDef { id = "Wanderer", name = "WANDERER", portraitArt = "HeroWanderer",
                isVanilla = true, summary = "The standard hero, no changes", flavour = "An ordinary hero\non the long way down." },
            new OriginDef { id = "Sellsword", name = "SELLSWORD", portraitArt = "HeroSellsword", gearArt = "GearSellsword",
                vitality = 1, strength = -1, dexterity = -1, powerups = new[] { "SpellTribalShield" },
                summary = "Shield spell, more VIT, less STR and DEX", flavour = "Paid in advance.\nRefunds are not offered." },
            new OriginDef { id = "Huntress", name = "HUNTRESS", portraitArt = "HeroHuntress", gearArt = "GearHuntress",
                weapon = "WeaponBowStarting", vitality = -2, strength = -2,
                summary = "Bow, less VIT and STR", flavour = "She stays out of reach\nand shoots from there." },
            new OriginDef { id = "Hexblade", name = "HEXBLADE", portraitArt = "HeroHexblade", gearArt = "GearHexblade",
                weapon = "WeaponMagicStaff", strength = -2, vitality = -3,
                modifiers = new[] { Mod(PlayerModifier.eType.SPELL_CAST_SPEED, 0.9f) },
                summary = "Staff, faster spells, less VIT and STR", flavour = "Her spells come fast.\nHer body pays for them." },
            new OriginDef { id = "Flagellant", name = "FLAGELLANT", portraitArt = "HeroFlagellant", gearArt = "GearFlagellant",
                weapon = "WeaponClubStarting", vitality = -3, powerups = new[] { "ArtifactBleedWhenHit", "PowerupLowHealth2xDamage" },
                summary = "Club, less VIT, bleeds, hits harder when low", flavour = "He bleeds on purpose\nand hits harder for it." },
            new OriginDef { id = "Pilgrim", name = "PILGRIM", portraitArt = "HeroPilgrim", gearArt = "GearPilgrim",
                vitality = 1, strength = -1, dexterity = -1, powerups = new[] { "PowerupPentagramHealing" },
                summary = "More VIT, less STR and DEX, pentagrams heal", flavour = "A long road, a short prayer,\nand a hat for the rain." },
            new OriginDef { id = "Gambler", name = "GAMBLER", portraitArt = "HeroGambler", gearArt = "GearGambler",
                weapon = "WeaponSlingStarting", vitality = -2, strength = -1, gold = 15, powerups = new[] { "ArtifactLuckyClaw" },
                summary = "Sling, less VIT and STR, extra gold, cheap shops", flavour = "Starts with more gold\nand haggles at every shop." },
            new OriginDef { id = "Reaver", name = "REAVER", portraitArt = "HeroReaver", gearArt = "GearReaver",
                weapon = "WeaponBattleAxe", vitality = -2, dexterity = -3,
                summary = "Battle axe, less VIT and DEX", flavour = "A heavy axe and no patience\nfor footwork." },
            new OriginDef { id = "Cutpurse", name = "CUTPURSE", portraitArt = "HeroCutpurse", gearArt = "GearCutpurse",
                weapon = "WeaponStartingThievingKnife", dexterity = 1, vitality = -2, strength = -1,
                summary = "Knife, more DEX, less VIT and STR", flavour = "Light fingers, quick feet,\nand a very dull knife." },
            new OriginDef { id = "Arbalist", name = "ARBALIST", portraitArt = "HeroArbalist", gearArt = "GearArbalist",
                weapon = "WeaponCrossbow", vitality = -3, strength = -2,
                summary = "Crossbow, less VIT and STR", flavour = "One bolt, one bounty.\nReloading is the hard part." },
            new OriginDef { id = "Scholar", name = "SCHOLAR", portraitArt = "HeroScholar", gearArt = "GearScholar",
                vitality = -2, strength = -1, powerups = new[] { "ArtifactSpellbookFireball" },
                summary = "Book of Flame, less VIT and STR", flavour = "Her book floats beside her\nand does the fighting." },
            new OriginDef { tier = SlotTier.Silver, id = "CustomSilver", name = "SILVER HERO",
                portraitArt = "HeroCustomSilver",
                summary = "Your own hero: any look, any one weapon", flavour = "Made to order,\nfrom hat to boots." },
            new OriginDef { tier = SlotTier.Gold, id = "CustomGold", name = "GOLD HERO",
                portraitArt = "HeroCustomGold",
                summary = "Your own hero: any look, a weapon and a spell", flavour = "Made to order,\nwith a spell up the sleeve." },
        };

        /// <summary>
        /// Builds a MULTIPLY modifier at priority 0, so the value 0.9 scales the chosen stat to 90
        /// percent of its value.
        /// </summary>
        private static PlayerModifier Mod(PlayerModifier.eType t, float v) =>
            new PlayerModifier { m_modify = t, m_type = ValueModifier.eModifierType.MULTIPLY, m_value = v, m_priority = 0f };

        /// <summary>
        /// Needs to run before HeroClasses.RegularCount or Chosen are used by the deity prefix
        /// below.
        /// </summary>
        public static void Register()
        {
            foreach (var h in All)
                HeroClasses.Register(h);
        }
    }

    [HarmonyPatch(typeof(MenuDeitySelectPlayer), "OnSelect")]
    internal static class Patch_DeityOnSelect
    {
        /// <summary>
        /// Set outside this class. When it is true, the prefix either completes a non-bronze
        /// selection itself or hands control straight to the stock OnSelect, skipping the picker.
        /// </summary>
        public static bool Bypass;

        /// <summary>
        /// Harmony prefix: returning false skips the stock OnSelect, and returning true lets it
        /// run.
        /// </summary>
        private static bool Prefix(MenuDeitySelectPlayer __instance, bool trials)
        {
            // Outside trials, any slot other than Bronze is finished by GodSlots without running
            // the stock method, but only while Bypass is on.
            if (!trials && GodSlots.Selected(__instance) != SlotTier.Bronze && Bypass)
            {
                GodSlots.FinishSelect(__instance);
                return false;
            }
            if (Bypass) return true;
            try
            {
                // m_playerId is read by reflection through R.Get because the menu keeps it
                // private.
                var id = R.Get<int>(__instance, "m_playerId");
                var pd = SystemPlayers.GetPlayer(id);
                // With no player record there is nothing to assign, so the stock select proceeds.
                if (pd == null) return true;
                if (pd.IsBot)
                {
                    // Bots get a random origin and the first ghost pack instead of a picker.
                    HeroClasses.Chosen[id] = UnityEngine.Random.Range(1, Mathf.Max(2, HeroClasses.RegularCount));
                    Ghosts.GhostPack.Chosen[id] = 0;
                    return true;
                }
                // Reuses an existing picker, so repeated selects don't add more components to the
                // menu object.
                var picker = __instance.GetComponent<OriginPicker>() ?? __instance.gameObject.AddComponent<OriginPicker>();
                picker.Open(__instance, trials);
                return false;
            }
            catch (Exception e)
            {
                // Returning true here means a failed picker still leaves a working stock
                // selection.
                Plugin.Log.LogError("Origin picker failed, falling back to vanilla select: " + e);
                return true;
            }
        }
    }

    [HarmonyPatch(typeof(MenuDeitySelectPlayer), "Update")]
    internal static class Patch_DeityUpdate
    {
        /// <summary>
        /// Returning false skips the menu's stock Update for this frame, which keeps its input
        /// handling from competing with an open overlay.
        /// </summary>
        private static bool Prefix(MenuDeitySelectPlayer __instance)
        {
            var picker = __instance.GetComponent<OriginPicker>();
            if (picker != null && picker.IsOpen) return false;
            // When the slot editor reports that it is open on this menu, the stock Update is
            // suppressed as well.
            if (SlotEditorUI.OpenOn(__instance)) return false;
            // The value PanelUpdate returns decides whether the stock Update runs. If it throws,
            // the stock Update runs anyway.
            try { return GodSlots.PanelUpdate(__instance); }
            catch (Exception e) { Plugin.Log.LogError("Idol slots update: " + e); return true; }
        }
    }
}
