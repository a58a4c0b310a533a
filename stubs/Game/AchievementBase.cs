// Stand-in for the game's AchievementBase: one achievement; Unlock marks it unlocked.
using UnityEngine;

public class AchievementBase : MonoBehaviour
{
    public string m_id;
    public string m_name;
    public string m_description;
    private bool m_unlocked;

    public void Unlock()
    {
        m_unlocked = true;
    }

    public bool GetUnlocked()
    {
        return m_unlocked;
    }
}
