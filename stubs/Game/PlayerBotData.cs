// Stand-in for the game's PlayerBotData: the input a bot player gives its body.
using System;
using UnityEngine;

[Serializable]
public class PlayerBotData
{
    private Vector2 m_inputMove;
    private bool m_inputAttack;
    private bool m_inputSpecial;
    private int m_inputFrame;

    public void SetInput(Vector2 move, bool attack, bool special)
    {
        m_inputMove = move;
        m_inputAttack = attack;
        m_inputSpecial = special;
        m_inputFrame = Time.frameCount;
    }

    public Vector2 GetInputMove()
    {
        return m_inputMove;
    }

    // The bot's Update gives its attack and special each frame, after its body has read them (the Bot joins the
    // body after the Player): they hold until the next frame's read, so a bot whose Update stops gives neither.
    public bool GetInputAttack()
    {
        return m_inputAttack && Time.frameCount - m_inputFrame <= 1;
    }

    public bool GetInputSpecial()
    {
        return m_inputSpecial && Time.frameCount - m_inputFrame <= 1;
    }
}
