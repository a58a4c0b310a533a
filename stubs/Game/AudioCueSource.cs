// Stand-in for the game's AudioCueSource.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioCueSource : MonoBehaviour
{
}
