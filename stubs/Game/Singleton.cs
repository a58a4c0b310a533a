// Stand-in for the game's Singleton<T>: one live instance of a system, found by Get/Instance.
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T s_instance;

    public static T Instance
    {
        get { return s_instance; }
    }

    public static T Get
    {
        get { return s_instance; }
    }

    public static bool HasInstance()
    {
        return s_instance != null;
    }

    protected virtual void Awake()
    {
        s_instance = this as T;
    }

    protected virtual void OnDestroy()
    {
        if (s_instance == this) s_instance = null;
    }
}
