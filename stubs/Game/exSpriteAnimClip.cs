// Stand-in for the game's exSpriteAnimClip (ex2D sprite library).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class exSpriteAnimClip : UnityEngine.Object
{
}
