// Stand-in for the game's Glitch: the component that makes a sprite (the god portrait) flicker with a
// glitch effect while it is enabled.
using UnityEngine;

public class Glitch : MonoBehaviour
{
}
