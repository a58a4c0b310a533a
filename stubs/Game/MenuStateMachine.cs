// Stand-in for the game's MenuStateMachine: a menu's named states; entering one turns its objects on
// and off and tells the menu (OnEnterState); Accept/Back move to the next/back state where the state
// says so (else the following/preceding one); each frame the menu hears OnUpdateState(state).
using System.Collections.Generic;
using UnityEngine;

public class MenuStateMachine : MonoBehaviour
{
    public List<MenuState> m_states = new List<MenuState>();
    private int m_playerId = -1;
    private int m_state = -1;
    private int m_queuedState = -1;

    private void Start()
    {
        ResolveStateIds();
        if (m_state < 0 && m_states.Count > 0) SetState(0);
    }

    public void ResolveStateIds()
    {
        foreach (MenuState s in m_states)
        {
            if (s == null) continue;
            s.m_nextStateId = string.IsNullOrEmpty(s.m_nextState) ? -1 : GetStateId(s.m_nextState);
            s.m_backStateId = string.IsNullOrEmpty(s.m_backState) ? -1 : GetStateId(s.m_backState);
        }
    }

    public void SetPlayerId(int playerId)
    {
        m_playerId = playerId;
    }

    public int GetPlayerId()
    {
        return m_playerId;
    }

    public int GetState()
    {
        return m_state;
    }

    public string GetStateName()
    {
        return m_state >= 0 && m_state < m_states.Count && m_states[m_state] != null ? m_states[m_state].m_name : string.Empty;
    }

    public int GetStateId(string name)
    {
        return m_states.FindIndex(s => s != null && s.m_name == name);
    }

    public void SetState(string name)
    {
        int id = GetStateId(name);
        if (id >= 0) SetState(id);
    }

    public void SetState(int id)
    {
        if (id < 0 || id >= m_states.Count || m_states[id] == null) return;
        MenuState s = m_states[id];
        foreach (GameObject go in s.m_turnOff) if (go != null) go.SetActive(false);
        foreach (GameObject go in s.m_turnOn) if (go != null) go.SetActive(true);
        m_state = id;
        m_queuedState = -1;
        foreach (MenuStateActionAnimate a in s.m_animate) if (a != null) a.Run();
        foreach (MenuStateAction a in s.m_actions) if (a != null) a.Run();
        SendMessage("OnEnterState", SendMessageOptions.DontRequireReceiver);
    }

    // The state is entered at the next Update.
    public void QueueState(string name)
    {
        m_queuedState = GetStateId(name);
    }

    // A menu's part asks for a state (entered at the next Update).
    private void MsgQueueState(string name)
    {
        QueueState(name);
    }

    private void Update()
    {
        if (m_queuedState >= 0) SetState(m_queuedState);
        if (m_state < 0 || m_state >= m_states.Count || m_states[m_state] == null) return;
        MenuState s = m_states[m_state];
        // a state with no next (back) state of its own moves on to the one after (before) it in the list
        int next = s.m_nextStateId >= 0 ? s.m_nextStateId : m_state + 1 < m_states.Count ? m_state + 1 : -1;
        int back = s.m_backStateId >= 0 ? s.m_backStateId : m_state - 1;
        if (s.m_transitionOnInput && next >= 0 && Down(eInput.Accept)) SetState(next);
        else if (s.m_backTransitionOnInput && back >= 0 && Down(eInput.Back)) SetState(back);
        SendMessage("OnUpdateState", GetStateName(), SendMessageOptions.DontRequireReceiver);
    }

    private bool Down(eInput input)
    {
        return m_playerId >= 0 ? SystemInput.InputDown(input, m_playerId) : SystemInput.InputDown(input);
    }
}
