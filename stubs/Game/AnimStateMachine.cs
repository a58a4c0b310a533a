// Stand-in for the game's AnimStateMachine: named animation states an object (a portal, a prop)
// moves between, by message or by timing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimStateMachine : MonoBehaviour
{
    public const string STR_MSGSETSTATE = "MsgSetState";

    public List<AnimState> m_states = new List<AnimState>();
    public string m_initialState;
    private int m_current = -1;
    private float m_timeInState;
    private float m_stateLength;

    private void Start()
    {
        if (m_current < 0 && m_states.Count > 0) SetState(string.IsNullOrEmpty(m_initialState) ? m_states[0].m_name : m_initialState);
    }

    public int GetStateId(string name)
    {
        return m_states.FindIndex(s => s != null && s.m_name == name);
    }

    public exSpriteAnimClip GetStateAnimation(int id)
    {
        return id >= 0 && id < m_states.Count && m_states[id] != null ? m_states[id].m_animation : null;
    }

    public string GetStateName()
    {
        return m_current >= 0 && m_current < m_states.Count ? m_states[m_current].m_name : null;
    }

    public void MsgSetState(string name)
    {
        SetState(name);
    }

    public void SetState(string name)
    {
        int id = GetStateId(name);
        if (id < 0) return;
        m_current = id;
        m_timeInState = 0f;
        AnimState s = m_states[id];
        m_stateLength = s.m_transitionOnTime != null ? s.m_transitionOnTime.GetRandom() : 0f;
        foreach (GameObject go in s.m_turnOn) if (go != null) go.SetActive(true);
        foreach (GameObject go in s.m_turnOff) if (go != null) go.SetActive(false);
        exSpriteAnimation anim = GetComponent<exSpriteAnimation>();
        if (anim != null && s.m_animation != null)
        {
            if (anim.GetAnimation(s.m_animation.name) == null) anim.AddAnimation(s.m_animation);
            anim.Play(s.m_animation.name);
        }
        foreach (AnimStateActionAnimate a in s.m_animate)
            if (a != null && a.m_target != null && a.m_animation != null)
            {
                if (a.m_target.GetAnimation(a.m_animation.name) == null) a.m_target.AddAnimation(a.m_animation);
                a.m_target.Play(a.m_animation.name);
            }
        foreach (AnimStateAction a in s.m_actions)
            if (a != null && a.m_target != null && !string.IsNullOrEmpty(a.m_message))
                a.m_target.SendMessage(a.m_message, SendMessageOptions.DontRequireReceiver);
        if (s.m_sound != null) s.m_sound.Play(transform.position);
    }

    private void Update()
    {
        if (m_current < 0 || m_current >= m_states.Count) return;
        AnimState s = m_states[m_current];
        m_timeInState += Time.deltaTime;
        if (string.IsNullOrEmpty(s.m_nextState)) return;
        bool done = s.m_transitionOnFinish
            ? s.m_animation != null && m_timeInState >= s.m_animation.length
            : m_stateLength > 0f && m_timeInState >= m_stateLength;
        if (done) SetState(s.m_nextState);
    }
}
