// Stand-in for the game's MinMaxRange.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MinMaxRange
{
}
