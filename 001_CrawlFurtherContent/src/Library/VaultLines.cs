using System;
using System.Collections.Generic;
using CrawlFurther.UI;

namespace CrawlFurther.Content.Library
{
    /// <summary>
    /// Hands the mod monsters' vault lines (already in the tip registry, boss lines left out when
    /// bosses are off) to the vault, which lists the monsters in that order, family by family.
    /// </summary>
    public static class VaultLines
    {
        public static void Register()
        {
            foreach (string key in TipRegistry.VaultOrder)
            {
                KeyValuePair<string, string> v;
                if (key == null || !key.StartsWith("Mod", StringComparison.Ordinal)
                    || !TipRegistry.Vault.TryGetValue(key, out v)) continue;
                Vault.AddMonsterLine(key.Substring(3), v.Key, v.Value);
            }
        }
    }
}
