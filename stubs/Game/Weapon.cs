// Stand-in for the game's Weapon: a hero weapon prefab (attacks, clips, combos, shop data).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Weapon : MonoBehaviour, IPurchasable
{
    public string m_weaponName;
    public string m_weaponDescription;
    public float m_cost;
    public ePurchasableType m_purchasableType = ePurchasableType.Weapon1HMelee;
    public exSpriteAnimClip m_animationIdle;
    public exSpriteAnimClip m_animationRun;
    public exSpriteAnimClip m_animationIdleMagic;
    public exSpriteAnimClip m_animationRunMagic;
    public exSpriteAnimClip m_animationPurchasableBubble;
    public List<AttackData> m_attacks = new List<AttackData>();
    public List<DamageEffectData> m_attackDamageEffects = new List<DamageEffectData>();
    public List<Combo> m_combos = new List<Combo>();
    public float m_relativeDamage = 1f;
    public float m_relativeSpeed = 1f;
    public float m_relativeRange = 1f;
    public List<WeaponMagic> m_magic = new List<WeaponMagic>();
    public MinMaxRange m_magicLevelRange = new MinMaxRange(0f);
    public MinMaxRange m_magicChanceRange = new MinMaxRange(0f);
    public List<SpecialAttackData> m_specialAttacks = new List<SpecialAttackData>();
    public float m_chanceOfStatus;
    public float m_chanceOfOwnerStatus;
    public bool m_shouldBotPurchase = true;

    public ePurchasableType GetPurchasableType()
    {
        return m_purchasableType;
    }

    public exSpriteAnimClip GetPurchasableAnim()
    {
        return m_animationPurchasableBubble;
    }

    public string GetDisplayName()
    {
        return m_weaponName;
    }

    public string GetDescription()
    {
        return m_weaponDescription;
    }

    public float GetCost()
    {
        return m_cost;
    }
}
