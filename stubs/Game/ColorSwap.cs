// Stand-in for the game's ColorSwap.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ColorSwap
{
}
