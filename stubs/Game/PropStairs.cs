// Stand-in for the game's stairs down: they stand in a room of each floor, and the hero who uses them
// goes down to the run's next floor.
using UnityEngine;

public class PropStairs : Prop
{
    public override bool GetCanAction(PlayerData actioner, bool altButton)
    {
        return actioner != null && actioner.IsHero && base.GetCanAction(actioner, altButton);
    }

    // The hero goes down: the run's next floor starts.
    public override bool OnAction(Player actioner, bool altButton)
    {
        if (!base.OnAction(actioner, altButton)) return false;
        SystemGame.Get.NextLevel();
        return true;
    }
}
