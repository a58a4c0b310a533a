// Stand-in for the game's SystemMain.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemMain : Singleton<SystemMain>
{
}
