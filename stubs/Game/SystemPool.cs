// Stand-in for the game's SystemPool: spawns copies of prefabs and takes them away again.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemPool : Singleton<SystemPool>
{
    public static GameObject Spawn(GameObject prefab, Vector3 position)
    {
        return Spawn(prefab, position, Quaternion.identity);
    }

    public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        GameObject go = SpawnBegin(prefab, position, rotation);
        SpawnFinalize(go);
        return go;
    }

    public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
    {
        GameObject go = SpawnBegin(prefab, position, rotation);
        if (go != null && parent != null) go.transform.parent = parent;
        SpawnFinalize(go);
        return go;
    }

    // A spawned copy, in play, that takes the caller's messages (its spawner) before SpawnFinalize.
    public static GameObject SpawnBegin(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if (prefab == null) return null;
        GameObject go = SpawnInternal(prefab);
        go.transform.position = position;
        go.transform.rotation = rotation;
        go.SetActive(true);
        return go;
    }

    public static void SpawnFinalize(GameObject instance)
    {
        if (instance != null) instance.SetActive(true);
    }

    private static GameObject SpawnInternal(GameObject prefab)
    {
        bool was = prefab.activeSelf;
        if (was) prefab.SetActive(false);
        GameObject go = UnityEngine.Object.Instantiate(prefab);
        if (was) prefab.SetActive(true);
        go.name = prefab.name;
        return go;
    }

    public static void Despawn(GameObject instance)
    {
        if (instance == null) return;
        instance.SetActive(false);
        UnityEngine.Object.Destroy(instance);
    }
}
