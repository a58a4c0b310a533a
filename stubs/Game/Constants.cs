// Stand-in for the game's Constants: fixed names, masks and shared assets (music cues, times).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Constants : Singleton<Constants>
{
    public const string MSG_SETSPAWNER = "MsgSetSpawner";
    public const string MSG_SNAPHEALTH = "MsgSnapHealth";
    public const int LAYER_WALLS = 9;
    public const int COL_MASK_WALLS = 1 << LAYER_WALLS;

    public static ePlatform Platform = ePlatform.kPlatform_PC;

    public AudioCue m_musicTitle;
    public AudioCue m_musicGame;
    public AudioCue m_musicLevel10;
    public AudioCue m_musicBoss;
    public AudioCue m_musicBossLeadIn;
    public AudioCue m_musicWin;
    public AudioCue m_musicLose;
    // A hero stat's starting points and the game stat that counts it.
    [Serializable]
    public class HeroStatData
    {
        public int m_starting = 1;
        public PlayerStats.eStat m_playerStat;
    }

    public float m_fodderFlashTime = 1f;
    public Boss[] m_bosses = new Boss[0];
    public HeroStatData[] m_heroStats =
    {
        new HeroStatData { m_playerStat = PlayerStats.eStat.HeroVitality },
        new HeroStatData { m_playerStat = PlayerStats.eStat.HeroStrength },
        new HeroStatData { m_playerStat = PlayerStats.eStat.HeroDexterity },
    };
    public List<PlayerSetup> m_playerSetups = new List<PlayerSetup>();
}
