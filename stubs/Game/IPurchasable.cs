// Stand-in for the game's IPurchasable.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IPurchasable
{
}
