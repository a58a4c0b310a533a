// Stand-in for the game's PlayerModifier.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerModifier
{
}
