/*
 * Holds one fixed table from monster name strings to float strength values, built once by the type
 * initializer and read by name.
 */
using System.Collections.Generic;

namespace CrawlFurther.Content.Monsters
{
    internal static class MonsterBalanceGenerated
    {
        /// <summary>
        /// Keys match exactly and case-sensitively, and each appears once, because the initializer
        /// calls Add and a repeated key would throw during type initialization. Values run from
        /// 0.54 (WaxenKnight) to 1.83 (BrambleKnight). An absent name such as AbyssKraken makes the
        /// indexer throw KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        internal static readonly Dictionary<string, float> Strength = new Dictionary<string, float>
        {
            {"BellUrchin", 1.21f},
            {"BoneLancer", 0.67f},
            {"BrambleKnight", 1.83f},
            {"CrownOfThorns", 1.03f},
            {"Glassmoth", 0.77f},
            {"JinxHouseOfCards", 1.03f},
            {"KrnAnvilSmith", 0.89f},
            {"KrnForgeColossus", 1.09f},
            {"KrnLeydenGolem", 0.75f},
            {"KrnSparkBeetle", 1.25f},
            {"MarrowHound", 0.88f},
            {"OssBarghest", 0.74f},
            {"OssCarrionVulture", 0.96f},
            {"OssGravetusk", 0.86f},
            {"SilverMoonwarden", 1.01f},
            {"StmLachrymosa", 1.02f},
            {"SylBlightBellows", 1.03f},
            {"SylBriarChampion", 1.01f},
            {"SylNightshade", 1.05f},
            {"SylPollenMonarch", 1.55f},
            {"TallowColossus", 0.89f},
            {"WaxenKnight", 0.54f},
            {"YsvEmpress", 1.03f},
            {"YsvGeode", 1.01f},
            {"YsvLurker", 0.95f},
            {"ZhkDrone", 1.22f},
            {"ZhkMantis", 0.94f},
            {"ZhkNasute", 0.66f},
            {"ZhkScarab", 1.02f},
            {"ZhkSiphon", 0.93f},
            {"ZhkSoldier", 0.63f},
        };
    }
}
