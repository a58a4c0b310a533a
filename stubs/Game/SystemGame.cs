// Stand-in for the game's SystemGame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemGame : Singleton<SystemGame>
{
}
