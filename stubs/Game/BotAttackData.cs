// Stand-in for the game's BotAttackData.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BotAttackData
{
}
