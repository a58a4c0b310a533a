// Stand-in for the game's WeaponMagic.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WeaponMagic
{
}
