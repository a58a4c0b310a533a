// Stand-in for the game's SystemTutorial.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemTutorial : Singleton<SystemTutorial>
{
}
