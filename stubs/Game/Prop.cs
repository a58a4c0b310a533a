// Stand-in for the game's Prop: an object in a room a player can act on (chest, shrine, trap...).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Prop : MonoBehaviour
{
    public string m_actionText = "Use";
    private bool m_canAction = true;

    public Room GetRoom()
    {
        return GetComponentInParent<Room>();
    }

    public bool IsCurrentRoom()
    {
        Room r = GetRoom();
        return r != null && r == SystemLevel.GetCurrentRoom();
    }

    public virtual Vector2 GetActionCenterPoint()
    {
        return transform.position;
    }

    public virtual bool GetPlayScaleBounceOnAction()
    {
        return true;
    }

    public virtual string GetActionText()
    {
        return m_actionText;
    }

    public virtual bool GetCanAction(PlayerData actioner, bool altButton)
    {
        return m_canAction && actioner != null && !altButton;
    }

    // A player stands at the prop: whether it offers itself to them.
    public virtual bool OnPlayerCanAction(PlayerData actioner, bool altButton)
    {
        return GetCanAction(actioner, altButton);
    }

    public virtual bool OnAction(Player actioner, bool altButton)
    {
        if (actioner == null || !GetCanAction(actioner.GetPlayerData(), altButton)) return false;
        actioner.AddProp(this);
        return true;
    }

    public void DisableAction()
    {
        m_canAction = false;
    }

    public void EnableAction()
    {
        m_canAction = true;
    }

    public virtual void OnActionBounce()
    {
    }
}
