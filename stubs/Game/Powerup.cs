// Stand-in for the game's Powerup: an item (spell, potion, artifact) a hero collects: its
// modifiers, stat points, effects and special attack.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Powerup : MonoBehaviour, IPurchasable
{
    public enum eStackType
    {
        Stackable = 0,
        Swappable = 1,
        Unique = 2,
    }

    public string m_displayName;
    public string m_description;
    public float m_cost;
    public ePurchasableType m_purchasableType = ePurchasableType.Spell;
    public eStackType m_stackType = eStackType.Swappable;
    private AttackData m_specialAttack;
    private List<DamageEffectData> m_specialAttackDamageEffects = new List<DamageEffectData>();
    private float m_specialAttackChargeTime = 5f;
    private List<DamageEffectData> m_effects = new List<DamageEffectData>();
    private List<PlayerModifier> m_modifiers = new List<PlayerModifier>();
    private List<HeroStatModifier> m_heroStatModifiers = new List<HeroStatModifier>();
    private exSpriteAnimClip m_animPurchasableBubble;
    private exSpriteAnimClip m_guiIcon;
    private bool m_shouldBotPurchase = true;
    private float m_activateTimer;
    private GameObject m_owner;
    private Powerup m_prefab;

    // A hero collects a powerup: its modifiers and stat points go on, a swappable one takes the
    // hand (the held one drops), one picked up (not a god's gift) is found in the library, and an
    // instance follows the body. Returns that instance.
    public static Powerup Collect(Powerup powerupPrefab, PlayerData player, bool fromDeity, bool silent)
    {
        if (powerupPrefab == null || player == null || player.GameData == null) return null;
        PlayerGameData gd = player.GameData;
        if (powerupPrefab.m_stackType == eStackType.Unique && gd.HasPowerup(powerupPrefab)) return null;
        if (powerupPrefab.m_stackType == eStackType.Swappable)
        {
            Powerup held = gd.GetPowerupSwappablePrefab();
            if (held != null) gd.RemovePowerupPrefab(held);
        }
        gd.AddPowerupPrefab(powerupPrefab);
        ApplyPowerupModifiers(powerupPrefab, player);
        if (!fromDeity) SystemLibrary.OnEntryFound(player, powerupPrefab.gameObject, null);
        Powerup inst = gd.InstantiatePowerup(powerupPrefab, player.GameObject);
        return inst;
    }

    private static void ApplyPowerupModifiers(Powerup powerup, PlayerData player)
    {
        if (powerup == null || player == null || player.GameData == null) return;
        foreach (PlayerModifier m in powerup.m_modifiers) player.GameData.AddBaseModifier(powerup.name, m);
        foreach (HeroStatModifier h in powerup.m_heroStatModifiers)
            if (h != null) player.GameData.IncrementHeroStat(h.m_type, h.m_amount);
    }

    public void Initialise(GameObject owner, Powerup prefab)
    {
        m_owner = owner;
        m_prefab = prefab;
        m_activateTimer = 0f;
        Player p = owner != null ? owner.GetComponent<Player>() : null;
        if (p != null && m_specialAttack != null && p.GetAttackComponent() != null)
        {
            p.GetAttackComponent().SetSpecialAttack(m_specialAttack, m_specialAttackDamageEffects);
            p.SetHasSpecialAttack(true);
        }
        if (owner != null) transform.parent = owner.transform;
    }

    private void Update()
    {
        m_activateTimer += Time.deltaTime;
    }

    public void OnSpecial()
    {
        m_activateTimer = 0f;
    }

    public Powerup GetPrefab()
    {
        return m_prefab;
    }

    public GameObject GetOwner()
    {
        return m_owner;
    }

    public eStackType GetStackType()
    {
        return m_stackType;
    }

    public float GetSpecialChargeTime()
    {
        return m_specialAttackChargeTime;
    }

    public AttackData GetSpecialAttack()
    {
        return m_specialAttack;
    }

    public List<DamageEffectData> GetEffects()
    {
        return m_effects;
    }

    public ePurchasableType GetPurchasableType()
    {
        return m_purchasableType;
    }

    public exSpriteAnimClip GetPurchasableAnim()
    {
        return m_animPurchasableBubble;
    }

    public exSpriteAnimClip GetGuiIcon()
    {
        return m_guiIcon;
    }

    public string GetDisplayName()
    {
        return m_displayName;
    }

    public string GetDescription()
    {
        return m_description;
    }

    public float GetCost()
    {
        return m_cost;
    }

    public bool GetShouldBotPurchase()
    {
        return m_shouldBotPurchase;
    }
}
