// Stand-in for the game's SystemBalance: the game's tuning numbers.
using System;
using UnityEngine;

public class SystemBalance : Singleton<SystemBalance>
{
    public static float EctoplasmFodderCost = 10f;
}
