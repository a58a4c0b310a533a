/*
 * Reads the mod's menu and music options from their own BepInEx config file on first use and
 * exposes them as read-only properties. Each property calls Init, so whichever is read first
 * triggers the single read.
 */
using System;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace CrawlFurther.UI
{
    // menu & music branding and behaviour, in its own small config file
    public static class UiSettings
    {
        /// <summary>
        /// These initial values are what the properties return if reading the file fails; they
        /// match the Bind defaults.
        /// </summary>
        private static bool s_init, s_wordmark = true, s_dressing = true, s_music = true, s_musicTitle;
        private static bool s_vaultGrid = true, s_modGem = true;
        private static float s_musicChance = 0.34f, s_musicVolume = 1f;

        private static void Init()
        {
            // The flag is set before reading, so a failed read is not retried. Settings bound
            // before an exception keep their file values, and later ones keep these defaults.
            if (s_init) return; s_init = true;
            try
            {
                var f = new ConfigFile(Path.Combine(BepInEx.Paths.ConfigPath, "CrawlFurther.UI.cfg"), true);
                s_wordmark = f.Bind("Menus", "FurtherWordmark", true, "Show the mod wordmark next to the CRAWL logo (title screen and credits).").Value;
                s_dressing = f.Bind("Menus", "MenuDressing", true, "Title screen embers, the markers beside the selected main menu item, and the mod version line.").Value;
                s_music = f.Bind("Music", "CustomMusic", true, "Rotate the music tracks mods add in with the game's own music.").Value;
                // Out-of-range values are clamped, e.g. 1.5 becomes 1 and -0.2 becomes 0.
                s_musicChance = Mathf.Clamp01(f.Bind("Music", "CustomMusicChance", 0.34f,
                    "Chance (0 to 1) that a new piece of gameplay music is a mod track instead of the game's own.").Value);
                s_musicTitle = f.Bind("Music", "CustomMusicOnTitle", false, "Also roll for a mod track on the title screen and menus.").Value;
                // Volume is kept between 0 and 2, so an entered 3 plays as 2.
                s_musicVolume = Mathf.Clamp(f.Bind("Music", "CustomMusicVolume", 1f,
                    "Loudness of the mod tracks next to the game's own (1 = as mixed; the game's music volume setting applies on top).").Value, 0f, 2f);
                s_vaultGrid = f.Bind("Menus", "VaultGrid", true, "Show weapons, items, objects and the mod categories of the vault as picture grids (off: the old text lists).").Value;
                s_modGem = f.Bind("Menus", "ModGem", true, "Mark mod content in the menus (vault, god select, shop, evolve screen, HUD) with one small violet gem.").Value;
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("UI settings: " + e.Message); }
        }

        public static bool Wordmark { get { Init(); return s_wordmark; } }
        public static bool MenuDressing { get { Init(); return s_dressing; } }
        public static bool VaultGrid { get { Init(); return s_vaultGrid; } }
        public static bool ModGem { get { Init(); return s_modGem; } }
        public static bool CustomMusic { get { Init(); return s_music; } }
        public static float CustomMusicChance { get { Init(); return s_musicChance; } }
        public static bool CustomMusicOnTitle { get { Init(); return s_musicTitle; } }
        public static float CustomMusicVolume { get { Init(); return s_musicVolume; } }
    }
}
