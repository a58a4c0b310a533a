// Stand-in for the game's SaveHelper: reads or writes one user's save values by key (Sync does
// whichever the helper is doing).
using System;
using System.Collections.Generic;
using UnityEngine;

public class SaveHelper
{
    // One user's save being read (loading) or written: each Sync reads the key into the value, or
    // writes the value under the key.
    private readonly bool m_loading;
    private readonly UserData m_userData;
    private readonly Dictionary<string, object> m_data;

    public SaveHelper(bool loading, UserData userData, Dictionary<string, object> data)
    {
        m_loading = loading;
        m_userData = userData;
        m_data = data ?? new Dictionary<string, object>();
    }

    public bool GetLoading() { return m_loading; }
    public UserData GetUserData() { return m_userData; }
    public Dictionary<string, object> GetData() { return m_data; }

    public void Sync(string key, ref int value) { value = SyncValue(key, value); }
    public void Sync(string key, ref float value) { value = SyncValue(key, value); }
    public void Sync(string key, ref bool value) { value = SyncValue(key, value); }
    public void Sync(string key, ref string value) { value = SyncValue(key, value); }

    private T SyncValue<T>(string key, T value)
    {
        if (!m_loading) { m_data[key] = value; return value; }
        object saved;
        return m_data.TryGetValue(key, out saved) && saved is T ? (T)saved : value;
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
