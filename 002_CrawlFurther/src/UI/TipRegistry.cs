/*
 * Static tables filled at registration time: monster tips by key with aliases and group names,
 * vault lines in first-insertion order, and pause topics. TryGet follows a key's alias once, then
 * looks up the tip.
 */
using System.Collections.Generic;

namespace CrawlFurther.UI
{
    public static class TipRegistry
    {
        public static string GhostFormTopic;
        public static readonly Dictionary<string, MonsterTip> Tips = new Dictionary<string, MonsterTip>();
        public static readonly Dictionary<string, string> Alias = new Dictionary<string, string>();
        public static readonly Dictionary<string, string> Group = new Dictionary<string, string>();
        public static void Add(string key, MonsterTip tip, string group = null)
        {
            if (string.IsNullOrEmpty(key)) return;
            Tips[key] = tip;
            // A null group keeps any group already stored for the key.
            if (group != null) Group[key] = group;
        }
        public static void AddAlias(string key, string sameAs) { if (!string.IsNullOrEmpty(key)) Alias[key] = sameAs; }

        public static readonly Dictionary<string, KeyValuePair<string, string>> Vault = new Dictionary<string, KeyValuePair<string, string>>();
        public static readonly List<string> VaultOrder = new List<string>();
        public static void AddVaultLine(string key, string name, string line)
        {
            if (string.IsNullOrEmpty(key)) return;
            // Only the first add of a key records its position; later adds change the text but
            // keep the order.
            if (!Vault.ContainsKey(key)) VaultOrder.Add(key);
            Vault[key] = new KeyValuePair<string, string>(name, line);
        }

        public static readonly List<PauseTopic> Topics = new List<PauseTopic>();
        public static readonly List<string> TopicOrder = new List<string>();
        public static void AddTopic(PauseTopic topic)
        {
            if (topic == null) return;
            int i = Topics.FindIndex(t => t.id == topic.id);
            // A topic with an existing id replaces it at the same position.
            if (i >= 0) Topics[i] = topic; else Topics.Add(topic);
        }

        public static bool TryGet(string key, out MonsterTip tip)
        {
            string s;
            // Only one alias step is followed, not chains; a null key returns false.
            if (key != null && Alias.TryGetValue(key, out s)) key = s;
            if (key != null && Tips.TryGetValue(key, out tip)) return true;
            tip = default(MonsterTip); return false;
        }
    }
}
