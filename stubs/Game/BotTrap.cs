// Stand-in for the game's BotTrap.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BotTrap : MonoBehaviour
{
}
