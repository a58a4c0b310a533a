// Stand-in for the game's exSpriteBase (ex2D sprite library).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class exSpriteBase : exPlane
{
}
