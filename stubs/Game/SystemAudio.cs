// Stand-in for the game's SystemAudio.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemAudio : Singleton<SystemAudio>
{
}
