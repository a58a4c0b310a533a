// Stand-in for the game's DamageSource.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DamageSource
{
}
