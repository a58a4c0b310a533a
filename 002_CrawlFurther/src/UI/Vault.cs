using System;
using System.Collections.Generic;
using CrawlFurther.Items;
using UnityEngine;

namespace CrawlFurther.UI
{
    // How a mod adds its own monster lines, objects, Things to Be and tabs
    // to the Library.
    public static class Vault
    {
        // ------------------------------------------------------------------
        // Registration
        // ------------------------------------------------------------------

        public static void AddMonsterLine(string monsterId, string name, string line)
        {
            if (string.IsNullOrEmpty(monsterId)) return;

            MonsterLines.RemoveAll(m => m.id == monsterId);
            MonsterLines.Add(new MonsterLine { id = monsterId, name = name, line = line });
        }

        // A category needs a label, and the same category is added once.
        public static void AddCategory(VaultCategory category)
        {
            if (category == null || string.IsNullOrEmpty(category.label)) return;
            if (Categories.Contains(category)) return;
            Categories.Add(category);
        }

        // A trap or any other object that is neither a monster nor a Thing to
        // Be.
        public static void AddObject(GameObject prefab, string name, string description,
            exSpriteAnimClip portrait = null, Vector2 portraitOffset = default)
        {
            LibraryEntries.AddExtra(prefab, name, description, portrait, portraitOffset, true);
        }

        // The same, for a Thing to Be that is not in the item registry.
        public static void AddItem(Powerup item)
        {
            if (item == null || ItemRegistry.Items.ContainsValue(item)) return;

            LibraryEntries.AddExtra(item.gameObject, item.GetDisplayName(), item.GetDescription(), null,
                default(Vector2), false);
        }

        internal static readonly List<MonsterLine> MonsterLines = new List<MonsterLine>();
        internal static readonly List<VaultCategory> Categories = new List<VaultCategory>();

        internal class MonsterLine
        {
            public string id, name, line;
        }
    }

    // One tab of the Library.
    public class VaultCategory
    {
        public string label;
        public string stamp;

        public Func<int, int, string> summary;

        // Built when asked for, not at registration.
        public Func<IEnumerable<VaultPage>> pages;

        public bool secrets;

        // The tab's own check, like Unlocks.SelfCheck.
        public Action<Action<string>> selfCheck;
    }
}
