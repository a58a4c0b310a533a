/*
 * Holds the data of one god: its texts, portrait art, starting monsters, gold, modifiers,
 * monsters, a perk callback, monster tips and a pause tome page.
 */
using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Gods
{
    public class GodDef
    {
        /// <summary>Deity name.</summary>
        public string name;

        public string text;

        public string flavour;

        public string winText;

        public string portraitArt;

        public string[] startingMonsters;

        public int gold;

        /// <summary>
        /// Names a god whose modifiers are copied.
        /// </summary>
        public string copyModifiersFrom;

        /// <summary>
        /// The default value for the sound source is "Gholoth".
        /// </summary>
        public string copySoundsFrom = "Gholoth";

        public PlayerModifier[] modifiers;
        public CrawlFurther.Monsters.MonsterDef[] monsters;
        /// <summary>
        /// Called with a GameObject and a Player.
        /// </summary>
        public Action<GameObject, Player> perk;
        public System.Collections.Generic.Dictionary<string, CrawlFurther.UI.MonsterTip> tips;

        /// <summary>A page of the pause tomes.</summary>
        public CrawlFurther.UI.PauseTopic pausePage;
    }
}
