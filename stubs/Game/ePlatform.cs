// Stand-in for the game's ePlatform.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum ePlatform
{
}
