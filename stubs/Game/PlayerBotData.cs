// Stand-in for the game's PlayerBotData.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerBotData
{
}
