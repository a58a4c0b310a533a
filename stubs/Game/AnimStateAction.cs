// Stand-in for the game's AnimStateAction.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AnimStateAction
{
}
