// Stand-in for the game's PlayerGameData: a player's state for one game: level, hero stats,
// modifiers, powerups, weapon, starting monsters and stats.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerGameData
{
    private PlayerData m_playerData;
    private int m_ownerPlayerId;
    private int m_level = 1;
    private Dictionary<string, List<PlayerModifier>> m_baseModifiers = new Dictionary<string, List<PlayerModifier>>();
    private Dictionary<string, List<PlayerModifier>> m_specialModifiers = new Dictionary<string, List<PlayerModifier>>();
    private List<Powerup> m_powerupPrefabs = new List<Powerup>();
    private List<Powerup> m_powerups = new List<Powerup>();
    private Powerup m_powerupSwappablePrefab;
    private Powerup m_powerupSwappable;
    private WeaponData m_weaponData;
    private PlayerMonsterData[] m_monsterData = new PlayerMonsterData[0];
    private ShuffledIndex m_shuffledMonsterId = new ShuffledIndex(0);
    private PlayerStats m_statsGame = new PlayerStats();
    private PlayerStats m_statsLife = new PlayerStats();

    public PlayerGameData(PlayerData playerData)
    {
        m_playerData = playerData;
        m_ownerPlayerId = playerData != null ? playerData.Id : -1;
    }

    public int Level { get { return m_level; } }
    public PlayerStats StatsGame { get { return m_statsGame; } }
    public PlayerStats StatsLife { get { return m_statsLife; } }

    public void Reset()
    {
        m_level = 1;
        m_baseModifiers.Clear();
        m_specialModifiers.Clear();
        ClearPowerups();
        m_powerupPrefabs.Clear();
        m_powerupSwappablePrefab = null;
        m_weaponData = null;
        m_statsGame.Clear();
    }

    public void TutorialSetLevel(int level)
    {
        m_level = level;
    }

    public void LevelUp()
    {
        m_level++;
        InstantiatePowerups(m_playerData != null ? m_playerData.GameObject : null, m_playerData != null && m_playerData.IsHero,
            m_playerData != null && m_playerData.IsAlive, false);
    }

    public float Gold { get { return m_playerData != null ? m_playerData.Gold : 0f; } }

    public int GetHeroStat(eHeroStatTypes type)
    {
        return Mathf.FloorToInt(m_statsGame.GetStat(HeroStat(type)));
    }

    public void IncrementHeroStat(eHeroStatTypes type, int amount)
    {
        m_statsGame.IncrementStat(HeroStat(type), amount);
    }

    private static PlayerStats.eStat HeroStat(eHeroStatTypes type)
    {
        return type == eHeroStatTypes.Strength ? PlayerStats.eStat.HeroStrength
            : type == eHeroStatTypes.Dexterity ? PlayerStats.eStat.HeroDexterity : PlayerStats.eStat.HeroVitality;
    }

    public void IncrementLifeStat(PlayerStats.eStat stat, float amount)
    {
        m_statsGame.IncrementStat(stat, amount);
        m_statsLife.IncrementStat(stat, amount);
    }

    public void DebugIncrementLifeStat(PlayerStats.eStat stat, float amount)
    {
        IncrementLifeStat(stat, amount);
    }

    // Ectoplasm the player's ghost gathers is developed; any that reaches it otherwise is a gift.
    public void OnEctoplasmCollected(float amount)
    {
        if (m_playerData != null) m_playerData.AddEctoplasm(amount);
        IncrementLifeStat(PlayerStats.eStat.LocalEctoplasm, amount);
        Player body = m_playerData != null && m_playerData.GameObject != null ? m_playerData.GameObject.GetComponent<Player>() : null;
        IncrementLifeStat(body != null && body.GetIsGhost() ? PlayerStats.eStat.EctoplasmDeveloped : PlayerStats.eStat.EctoplasmGift, amount);
    }

    public void OnGoldCollected(int amount)
    {
        if (m_playerData != null) m_playerData.OnGoldCollected(amount);
    }

    // ---- modifiers ----

    public void AddBaseModifier(string source, PlayerModifier modifier)
    {
        Add(m_baseModifiers, source, modifier);
    }

    public void AddSpecialModifier(string source, PlayerModifier modifier)
    {
        Add(m_specialModifiers, source, modifier);
    }

    private static void Add(Dictionary<string, List<PlayerModifier>> table, string source, PlayerModifier modifier)
    {
        if (modifier == null) return;
        List<PlayerModifier> list;
        if (!table.TryGetValue(source ?? string.Empty, out list)) table[source ?? string.Empty] = list = new List<PlayerModifier>();
        list.Add(modifier);
    }

    public void RemoveModifiers(string source)
    {
        m_baseModifiers.Remove(source ?? string.Empty);
        m_specialModifiers.Remove(source ?? string.Empty);
    }

    public List<PlayerModifier> GetModifiers(PlayerModifier.eType type)
    {
        List<PlayerModifier> found = new List<PlayerModifier>();
        foreach (List<PlayerModifier> list in m_baseModifiers.Values)
            foreach (PlayerModifier m in list) if (m.m_modify == type) found.Add(m);
        foreach (List<PlayerModifier> list in m_specialModifiers.Values)
            foreach (PlayerModifier m in list) if (m.m_modify == type) found.Add(m);
        if (m_playerData != null && m_playerData.GetDeity() != null && m_playerData.GetDeity().GetModifiers() != null)
            foreach (PlayerModifier m in m_playerData.GetDeity().GetModifiers()) if (m != null && m.m_modify == type) found.Add(m);
        found.Sort((a, b) => a.m_priority.CompareTo(b.m_priority));
        return found;
    }

    // The value of one stat after every modifier on it.
    public float Modify(PlayerModifier.eType type, float value)
    {
        foreach (PlayerModifier m in GetModifiers(type)) value = m.Apply(value);
        return value;
    }

    // ---- powerups ----

    public void AddPowerupPrefab(Powerup prefab)
    {
        m_powerupPrefabs.Add(prefab);
        if (prefab.GetStackType() == Powerup.eStackType.Swappable) m_powerupSwappablePrefab = prefab;
    }

    public void RemovePowerupPrefab(Powerup prefab)
    {
        m_powerupPrefabs.Remove(prefab);
        RemoveModifiers(prefab != null ? prefab.name : null);
        for (int i = m_powerups.Count - 1; i >= 0; i--)
            if (m_powerups[i] == null || m_powerups[i].GetPrefab() == prefab)
            {
                if (m_powerups[i] != null) SystemPool.Despawn(m_powerups[i].gameObject);
                m_powerups.RemoveAt(i);
            }
        if (m_powerupSwappablePrefab == prefab)
        {
            m_powerupSwappablePrefab = null;
            m_powerupSwappable = null;
        }
    }

    public bool HasPowerup(Powerup prefab)
    {
        return m_powerupPrefabs.Contains(prefab);
    }

    public List<Powerup> GetPowerupPrefabs()
    {
        return m_powerupPrefabs;
    }

    public Powerup GetPowerupSwappablePrefab()
    {
        return m_powerupSwappablePrefab;
    }

    public Powerup GetPowerupSwappable()
    {
        return m_powerupSwappable;
    }

    public Powerup InstantiatePowerup(Powerup prefab, GameObject playerObject)
    {
        if (prefab == null || playerObject == null) return null;
        GameObject go = SystemPool.Spawn(prefab.gameObject, playerObject.transform.position);
        Powerup inst = go != null ? go.GetComponent<Powerup>() : null;
        if (inst == null) return null;
        inst.Initialise(playerObject, prefab);
        m_powerups.Add(inst);
        if (prefab == m_powerupSwappablePrefab) m_powerupSwappable = inst;
        return inst;
    }

    // Rebuilds the powerup instances on the player's body: the old instances go, but not through
    // ClearPowerups, the clear that forgets what the player held (a level-up keeps every spell).
    public void InstantiatePowerups(GameObject playerObject, bool isHero, bool isAlive, bool inhabiting)
    {
        DespawnPowerups();
        if (playerObject == null || !isHero || !isAlive) return;
        foreach (Powerup prefab in m_powerupPrefabs) InstantiatePowerup(prefab, playerObject);
    }

    public void ClearPowerups()
    {
        DespawnPowerups();
    }

    private void DespawnPowerups()
    {
        foreach (Powerup p in m_powerups) if (p != null) SystemPool.Despawn(p.gameObject);
        m_powerups.Clear();
        m_powerupSwappable = null;
    }

    public void MessagePowerups(string message)
    {
        foreach (Powerup p in m_powerups) if (p != null) p.SendMessage(message, SendMessageOptions.DontRequireReceiver);
    }

    // ---- weapon ----

    public WeaponData GetWeaponData()
    {
        return m_weaponData;
    }

    public void SetWeaponData(WeaponData weaponData)
    {
        m_weaponData = weaponData;
    }

    // ---- monsters ----

    public void SetStartingMonsters(GameObject[] monsters)
    {
        monsters = monsters ?? new GameObject[0];
        m_monsterData = new PlayerMonsterData[monsters.Length];
        for (int i = 0; i < monsters.Length; i++) m_monsterData[i] = new PlayerMonsterData(monsters[i], m_playerData);
        m_shuffledMonsterId = new ShuffledIndex(monsters.Length);
    }

    public PlayerMonsterData[] GetMonsterData()
    {
        return m_monsterData;
    }

    // The next monster a player spawns as, in shuffled order.
    public PlayerMonsterData GetNextMonsterData()
    {
        int i = m_shuffledMonsterId.GetNext();
        return i >= 0 && i < m_monsterData.Length ? m_monsterData[i] : null;
    }

    public void UseSpell(Player player)
    {
        MessagePowerups("OnSpecial");
    }
}
