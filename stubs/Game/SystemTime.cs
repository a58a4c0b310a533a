// Stand-in for the game's SystemTime.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemTime : Singleton<SystemTime>
{
}
