// Stand-in for the game's SystemTime: pausing and the debug time scale.
using System;
using UnityEngine;

public class SystemTime : Singleton<SystemTime>
{
    private static bool s_paused;
    private static float s_debugMultiplier = 1f;

    public static bool Paused
    {
        get { return s_paused; }
    }

    public static void PauseGame()
    {
        s_paused = true;
        Time.timeScale = 0f;
    }

    public static void UnPauseGame()
    {
        s_paused = false;
        Time.timeScale = s_debugMultiplier;
    }

    public static void SetDebugTimeMultiplier(float multiplier)
    {
        s_debugMultiplier = multiplier;
        if (!s_paused) Time.timeScale = multiplier;
    }
}
