// Stand-in for the game's DamageEffectData.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DamageEffectData
{
}
