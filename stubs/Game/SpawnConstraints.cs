// Stand-in for the game's SpawnConstraints.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpawnConstraints
{
}
