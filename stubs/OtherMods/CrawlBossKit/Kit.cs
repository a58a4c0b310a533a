// Stand-in for another mod: the boss kit's register of bosses. Empty until a boss mod registers one.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace BossKit
{
    public static class Kit
    {
        internal static ConfigFile Config;
        public static List<KitBoss> Bosses { get; } = new List<KitBoss>();

        /// <summary>Registers a boss and builds it from its template.</summary>
        public static KitBoss Register(BossInfo info)
        {
            KitBoss boss = new KitBoss(info, Config);
            Bosses.Add(boss);
            boss.Build();
            return boss;
        }
    }
}
