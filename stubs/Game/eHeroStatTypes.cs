// Stand-in for the game's eHeroStatTypes.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum eHeroStatTypes
{
}
