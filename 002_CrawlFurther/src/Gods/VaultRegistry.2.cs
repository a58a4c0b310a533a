using System.Collections.Generic;

namespace CrawlFurther.Gods
{
    // The vault menu's content, open: a mod that adds bestiary monsters or
    // treasures lists them here. An entry already listed under the same
    // category and id is kept as it is.
    public static class VaultRegistry
    {
        public class Entry
        {
            public string category;
            public string id;
            public string name;
            public string text;
            public string iconSheet;
        }

        public static readonly List<Entry> Entries = new List<Entry>();

        public static void Add(string category, string id, string name,
            string text, string iconSheet)
        {
            for (int i = 0; i < Entries.Count; i++)
            {
                Entry e = Entries[i];
                if (e.category == category && e.id == id)
                {
                    return;
                }
            }
            Entries.Add(new Entry { category = category, id = id, name = name,
                text = text, iconSheet = iconSheet });
        }
    }
}
