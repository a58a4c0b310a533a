// Stand-in for the game's SpawnGroup.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnGroup : MonoBehaviour
{
}
