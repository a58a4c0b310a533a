// Stand-in for the game's Singleton<T>: one live instance of a system, found by Get/Instance.
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T s_instance;

    public static T Instance
    {
        get { return Get(); }
    }

    public static T Get()
    {
        return s_instance;
    }

    public static bool HasInstance()
    {
        return Get() != null;
    }

    protected virtual void Awake()
    {
        s_instance = this as T;
    }
}
