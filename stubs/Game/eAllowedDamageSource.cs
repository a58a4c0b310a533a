// Stand-in for the game's eAllowedDamageSource.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum eAllowedDamageSource
{
}
