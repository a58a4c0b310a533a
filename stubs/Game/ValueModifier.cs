// Stand-in for the game's ValueModifier.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ValueModifier
{
}
