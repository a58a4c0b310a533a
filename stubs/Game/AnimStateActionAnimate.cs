// Stand-in for the game's AnimStateActionAnimate.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AnimStateActionAnimate
{
}
