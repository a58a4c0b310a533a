// Stand-in for the game's SystemUnlocks.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemUnlocks : Singleton<SystemUnlocks>
{
}
