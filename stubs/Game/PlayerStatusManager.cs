// Stand-in for the game's PlayerStatusManager.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerStatusManager
{
}
