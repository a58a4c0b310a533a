// Stand-in for the game's SystemDeity: the list of gods, and which are unlocked.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemDeity : Singleton<SystemDeity>
{
    private List<Deity> m_deities = new List<Deity>();
    private HashSet<string> m_locked = new HashSet<string>();

    public static List<Deity> GetDeities()
    {
        return HasInstance() ? Get.m_deities : null;
    }

    public static Deity GetDeity(int id)
    {
        List<Deity> list = GetDeities();
        return list != null && id >= 0 && id < list.Count ? list[id] : null;
    }

    public static Deity GetDeity(string name)
    {
        List<Deity> list = GetDeities();
        return list != null ? list.Find(d => d != null && d.GetName() == name) : null;
    }

    public static int GetDeityId(Deity deity)
    {
        List<Deity> list = GetDeities();
        return list != null ? list.IndexOf(deity) : -1;
    }

    public static bool GetUnlocked(Deity deity)
    {
        return deity != null && HasInstance() && !Get.m_locked.Contains(deity.GetName());
    }

    public static void SetLocked(Deity deity, bool locked)
    {
        if (deity == null || !HasInstance()) return;
        if (locked) Get.m_locked.Add(deity.GetName());
        else Get.m_locked.Remove(deity.GetName());
    }

    public static int GetRandomUnlockedDeityId()
    {
        List<Deity> list = GetDeities();
        if (list == null) return -1;
        List<int> ids = new List<int>();
        for (int i = 0; i < list.Count; i++)
            if (list[i] != null && GetUnlocked(list[i]) && !list[i].GetIsTrial() && !list[i].GetNeverChooseRandomly()) ids.Add(i);
        return ids.Count > 0 ? ids[UnityEngine.Random.Range(0, ids.Count)] : -1;
    }

    public void AddDeity(Deity deity)
    {
        if (deity != null) m_deities.Add(deity);
    }
}
