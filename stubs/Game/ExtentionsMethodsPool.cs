// Stand-in for the game's ExtentionsMethodsPool (spelled so): pool spawn/despawn as GameObject
// extension methods.
using System;
using UnityEngine;

public static class ExtentionsMethodsPool
{
    public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return SystemPool.Spawn(prefab, position, rotation);
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
    {
        return SystemPool.Spawn(prefab, position, rotation, parent);
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position)
    {
        return SystemPool.Spawn(prefab, position);
    }

    public static void Despawn(this GameObject instance)
    {
        SystemPool.Despawn(instance);
    }
}
