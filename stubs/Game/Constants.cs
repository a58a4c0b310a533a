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
    public float m_fodderFlashTime = 1f;
    public List<PlayerSetup> m_playerSetups = new List<PlayerSetup>();
}
