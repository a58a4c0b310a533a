// Stand-in for the game's ScreenAlign.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScreenAlign : MonoBehaviour
{
}
