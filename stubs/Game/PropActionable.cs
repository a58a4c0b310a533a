// Stand-in for the game's PropActionable.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PropActionable : Prop
{
}
