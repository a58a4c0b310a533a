// Stand-in for the game's AnimState: one state of an AnimStateMachine (clip, sound, objects to
// turn on/off, and the state that follows).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AnimState
{
    public string m_name;
    public exSpriteAnimClip m_animation;
    public AudioCue m_sound;
    public bool m_transitionOnFinish;
    public MinMaxRange m_transitionOnTime = new MinMaxRange(0f);
    public string m_nextState = string.Empty;
    public int m_nextStateId = -1;
    public List<GameObject> m_turnOn = new List<GameObject>();
    public List<GameObject> m_turnOff = new List<GameObject>();
    public List<AnimStateActionAnimate> m_animate = new List<AnimStateActionAnimate>();
    public List<AnimStateAction> m_actions = new List<AnimStateAction>();
}
