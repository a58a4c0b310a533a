// Stand-in for the game's AnimStateActionAnimate: a clip an animation state plays on another object.
using System;
using UnityEngine;

[Serializable]
public class AnimStateActionAnimate
{
    public exSpriteAnimation m_target;
    public exSpriteAnimClip m_animation;
}
