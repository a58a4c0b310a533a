// Stand-in for the game's SystemBalance.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemBalance : Singleton<SystemBalance>
{
}
