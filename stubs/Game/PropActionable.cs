// Stand-in for the game's PropActionable: a prop that plays a clip and a sound when used.
using System;
using UnityEngine;

public class PropActionable : Prop
{
    public exSpriteAnimClip m_animationAction;
    public AudioCue m_soundAction;

    public override bool OnAction(Player actioner, bool altButton)
    {
        if (!base.OnAction(actioner, altButton)) return false;
        if (m_soundAction != null) m_soundAction.Play();
        exSpriteAnimation anim = GetComponent<exSpriteAnimation>();
        if (anim != null && m_animationAction != null)
        {
            if (anim.GetAnimation(m_animationAction.name) == null) anim.AddAnimation(m_animationAction);
            anim.Play(m_animationAction.name);
        }
        return true;
    }
}
