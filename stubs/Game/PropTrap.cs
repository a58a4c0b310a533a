// Stand-in for the game's PropTrap.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PropTrap : Prop
{
}
