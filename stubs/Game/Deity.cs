// Stand-in for the game's Deity.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Deity
{
}
