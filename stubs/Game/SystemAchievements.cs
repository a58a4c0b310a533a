// Stand-in for the game's SystemAchievements.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemAchievements : Singleton<SystemAchievements>
{
}
