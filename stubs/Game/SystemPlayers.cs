// Stand-in for the game's SystemPlayers.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemPlayers : Singleton<SystemPlayers>
{
}
