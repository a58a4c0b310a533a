// Stand-in for the game's SystemDeity.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemDeity : Singleton<SystemDeity>
{
}
