// Stand-in for the game's SaveHelper: reads or writes one user's save values by key (Sync does
// whichever the helper is doing).
using System;
using System.Collections.Generic;
using UnityEngine;

public class SaveHelper
{
    private UserData m_userData;
    private bool m_loading;
    private Dictionary<string, object> m_values;

    public SaveHelper(UserData userData, Dictionary<string, object> values, bool loading)
    {
        m_userData = userData;
        m_values = values ?? new Dictionary<string, object>();
        m_loading = loading;
    }

    public UserData GetUserData()
    {
        return m_userData;
    }

    public bool GetLoading()
    {
        return m_loading;
    }

    public Dictionary<string, object> GetValues()
    {
        return m_values;
    }

    public void Sync<T>(string key, ref T value)
    {
        if (!m_loading)
        {
            m_values[key] = value;
            return;
        }
        object v;
        if (m_values.TryGetValue(key, out v) && v is T) value = (T)v;
    }
}
