// Stand-in for the game's PropFodder.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PropFodder : Prop
{
}
