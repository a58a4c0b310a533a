// Stand-in for the game's AnimState.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AnimState
{
}
