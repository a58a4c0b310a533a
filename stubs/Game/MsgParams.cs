// Stand-in for the game's MsgParams.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MsgParams
{
}
