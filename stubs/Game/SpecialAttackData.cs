// Stand-in for the game's SpecialAttackData.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpecialAttackData
{
}
