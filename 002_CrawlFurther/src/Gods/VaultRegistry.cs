/*
 * Keeps the mod's extra vault entries in registration order, one per category and id pair.
 */
using System.Collections.Generic;

namespace CrawlFurther.Gods {
    // The event vault entries added by the mod: gods (by name) and relics
    // (by item id).
    public static class VaultRegistry {
        public class Entry {
            public string category;
            public string id;
            public string name;
            public string text;
            public string iconSheet;    // the sheet that supplies the icon
        }

        public static readonly List<Entry> Entries = new List<Entry>();

        public static void Add(string category, string id, string name, string text,
                string iconSheet) {
            // If the pair is already registered, the first registration wins, and a later call
            // with a different name, text or sheet is ignored.
            foreach (Entry e in Entries)
                if (e.category == category && e.id == id) return;
            Entries.Add(new Entry {
                category = category,
                id = id,
                name = name,
                text = text,
                iconSheet = iconSheet
            });
        }
    }
}
