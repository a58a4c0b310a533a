// Stand-in for the game's PlayerGameData.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerGameData
{
}
