// Stand-in for the game's MsgParams: the argument a pickup sends with its message.
using System;
using UnityEngine;

[Serializable]
public class MsgParams
{
    public GameObject m_object;
    public float m_float;
    public int m_int;
    public string m_string;
}
