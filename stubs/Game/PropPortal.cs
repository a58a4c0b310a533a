// Stand-in for the game's boss portal: it stands in the portal room, and from hero level 10 the hero
// goes through it to the boss fight.
using System;
using UnityEngine;

public class PropPortal : Prop
{
    private int m_heroLevelRequired = 10;

    public override bool GetCanAction(PlayerData actioner, bool altButton)
    {
        return actioner != null && actioner.IsHero && actioner.GameData.Level >= m_heroLevelRequired
            && !SystemLevel.GetBossEncounterActive() && base.GetCanAction(actioner, altButton);
    }

    // The hero goes through: the fight with the game's next boss begins in the boss room.
    public override bool OnAction(Player actioner, bool altButton)
    {
        if (!base.OnAction(actioner, altButton)) return false;
        Room bossRoom = SystemLevel.Get.GetMapGenerator().GetRooms().Find(r => r != null && r.m_bossRoom);
        SystemLevel.GetBossEncounter().Start(bossRoom, gameObject, null);
        return true;
    }
}
