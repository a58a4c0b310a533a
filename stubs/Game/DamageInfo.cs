// Stand-in for the game's DamageInfo.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DamageInfo
{
}
