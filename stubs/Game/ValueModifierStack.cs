// Stand-in for the game's ValueModifierStack.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ValueModifierStack
{
}
