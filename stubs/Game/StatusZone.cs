// Stand-in for the game's StatusZone.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StatusZone : MonoBehaviour
{
}
