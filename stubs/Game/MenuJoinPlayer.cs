// Stand-in for the game's MenuJoinPlayer: one player's panel of the join screen: press to join, then
// pick a god (m_deitySelect); its states are Join, Menu, Options, Controls, InputBinding, InputDiagram.
using UnityEngine;

public class MenuJoinPlayer : MonoBehaviour
{
    private int m_playerId;
    private PlayerData m_data;
    private MenuStateMachine m_states;
    private exSpriteAnimation m_inputDiagram;
    private MenuDeitySelectPlayer m_deitySelect;
    private MenuJoinOptions m_options;

    public void SetPlayerId(int playerId)
    {
        m_playerId = playerId;
        if (m_states != null) m_states.SetPlayerId(playerId);
    }

    private void OnEnterState()
    {
        if (m_data == null) m_data = SystemPlayers.GetPlayer(m_playerId);
        string state = m_states != null ? m_states.GetStateName() : string.Empty;
        if (m_inputDiagram != null) m_inputDiagram.gameObject.SetActive(state == "InputDiagram");
    }

    public PlayerData GetPlayerData()
    {
        return m_data;
    }
}
