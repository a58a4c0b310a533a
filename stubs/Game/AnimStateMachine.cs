// Stand-in for the game's AnimStateMachine.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimStateMachine : MonoBehaviour
{
}
