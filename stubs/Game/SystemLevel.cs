// Stand-in for the game's SystemLevel.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemLevel : Singleton<SystemLevel>
{
}
