// Stand-in for the game's ExtentionsMethodsPool.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class ExtentionsMethodsPool
{
}
