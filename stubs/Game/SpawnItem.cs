// Stand-in for the game's SpawnItem.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpawnItem
{
}
