// Stand-in for the game's PropPurchasable.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PropPurchasable : Prop
{
}
