// Stand-in for the game's Attacks.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Attacks
{
}
