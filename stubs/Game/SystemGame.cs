// Stand-in for the game's SystemGame: one game (run): its floors, environment and boss order.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemGame : Singleton<SystemGame>
{
    // The level a run plays in: made when the run starts, gone when the players quit to the menus.
    public GameObject m_prefabLevel;
    private int m_level;
    private bool m_tutorialMatch;
    private bool m_gameActive;
    private List<Boss> m_bosses = new List<Boss>();
    private ShuffledIndex m_bossOrder = new ShuffledIndex(0);
    private Boss m_nextBoss;
    private Environment m_environment;
    private List<Environment> m_environments = new List<Environment>();

    public void AddBoss(Boss boss)
    {
        if (boss == null) return;
        m_bosses.Add(boss);
        m_bossOrder = new ShuffledIndex(m_bosses.Count);
    }

    public void AddEnvironment(Environment environment)
    {
        if (environment != null) m_environments.Add(environment);
    }

    public List<Boss> GetBosses()
    {
        return m_bosses;
    }

    public static int GetLevel()
    {
        return HasInstance() ? Get.m_level : 0;
    }

    public static Environment GetEnvironment()
    {
        return HasInstance() ? Get.m_environment : null;
    }

    public static bool GetIsTutorialMatch()
    {
        return HasInstance() && Get.m_tutorialMatch;
    }

    public static bool GetGameActive()
    {
        return HasInstance() && Get.m_gameActive;
    }

    public Boss GetNextBoss()
    {
        return m_nextBoss;
    }

    // A new game: the boss chosen, the boss tries counted anew; its first floor follows (NextLevel).
    public void OnStartGame()
    {
        if (!Singleton<SystemLevel>.HasInstance() && m_prefabLevel != null) Instantiate(m_prefabLevel);
        m_level = 0;
        m_gameActive = true;
        if (Singleton<SystemPlayers>.HasInstance()) SystemPlayers.Get.OnStartGame();
        if (Singleton<SystemMenu>.HasInstance()) SystemMenu.Get.OnStartGame();
        m_nextBoss = CalcNextBoss();
        BossEncounter fight = SystemLevel.GetBossEncounter();
        if (fight != null && fight.GetActive()) { fight.StopAllCoroutines(); fight.EndEncounter(); } // a fight left open ends
    }

    public void NextLevel()
    {
        m_level++;
        m_environment = m_environments.Count > 0 ? m_environments[(m_level - 1) % m_environments.Count] : null;
        if (Singleton<SystemLevel>.HasInstance()) SystemLevel.Get.StartLevel(m_level);
    }

    public void OnGameComplete(bool won)
    {
        m_gameActive = false;
        foreach (PlayerData pd in SystemPlayers.GetPlayers()) if (pd.IsActive) pd.OnGameComplete(won);
    }

    // Back to the menus: the run ends and its level goes (a challenge quit is not scored).
    public void QuitGame()
    {
        m_gameActive = false;
        if (Singleton<SystemMenu>.HasInstance()) SystemMenu.EndChallengeMode();
        if (Singleton<SystemLevel>.HasInstance()) Destroy(SystemLevel.Get.gameObject);
    }

    // The menus asked for a monster challenge: its run starts. In a run with no menu up, a player's Pause
    // key opens the pause menu for that player.
    private void Update()
    {
        if (!m_gameActive && Singleton<SystemMenu>.HasInstance() && SystemMenu.GetChallengeMode()) StartChallenge();
        if (!m_gameActive || SystemTime.Paused || !Singleton<SystemMenu>.HasInstance()) return;
        GameObject menu = SystemMenu.Get.GetCurrentMenu();
        if (menu != null && menu.activeSelf) return;
        foreach (PlayerData pd in SystemPlayers.GetActivePlayers())
            if (pd.IsHuman && SystemInput.GetShouldPause(pd.Id)) { MenuPause.Open(pd.Id); return; }
    }

    // A monster challenge: the challenger plays the monster with its controller against a bot hero,
    // level after level.
    private void StartChallenge()
    {
        SystemPlayers players = SystemPlayers.Get;
        players.UnassignAll();
        PlayerData challenger = players.AssignPlayer(0, SystemMenu.GetChallengeModeController());
        players.SetHero(players.AssignBot(1));
        challenger.GameData.SetStartingMonsters(new[] { SystemMenu.GetChallengeModeMonster().gameObject });
        SystemMenu.Get.CloseMenu();
        OnStartGame();
        NextLevel();
    }

    // In a challenge a fallen hero starts the next level, and the challenger's fall ends the challenge
    // with the level reached as its score. False outside a challenge.
    public bool OnChallengePlayerKilled(PlayerData killed)
    {
        if (!m_gameActive || !Singleton<SystemMenu>.HasInstance() || !SystemMenu.GetChallengeMode()) return false;
        if (killed.IsHero)
        {
            NextLevel();
            return true;
        }
        SystemLibrary.Get.SetChallengeScore(m_level);
        QuitGame();
        SystemMenu.Get.OpenMenu("MenuLibrary");
        return true;
    }

    private Boss CalcNextBoss()
    {
        int i = m_bossOrder.GetNext();
        return i >= 0 && i < m_bosses.Count ? m_bosses[i] : null;
    }
}
