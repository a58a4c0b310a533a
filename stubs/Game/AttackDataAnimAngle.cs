// Stand-in for the game's AttackDataAnimAngle.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AttackDataAnimAngle
{
}
