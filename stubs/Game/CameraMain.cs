// Stand-in for the game's CameraMain.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraMain : MonoBehaviour
{
}
