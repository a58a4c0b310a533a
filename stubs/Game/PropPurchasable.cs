// Stand-in for the game's PropPurchasable: a shop pedestal showing one item for sale.
using System;
using UnityEngine;

public class PropPurchasable : Prop
{
    private IPurchasable m_purchasable;
    private bool m_sold;

    public void SetPurchasable(IPurchasable purchasable)
    {
        m_purchasable = purchasable;
        m_sold = false;
        exSprite spr = GetComponent<exSprite>();
        exSpriteAnimClip clip = purchasable != null ? purchasable.GetPurchasableAnim() : null;
        if (spr != null && clip != null && clip.frameInfos.Count > 0)
            spr.SetSprite(clip.frameInfos[0].atlas, clip.frameInfos[0].index, false);
    }

    public IPurchasable GetPurchasable()
    {
        return m_purchasable;
    }

    public override string GetActionText()
    {
        return m_purchasable != null ? m_purchasable.GetDisplayName() : base.GetActionText();
    }

    public override bool GetCanAction(PlayerData actioner, bool altButton)
    {
        return !m_sold && m_purchasable != null && actioner != null && actioner.IsHero
            && actioner.Gold >= m_purchasable.GetCost() && base.GetCanAction(actioner, altButton);
    }

    // The hero buys the item.
    public override bool OnAction(Player actioner, bool altButton)
    {
        PlayerData pd = actioner != null ? actioner.GetPlayerData() : null;
        if (pd == null || !GetCanAction(pd, altButton)) return false;
        pd.SpendGold(Mathf.RoundToInt(m_purchasable.GetCost()));
        Powerup pu = m_purchasable as Powerup;
        Weapon w = m_purchasable as Weapon;
        if (pu != null) Powerup.Collect(pu, pd, false, false);
        else if (w != null)
        {
            WeaponData data = new WeaponData();
            data.Init(w);
            actioner.ChangeWeapon(data);
        }
        m_sold = true;
        return true;
    }
}
