// Stand-in for the game's TimedList<T>: items that each stay listed for a time.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TimedList<T>
{
}
