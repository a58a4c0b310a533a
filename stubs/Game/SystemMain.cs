// Stand-in for the game's SystemMain: the top of the game: scene loads, music, debug keys.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SystemMain : Singleton<SystemMain>
{
    private bool m_deloadInProgress;
    private string m_levelName;

    public static bool GetDeloadInProgress()
    {
        return HasInstance() && Get.m_deloadInProgress;
    }

    public static void PlayMusic(AudioCue cue, float fadeTime)
    {
        SystemAudio.PlayMusic(cue);
    }

    public static void PlayMusicSynced(AudioCue cue, float fadeTime)
    {
        SystemAudio.PlayMusic(cue);
    }

    public void LoadLevel(string name)
    {
        m_deloadInProgress = true;
        m_levelName = name;
        SceneManager.LoadScene(name);
        m_deloadInProgress = false;
    }

    public void LoadLevel(int index)
    {
        LoadLevel("Level" + index);
    }

    public string GetLevelName()
    {
        return m_levelName;
    }

    private void Update()
    {
        UpdateDebugKeys();
    }

    // The game's developer keys: only with debugging on.
    private void UpdateDebugKeys()
    {
        if (!Singleton<SystemLevel>.HasInstance() || !Input.GetKey(KeyCode.LeftControl)) return;
        if (Input.GetKeyDown(KeyCode.O)) SystemLevel.Get.DebugOpenDoors();
        if (Input.GetKeyDown(KeyCode.E)) SystemLevel.Get.DebugEndLevel();
    }
}
