// Stand-in for the game's HeroStatModifier.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class HeroStatModifier
{
}
