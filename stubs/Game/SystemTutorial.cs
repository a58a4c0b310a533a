// Stand-in for the game's SystemTutorial: whether the tutorial is running.
using System;
using UnityEngine;

public class SystemTutorial : Singleton<SystemTutorial>
{
    private bool m_active;

    public static bool GetActive()
    {
        return HasInstance() && Get.m_active;
    }

    public static void SetActive(bool active)
    {
        if (HasInstance()) Get.m_active = active;
    }
}
