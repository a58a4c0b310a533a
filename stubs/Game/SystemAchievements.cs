// Stand-in for the game's SystemAchievements: platform achievements (off where there are none).
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemAchievements : Singleton<SystemAchievements>
{
    public static bool Enabled;
    private static int s_checks;

    // Looks the achievement conditions over again.
    public static void Check()
    {
        s_checks++;
    }

    public static int GetChecks()
    {
        return s_checks;
    }
}
