// Stand-in for the game's SystemUnlocks: which named things are still locked.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemUnlocks : Singleton<SystemUnlocks>
{
    private HashSet<string> m_locked = new HashSet<string>();
    private HashSet<string> m_unlocked = new HashSet<string>();

    public void AddLockable(string name)
    {
        if (!m_unlocked.Contains(name)) m_locked.Add(name);
    }

    public bool GetLocked(string name)
    {
        return m_locked.Contains(name);
    }

    public void Unlock(string name)
    {
        if (m_locked.Remove(name)) m_unlocked.Add(name);
    }

    public void DebugUnlockAll()
    {
        foreach (string n in m_locked) m_unlocked.Add(n);
        m_locked.Clear();
    }

    public void DebugClearUnlocks()
    {
        foreach (string n in m_unlocked) m_locked.Add(n);
        m_unlocked.Clear();
    }

    public void DebugPrintUnlockSimulation()
    {
        Debug.Log("Unlocks: " + m_locked.Count + " locked would open in order: " + string.Join(", ", new List<string>(m_locked).ToArray()));
    }

    public void DebugPrintUnlocks()
    {
        Debug.Log("Unlocked: " + string.Join(", ", new List<string>(m_unlocked).ToArray()));
    }
}
