// Stand-in for the game's DepthHandler.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DepthHandler : MonoBehaviour
{
}
