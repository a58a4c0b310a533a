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

    // The boss fell: its encounter is won.
    private void OnKilled(DamageInfo damage)
    {
        BossEncounter e = SystemLevel.GetBossEncounter();
        if (e != null && e.GetBoss() == gameObject) e.OnBossKilled();
    }

    public string GetBossUnleashedSceneName()
    {
        return m_unleashedSceneName;
    }
}
