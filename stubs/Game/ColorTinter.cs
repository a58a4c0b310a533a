// Stand-in for the game's ColorTinter.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ColorTinter : ColorTinterBase
{
}
