// Stand-in for the game's eColour.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum eColour
{
}
