// Stand-in for the game's PlayerBotData: the input a bot player gives its body.
using System;
using UnityEngine;

[Serializable]
public class PlayerBotData
{
    private Vector2 m_inputMove;
    private bool m_inputAttack;

    public void SetInput(Vector2 move, bool attack)
    {
        m_inputMove = move;
        m_inputAttack = attack;
    }

    public Vector2 GetInputMove()
    {
        return m_inputMove;
    }

    public bool GetInputAttack()
    {
        return m_inputAttack;
    }
}
