// Stand-in for the game's SystemPlayers: the player slots, who is the hero, and their input.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemPlayers : Singleton<SystemPlayers>
{
    private const int MaxPlayers = 4;
    private List<PlayerData> m_players = new List<PlayerData>();
    private int m_totalBossAttempts;

    protected override void Awake()
    {
        base.Awake();
        if (m_players.Count == 0)
            for (int i = 0; i < MaxPlayers; i++) m_players.Add(new PlayerData(i));
    }

    public static int GetMaxPlayers()
    {
        return MaxPlayers;
    }

    public static PlayerData GetPlayer(int id)
    {
        if (!HasInstance() || id < 0 || id >= Get.m_players.Count) return null;
        return Get.m_players[id];
    }

    public static PlayerData[] GetPlayers()
    {
        return HasInstance() ? Get.m_players.ToArray() : new PlayerData[0];
    }

    private static List<PlayerData> All()
    {
        return HasInstance() ? Get.m_players : new List<PlayerData>();
    }

    public static List<PlayerData> GetActivePlayers()
    {
        return All().FindAll(p => p.IsActive);
    }

    public static int GetNumActivePlayers()
    {
        return GetActivePlayers().Count;
    }

    public static int GetNumHumanPlayers()
    {
        return All().FindAll(p => p.IsHuman).Count;
    }

    public static PlayerData GetHeroPlayerData()
    {
        return All().Find(p => p.IsActive && p.IsHero);
    }

    public static PlayerData GetPlayerWithController(eController controller)
    {
        return All().Find(p => p.IsActive && p.ControllerId == controller);
    }

    public static int GetTotalBossAttempts()
    {
        return HasInstance() ? Get.m_totalBossAttempts : 0;
    }

    public void OnBossAttempt()
    {
        m_totalBossAttempts++;
    }

    // A new game: no boss tried yet.
    public void OnStartGame()
    {
        m_totalBossAttempts = 0;
    }

    // A player joins a slot with a controller.
    public PlayerData AssignPlayer(int slot, eController controller)
    {
        PlayerData pd = GetPlayer(slot);
        if (pd != null) pd.Join(controller, false);
        return pd;
    }

    public PlayerData AssignBot(int slot)
    {
        PlayerData pd = GetPlayer(slot);
        if (pd != null) pd.Join(eController.None, true);
        return pd;
    }

    public void UnassignPlayer(int slot)
    {
        PlayerData pd = GetPlayer(slot);
        if (pd != null) pd.Leave();
    }

    public void UnassignAll()
    {
        foreach (PlayerData pd in m_players) pd.Leave();
    }

    public void UnassignBossOnlyBots()
    {
        foreach (PlayerData pd in m_players) if (pd.IsActive && pd.IsBossOnlyBot) pd.Leave();
    }

    public void SetHero(PlayerData hero)
    {
        foreach (PlayerData pd in m_players) pd.SetHero(pd == hero);
    }

    public void OnLevelStart()
    {
        foreach (PlayerData pd in m_players) if (pd.IsActive) pd.OnLevelStart();
    }

    // A boss fight ended: every player stays in the run, with the body it holds.
    public void OnEncounterEnded()
    {
    }

    public void DebugSimulateLevelIncrease()
    {
        PlayerData hero = GetHeroPlayerData();
        if (hero != null) hero.GameData.LevelUp();
    }

    public void DebugSkipToLevel10()
    {
        PlayerData hero = GetHeroPlayerData();
        if (hero != null)
            while (hero.GameData.Level < 10) hero.GameData.LevelUp();
    }

    // A human player's move input: the first keyboard's player uses the arrow keys or WASD, the other
    // controllers their own Up, Down, Left and Right.
    public Vector2 GetInputMove(PlayerData pd)
    {
        if (pd == null || pd.ControllerId == eController.None || pd.ControllerId == eController.Mouse) return Vector2.zero;
        if (pd.ControllerId != eController.Keyboard)
            return new Vector2(Held(pd, eInput.Right) - Held(pd, eInput.Left), Held(pd, eInput.Up) - Held(pd, eInput.Down));
        float x = (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D) ? 1f : 0f) - (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A) ? 1f : 0f);
        float y = (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W) ? 1f : 0f) - (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S) ? 1f : 0f);
        return new Vector2(x, y);
    }

    // A player's press of the first keyboard's key, or on another controller of the input that key is
    // (Space attacks, LeftShift is the special, Escape goes back).
    public bool GetInputDown(PlayerData pd, KeyCode key)
    {
        if (pd == null || pd.ControllerId == eController.None) return false;
        if (pd.ControllerId == eController.Keyboard || pd.ControllerId == eController.Mouse) return Input.GetKeyDown(key);
        eInput input = key == KeyCode.Space ? eInput.Attack : key == KeyCode.LeftShift ? eInput.Special : eInput.Back;
        return SystemInput.InputDown(input, pd.ControllerId);
    }

    private static float Held(PlayerData pd, eInput input)
    {
        return SystemInput.InputHeld(input, pd.ControllerId) ? 1f : 0f;
    }
}
