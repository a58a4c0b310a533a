// Stand-in for the game's ShuffledIndex.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ShuffledIndex
{
}
