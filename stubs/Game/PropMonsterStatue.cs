// Stand-in for the game's PropMonsterStatue: a statue of a monster a monster player can wake and
// become.
using System;
using UnityEngine;

public class PropMonsterStatue : Prop
{
    private Player m_prefabMonster;
    private bool m_used;

    private void Start()
    {
        exSprite spr = GetComponent<exSprite>();
        exSpriteAnimClip clip = m_prefabMonster != null ? m_prefabMonster.GetAnimationStatue() : null;
        if (spr != null && clip != null && clip.frameInfos.Count > 0)
            spr.SetSprite(clip.frameInfos[0].atlas, clip.frameInfos[0].index, false);
    }

    public void SetMonster(Player monster)
    {
        m_prefabMonster = monster;
    }

    public Player GetMonster()
    {
        return m_prefabMonster;
    }

    public override bool GetCanAction(PlayerData actioner, bool altButton)
    {
        return !m_used && m_prefabMonster != null && actioner != null && !actioner.IsHero && base.GetCanAction(actioner, altButton);
    }

    // The monster player becomes the statue's monster.
    public override bool OnAction(Player actioner, bool altButton)
    {
        PlayerData pd = actioner != null ? actioner.GetPlayerData() : null;
        if (pd == null || !GetCanAction(pd, altButton) || !Singleton<SystemLevel>.HasInstance()) return false;
        if (!SystemLevel.Get.SpawnMonster(pd, m_prefabMonster.gameObject, transform.position, true)) return false;
        m_used = true;
        DisableAction();
        return true;
    }
}
