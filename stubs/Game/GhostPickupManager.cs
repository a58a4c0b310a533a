// Stand-in for the game's GhostPickupManager.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GhostPickupManager : MonoBehaviour
{
}
