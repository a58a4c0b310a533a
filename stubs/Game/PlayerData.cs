// Stand-in for the game's PlayerData: one player slot (human or bot): its controller, god, gold,
// ectoplasm, game data and the body it has right now (hero, monster or ghost).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerData
{
    // The user profile the slot plays as.
    [Serializable]
    public class PlayerProfile
    {
        public string m_name;
    }

    private int m_id;
    private bool m_isActive;
    private bool m_isBot;
    private bool m_isBossOnlyBot;
    private bool m_isTemporary;
    private bool m_isHero;
    private eController m_controllerId = eController.None;
    private string m_name;
    private Deity m_deity;
    private float m_gold;
    private float m_ectoplasm;
    private int m_fodderAvailable;
    private GameObject m_playerObject;
    private PlayerGameData m_gameData;
    private PlayerBotData m_botData = new PlayerBotData();
    private PlayerSetup m_setup = new PlayerSetup();
    private PlayerProfile m_profile = new PlayerProfile();
    private int m_kills;

    public PlayerData(int id)
    {
        m_id = id;
        m_name = "P" + (id + 1);
        m_profile.m_name = m_name;
        m_gameData = new PlayerGameData(this);
    }

    public int Id { get { return m_id; } }
    public string Name { get { return m_name; } }
    public bool IsActive { get { return m_isActive; } }
    public bool IsActiveNonTemporary { get { return m_isActive && !m_isTemporary; } }
    public bool IsBot { get { return m_isBot; } }
    public bool IsBossOnlyBot { get { return m_isBossOnlyBot; } }
    public bool IsHuman { get { return m_isActive && !m_isBot; } }
    public bool IsHero { get { return m_isHero; } }
    public bool IsMonster { get { return m_isActive && !m_isHero && IsAlive; } }
    public eController ControllerId { get { return m_controllerId; } }
    public GameObject GameObject { get { return m_playerObject; } }
    public PlayerGameData GameData { get { return m_gameData; } }
    public PlayerBotData BotData { get { return m_isBot ? m_botData : null; } }
    public PlayerSetup Setup { get { return m_setup; } }
    public PlayerProfile Profile { get { return m_profile; } }
    public float Gold { get { return m_gold; } }
    public float Ectoplasm { get { return m_ectoplasm; } }

    // Alive: the body is a hero or monster (not a ghost, not none).
    public bool IsAlive
    {
        get
        {
            if (m_playerObject == null) return false;
            Player p = m_playerObject.GetComponent<Player>();
            Health h = m_playerObject.GetComponent<Health>();
            return p != null && !p.GetIsGhost() && (h == null || h.IsAlive());
        }
    }

    public void Join(eController controller, bool bot)
    {
        m_isActive = true;
        m_controllerId = controller;
        m_isBot = bot;
    }

    public void Leave()
    {
        Unassign();
        m_isActive = false;
    }

    public void SetHero(bool isHero)
    {
        if (m_isHero == isHero) return;
        m_isHero = isHero;
        OnHeroChange();
    }

    public void Assign(GameObject playerObject)
    {
        m_playerObject = playerObject;
    }

    public void Unassign()
    {
        m_playerObject = null;
        OnGameObjectUnassigned();
    }

    public void OnGameObjectUnassigned()
    {
        m_gameData.ClearPowerups();
    }

    public Deity GetDeity()
    {
        return m_deity;
    }

    public void SetDeity(Deity deity)
    {
        m_deity = deity;
        if (deity != null) m_gameData.SetStartingMonsters(deity.GetStartingMonsters());
    }

    public void OnLevelStart()
    {
        m_fodderAvailable = 0;
    }

    public void OnHeroChange()
    {
        m_gameData.ClearPowerups();
    }

    public void OnGameComplete(bool won)
    {
        m_gameData.ClearPowerups();
    }

    // A kill credited to this player; the hero gains a level for each monster she kills.
    public void OnKilledPlayer(PlayerData other, bool wasHero)
    {
        m_kills++;
        if (m_isHero && !wasHero) m_gameData.LevelUp();
    }

    public int GetKills()
    {
        return m_kills;
    }

    public void OnGoldCollected(int amount)
    {
        m_gold += amount;
        m_gameData.IncrementLifeStat(PlayerStats.eStat.Gold, amount);
    }

    public void SpendGold(int amount)
    {
        m_gold = Mathf.Max(0f, m_gold - amount);
    }

    // Gold taken by a hit or a thief; false when there is not that much.
    public bool LoseGold(int amount, DamageSource source)
    {
        if (amount <= 0 || m_gold < amount) return false;
        m_gold -= amount;
        return true;
    }

    public void OnEctoplasmCollected(float amount)
    {
        m_gameData.OnEctoplasmCollected(amount);
    }

    public void AddEctoplasm(float amount)
    {
        m_ectoplasm = Mathf.Max(0f, m_ectoplasm + amount);
    }

    public bool SpendEctoplasm(float amount)
    {
        if (m_ectoplasm < amount) return false;
        m_ectoplasm -= amount;
        return true;
    }

    // Fodder: the bodies a ghost may spawn into, bought with ectoplasm.
    public int GetFodderAvailable()
    {
        return m_fodderAvailable + Mathf.FloorToInt(m_ectoplasm / SystemBalance.EctoplasmFodderCost);
    }

    public bool CanSpawnFodder()
    {
        return !m_isHero && GetFodderAvailable() > 0;
    }

    public void OnFodderSpawned()
    {
        if (m_fodderAvailable > 0) m_fodderAvailable--;
        else SpendEctoplasm(SystemBalance.EctoplasmFodderCost);
    }

    public GameObject GetFodderPrefab()
    {
        return m_deity != null && m_deity.GetUseLargeFodder() && m_setup.m_fodderLarge != null ? m_setup.m_fodderLarge : m_setup.m_fodder;
    }

    public Vector2 GetInputMove()
    {
        if (m_isBot) return m_botData.GetInputMove();
        return Singleton<SystemPlayers>.HasInstance() ? SystemPlayers.Get.GetInputMove(this) : Vector2.zero;
    }

    public bool GetInputDownBack()
    {
        return !m_isBot && Singleton<SystemPlayers>.HasInstance() && SystemPlayers.Get.GetInputDown(this, KeyCode.Escape);
    }

    public bool GetInputDownAttack()
    {
        if (m_isBot) return m_botData.GetInputAttack();
        return Singleton<SystemPlayers>.HasInstance() && SystemPlayers.Get.GetInputDown(this, KeyCode.Space);
    }

    public bool GetInputDownSpecial()
    {
        if (m_isBot) return m_botData.GetInputSpecial();
        return Singleton<SystemPlayers>.HasInstance() && SystemPlayers.Get.GetInputDown(this, KeyCode.LeftShift);
    }
}
