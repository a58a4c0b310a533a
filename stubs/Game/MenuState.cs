// Stand-in for the game's MenuState: one named state of a MenuStateMachine: what it turns on and off,
// what it plays and runs when entered, and where input takes it.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MenuState
{
    public string m_name;
    public List<GameObject> m_turnOn = new List<GameObject>();
    public List<GameObject> m_turnOff = new List<GameObject>();
    public List<MenuStateActionAnimate> m_animate = new List<MenuStateActionAnimate>();
    public List<MenuStateAction> m_actions = new List<MenuStateAction>();
    public string m_nextState = string.Empty;
    public string m_backState = string.Empty;
    public int m_nextStateId = -1;
    public int m_backStateId = -1;
    public bool m_transitionOnInput;
    public bool m_backTransitionOnInput;
}
