// Stand-in for the game's MenuStateAction: a message sent to an object when a menu state is entered.
using System;
using UnityEngine;

[Serializable]
public class MenuStateAction
{
    public GameObject m_target;
    public string m_message;

    public void Run()
    {
        if (m_target != null && !string.IsNullOrEmpty(m_message))
            m_target.SendMessage(m_message, SendMessageOptions.DontRequireReceiver);
    }
}
