// Stand-in for the game's IAttacksOwner.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IAttacksOwner
{
}
