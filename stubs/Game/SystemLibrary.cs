// Stand-in for the game's SystemLibrary: the library (vault) of monsters, items, weapons and props,
// which of them each user has found, challenge scores and completion ratios.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemLibrary : Singleton<SystemLibrary>
{
    [Serializable]
    public class LibraryEntryAdditional
    {
        public GameObject m_prefab;
        public string m_type;
    }

    public class LibraryEntrySyncData
    {
        public bool m_found;
        public bool m_new;
    }

    public class LibraryEntryMonsterSyncData
    {
        public int m_highScore;
        public int m_lastScore;
    }

    [Serializable]
    public class LibraryEntry
    {
        public GameObject m_prefab;
        public string m_type;
        public string m_name;
        public string m_description;
        public exSpriteAnimClip m_portrait;
        public Vector2 m_portraitOffset;
        public bool m_startFound;
        public LibraryEntryAdditional[] m_otherPrefabs;
        public Dictionary<string, LibraryEntrySyncData> m_usersSyncData = new Dictionary<string, LibraryEntrySyncData>();

        public virtual void CreateSyncData(string userUid)
        {
            if (!m_usersSyncData.ContainsKey(userUid))
                m_usersSyncData[userUid] = new LibraryEntrySyncData { m_found = m_startFound, m_new = !m_startFound };
        }

        protected LibraryEntrySyncData Data(string userUid)
        {
            string uid = User(userUid);
            if (!m_usersSyncData.ContainsKey(uid)) CreateSyncData(uid);
            return m_usersSyncData[uid];
        }

        public bool IsFound(string userUid)
        {
            return Data(userUid).m_found;
        }

        public bool IsNew(string userUid)
        {
            LibraryEntrySyncData d = Data(userUid);
            return d.m_found && d.m_new;
        }

        public void SetFound(string userUid, bool found)
        {
            LibraryEntrySyncData d = Data(userUid);
            if (found && !d.m_found) d.m_new = true;
            d.m_found = found;
        }

        public void SetSeen(string userUid)
        {
            Data(userUid).m_new = false;
        }
    }

    [Serializable]
    public class LibraryEntryMonster : LibraryEntry
    {
        public int m_targetScore = 9999;
        public Dictionary<string, LibraryEntryMonsterSyncData> m_usersMonsterSyncData = new Dictionary<string, LibraryEntryMonsterSyncData>();

        public override void CreateSyncData(string userUid)
        {
            base.CreateSyncData(userUid);
            if (!m_usersMonsterSyncData.ContainsKey(userUid)) m_usersMonsterSyncData[userUid] = new LibraryEntryMonsterSyncData();
        }

        private LibraryEntryMonsterSyncData MonsterData(string userUid)
        {
            string uid = User(userUid);
            if (!m_usersMonsterSyncData.ContainsKey(uid)) CreateSyncData(uid);
            return m_usersMonsterSyncData[uid];
        }

        public int GetHighScore(string userUid)
        {
            return MonsterData(userUid).m_highScore;
        }

        public int GetLastScore()
        {
            return MonsterData(string.Empty).m_lastScore;
        }

        public void SetScores(string userUid, int high, int last)
        {
            LibraryEntryMonsterSyncData d = MonsterData(userUid);
            d.m_highScore = high;
            d.m_lastScore = last;
        }

        public bool GetChallengePassed(string userUid)
        {
            return GetHighScore(userUid) >= m_targetScore;
        }

        public void SetScore(string userUid, int score)
        {
            LibraryEntryMonsterSyncData d = MonsterData(userUid);
            d.m_lastScore = score;
            if (score > d.m_highScore) d.m_highScore = score;
        }
    }

    private class CompletionStats
    {
        public float m_completionRatio;
        public float m_completionRatioWeapons;
        public float m_completionRatioChallenges;
        public int m_completionCountChallenges;
    }

    public List<LibraryEntryMonster> m_monsters = new List<LibraryEntryMonster>();
    public List<LibraryEntry> m_items = new List<LibraryEntry>();
    public List<LibraryEntry> m_weapons = new List<LibraryEntry>();
    public List<LibraryEntry> m_props = new List<LibraryEntry>();

    private List<LibraryEntry> m_entryList = new List<LibraryEntry>();
    private Dictionary<string, LibraryEntry> m_entries = new Dictionary<string, LibraryEntry>();
    private Dictionary<string, CompletionStats> m_usersCompletionStats = new Dictionary<string, CompletionStats>();
    private bool m_hasNewEntries;
    private LibraryEntryMonster m_challengeEntry;

    // The user an empty uid means: the first signed-in user.
    private static string User(string userUid)
    {
        if (!string.IsNullOrEmpty(userUid)) return userUid;
        return Singleton<SystemUsers>.HasInstance() ? SystemUsers.GetCurrentUid() : string.Empty;
    }

    private static string Key(GameObject obj, string type)
    {
        string n = obj != null ? obj.name : string.Empty;
        if (n.EndsWith("(Clone)")) n = n.Substring(0, n.Length - 7);
        return string.IsNullOrEmpty(type) ? n : n + type;
    }

    protected override void Awake()
    {
        base.Awake();
        BuildEntries();
    }

    // Puts every entry of the lists into the list of all entries and the lookup by prefab name.
    public void BuildEntries()
    {
        m_entryList.Clear();
        m_entries.Clear();
        foreach (LibraryEntry e in m_monsters) AddEntry(e);
        foreach (LibraryEntry e in m_items) AddEntry(e);
        foreach (LibraryEntry e in m_weapons) AddEntry(e);
        foreach (LibraryEntry e in m_props) AddEntry(e);
    }

    private void AddEntry(LibraryEntry e)
    {
        if (e == null || e.m_prefab == null) return;
        string key = Key(e.m_prefab, e.m_type);
        if (m_entries.ContainsKey(key)) return;
        m_entries.Add(key, e);
        if (e.m_otherPrefabs != null)
            foreach (LibraryEntryAdditional a in e.m_otherPrefabs)
                if (a != null && a.m_prefab != null && !m_entries.ContainsKey(Key(a.m_prefab, a.m_type)))
                    m_entries.Add(Key(a.m_prefab, a.m_type), e);
        m_entryList.Add(e);
    }

    public static List<LibraryEntryMonster> GetMonsters()
    {
        return Instance.m_monsters;
    }

    public static List<LibraryEntry> GetItems()
    {
        return Instance.m_items;
    }

    public static List<LibraryEntry> GetWeapons()
    {
        return Instance.m_weapons;
    }

    public static List<LibraryEntry> GetProps()
    {
        return Instance.m_props;
    }

    public static LibraryEntry GetLibraryEntry(GameObject obj, string type)
    {
        if (obj == null) return null;
        LibraryEntry e;
        SystemLibrary lib = Instance;
        if (lib.m_entries.TryGetValue(Key(obj, type), out e)) return e;
        if (!string.IsNullOrEmpty(type) && lib.m_entries.TryGetValue(Key(obj, null), out e)) return e;
        return null;
    }

    public static LibraryEntryMonster GetMonsterEntry(GameObject obj)
    {
        return GetLibraryEntry(obj, null) as LibraryEntryMonster;
    }

    // An object was met: its entry becomes found for the player's user.
    public static void OnEntryFound(PlayerData player, GameObject obj, string type)
    {
        if (!Singleton<SystemLibrary>.HasInstance()) return;
        LibraryEntry e = GetLibraryEntry(obj, type);
        if (e == null || e.IsFound(string.Empty)) return;
        e.SetFound(string.Empty, true);
        Instance.m_hasNewEntries = true;
        Instance.UpdateCompletionRatio(string.Empty);
    }

    public static bool GetHasNewEntries()
    {
        return Instance.m_hasNewEntries;
    }

    public static void UpdateHasNewEntries()
    {
        SystemLibrary lib = Instance;
        lib.m_hasNewEntries = false;
        foreach (LibraryEntry e in lib.m_entryList)
            if (e.IsNew(string.Empty)) { lib.m_hasNewEntries = true; break; }
    }

    private CompletionStats GetCompletionStats(string userUid)
    {
        string uid = User(userUid);
        CompletionStats stats;
        if (!m_usersCompletionStats.TryGetValue(uid, out stats))
            m_usersCompletionStats[uid] = stats = new CompletionStats();
        return stats;
    }

    public void UpdateCompletionRatio(string userUid)
    {
        CompletionStats stats = GetCompletionStats(userUid);
        int found = 0;
        foreach (LibraryEntry e in m_entryList) if (e.IsFound(userUid)) found++;
        stats.m_completionRatio = m_entryList.Count > 0 ? (float)found / m_entryList.Count : 0f;
        found = 0;
        foreach (LibraryEntry e in m_weapons) if (e.IsFound(userUid)) found++;
        stats.m_completionRatioWeapons = m_weapons.Count > 0 ? (float)found / m_weapons.Count : 0f;
        int done = 0;
        foreach (LibraryEntryMonster m in m_monsters) if (m.GetChallengePassed(userUid)) done++;
        stats.m_completionCountChallenges = done;
        stats.m_completionRatioChallenges = m_monsters.Count > 0 ? (float)done / m_monsters.Count : 0f;
    }

    public static float GetCompletionRatio(string userUid)
    {
        return Instance.GetCompletionStats(userUid).m_completionRatio;
    }

    public static float GetCompletionRatioWeapons(string userUid)
    {
        return Instance.GetCompletionStats(userUid).m_completionRatioWeapons;
    }

    public static float GetCompletionRatioChallenges(string userUid)
    {
        return Instance.GetCompletionStats(userUid).m_completionRatioChallenges;
    }

    public static float GetCompletionCountChallenges(string userUid)
    {
        return Instance.GetCompletionStats(userUid).m_completionCountChallenges;
    }

    // The monster whose challenge is being played; its score is set when the challenge ends.
    public static void SetChallengeEntry(LibraryEntryMonster entry)
    {
        Instance.m_challengeEntry = entry;
    }

    public void SetChallengeScore(int score)
    {
        if (m_challengeEntry == null) return;
        m_challengeEntry.SetScore(string.Empty, score);
        UpdateCompletionRatio(string.Empty);
    }

    // Reads or writes each entry's found/new flags and scores with the user's save.
    public void Sync(SaveHelper file)
    {
        int count = m_entryList.Count;
        file.Sync("lib.count", ref count);
        for (int i = 0; i < m_entryList.Count; i++)
        {
            LibraryEntry e = m_entryList[i];
            string ext = "lib." + i;
            string name = Key(e.m_prefab, e.m_type);
            bool found = e.IsFound(string.Empty), isNew = e.IsNew(string.Empty);
            file.Sync(ext + ".nm", ref name);
            file.Sync(ext + ".f", ref found);
            file.Sync(ext + ".n", ref isNew);
            LibraryEntryMonster m = e as LibraryEntryMonster;
            int high = m != null ? m.GetHighScore(string.Empty) : 0, last = m != null ? m.GetLastScore() : 0;
            file.Sync(ext + ".hs", ref high);
            file.Sync(ext + ".ls", ref last);
            if (!file.GetLoading()) continue;
            e.SetFound(string.Empty, found);
            if (!isNew) e.SetSeen(string.Empty);
            if (m != null) m.SetScores(string.Empty, high, last);
        }
        if (file.GetLoading()) UpdateCompletionRatio(string.Empty);
    }

    public void DebugFindAll()
    {
        foreach (LibraryEntry e in m_entryList) e.SetFound(string.Empty, true);
        UpdateCompletionRatio(string.Empty);
    }

    public void DebugFindRandom(int count)
    {
        List<LibraryEntry> hidden = m_entryList.FindAll(e => !e.IsFound(string.Empty));
        for (int i = 0; i < count && hidden.Count > 0; i++)
        {
            int at = UnityEngine.Random.Range(0, hidden.Count);
            hidden[at].SetFound(string.Empty, true);
            hidden.RemoveAt(at);
        }
        UpdateCompletionRatio(string.Empty);
    }

    public void DebugFindAllWeapons()
    {
        foreach (LibraryEntry e in m_weapons) e.SetFound(string.Empty, true);
        UpdateCompletionRatio(string.Empty);
    }

    public void DebugClearFoundEntries()
    {
        foreach (LibraryEntry e in m_entryList) e.SetFound(string.Empty, e.m_startFound);
        UpdateCompletionRatio(string.Empty);
    }
}
