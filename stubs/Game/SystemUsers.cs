// Stand-in for the game's SystemUsers: the users signed in on this computer.
using System.Collections.Generic;
using UnityEngine;

public class SystemUsers : Singleton<SystemUsers>
{
    private List<UserData> m_users = new List<UserData>();

    protected override void Awake()
    {
        base.Awake();
        if (m_users.Count == 0) m_users.Add(new UserData("User1"));
    }

    public List<UserData> GetUsers()
    {
        return m_users;
    }

    public UserData AddUser(string uid)
    {
        UserData user = m_users.Find(u => u.GetUid() == uid);
        if (user == null) m_users.Add(user = new UserData(uid));
        return user;
    }

    // The uid of the first user: the one an empty uid stands for.
    public static string GetCurrentUid()
    {
        List<UserData> users = Instance.m_users;
        return users.Count > 0 ? users[0].GetUid() : string.Empty;
    }
}
