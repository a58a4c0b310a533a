// Stand-in for the game's AnimStateAction: a message an animation state sends to an object.
using System;
using UnityEngine;

[Serializable]
public class AnimStateAction
{
    public GameObject m_target;
    public string m_message;
}
