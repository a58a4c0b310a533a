// Stand-in for the game's vector extension methods: a copy of a vector with one component replaced.
using UnityEngine;

public static class ExtentionsMethods
{
    public static Vector3 WithX(this Vector3 v, float x)
    {
        return new Vector3(x, v.y, v.z);
    }
}
