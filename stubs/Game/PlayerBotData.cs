// Stand-in for the game's PlayerBotData: the input a bot player gives its body.
using System;
using UnityEngine;

[Serializable]
public class PlayerBotData
{
    private Vector2 m_inputMove;
    private bool m_inputAttack;
    private bool m_inputSpecial;

    public void SetInput(Vector2 move, bool attack, bool special)
    {
        m_inputMove = move;
        m_inputAttack = attack;
        m_inputSpecial = special;
    }

    public Vector2 GetInputMove()
    {
        return m_inputMove;
    }

    public bool GetInputAttack()
    {
        return m_inputAttack;
    }

    public bool GetInputSpecial()
    {
        return m_inputSpecial;
    }
}
