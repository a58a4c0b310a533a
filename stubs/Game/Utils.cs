// Stand-in for the game's Utils.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class Utils
{
}
