// Stand-in for the game's PlayerMonsterData.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerMonsterData
{
}
