// Stand-in for the game's ColorTinterBase.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ColorTinterBase : MonoBehaviour
{
}
