// Stand-in for the game's PlayerSetup.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerSetup
{
}
