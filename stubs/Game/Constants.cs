// Stand-in for the game's Constants.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Constants : Singleton<Constants>
{
}
