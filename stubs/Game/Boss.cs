// Stand-in for the game's Boss: a boss prefab, its name and the scene it is fought in.
using System;
using UnityEngine;

public class Boss : MonoBehaviour
{
    private string m_displayName;
    private string m_sceneName;
    private string m_unleashedSceneName;

    public string GetDisplayName()
    {
        return m_displayName;
    }

    public string GetSceneName()
    {
        return m_sceneName;
    }

    public string GetBossUnleashedSceneName()
    {
        return m_unleashedSceneName;
    }
}
