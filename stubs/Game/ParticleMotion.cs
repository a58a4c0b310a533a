// Stand-in for the game's ParticleMotion.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ParticleMotion : MonoBehaviour
{
}
