// Stand-in for the game's ePurchasableType.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum ePurchasableType
{
}
