// Stand-in for the game's ActiveStatus.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ActiveStatus
{
}
