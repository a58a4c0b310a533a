// Stand-in for the game's MenuStateActionAnimate: an animation played when a menu state is entered.
using System;
using UnityEngine;

[Serializable]
public class MenuStateActionAnimate
{
    public exSpriteAnimation m_target;
    public string m_animation;

    public void Run()
    {
        if (m_target != null && !string.IsNullOrEmpty(m_animation)) m_target.Play(m_animation);
    }
}
