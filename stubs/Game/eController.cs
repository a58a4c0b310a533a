// Stand-in for the game's eController.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum eController
{
}
