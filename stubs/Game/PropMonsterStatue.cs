// Stand-in for the game's PropMonsterStatue.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PropMonsterStatue : Prop
{
}
