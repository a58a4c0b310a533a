// Stand-in for the game's AudioCue.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioCue : MonoBehaviour
{
}
