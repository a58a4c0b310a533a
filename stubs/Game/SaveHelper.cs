// Stand-in for the game's SaveHelper.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class SaveHelper
{
}
