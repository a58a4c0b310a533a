// Stand-in for the game's SystemPool.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemPool : Singleton<SystemPool>
{
}
