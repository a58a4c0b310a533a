// Stand-in for the game's MenuCamera: marks the camera the menus are drawn with.
using UnityEngine;

public class MenuCamera : MonoBehaviour
{
}
