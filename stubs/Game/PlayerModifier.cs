// Stand-in for the game's PlayerModifier: a modifier on one of a player's stats.
using System;

[Serializable]
public class PlayerModifier : ValueModifier
{
    // The stat changed. The mod names the same stat several ways (and by number):
    // every spelling of one stat shares its value.
    public enum eType
    {
        None = 0,
        MoveSpeed = 2,
        StatChange_MoveSpeed = MoveSpeed,
        MoveSpeedMultiplier = MoveSpeed,
        WalkSpeed = MoveSpeed,
        div_walkspeed = MoveSpeed,
        div_hero_runspeed = MoveSpeed,
        eSPEED = MoveSpeed,
        HASTE = MoveSpeed,
        move = MoveSpeed,
        ms = MoveSpeed,
        Damage = 8,
        DamageAll = Damage,
        eMELEE_DAMAGE = Damage,
        attack = Damage,
        mult_might = Damage,
        GROWTH = Damage,
        CriticalDamage = 9,
        critDamage = CriticalDamage,
        MaxHealth = 12,
        AttackSpeed = 19,
        AttackSpeedMultiplier = AttackSpeed,
        AttackCooldown = AttackSpeed,
        cooldown = AttackSpeed,
        div_aim_CoolDown = AttackSpeed,
        CastSpeed = 20,
        SPELL_CAST_SPEED = CastSpeed,
        PrecogCooldown = CastSpeed,
        CoreThrowSpeed = 21,
        EnemyWaitMult = 22,
        EnemyAttackStatChange = 23,
        DamageResistance = 24,
        eMELEE_RESISTANCE = DamageResistance,
        eRANGED_RESISTANCE = DamageResistance,
        eARMOUR = DamageResistance,
        baseDamageTaken = DamageResistance,
        CooldownSpecial = 28,
        StatChange_SpecialAttackCooldown = CooldownSpecial,
        br = 29,
    }

    public eType m_modify;
}
