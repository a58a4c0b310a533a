// Stand-in for the game's DamageEffectData: one effect an attack (or death, hit, status) spawns.
using System;
using UnityEngine;

[Serializable]
public class DamageEffectData
{
    // Where the effect appears. The game's points keep distinct values; every other spelling the mod
    // uses shares the value of the point it means (its default point, ANY_OBJECT, it also calls
    // Relative, Self, Owner...).
    public enum eSpawnPoint
    {
        ANY_OBJECT = 0,
        DEFAULT = ANY_OBJECT,
        Default = ANY_OBJECT,
        Relative = ANY_OBJECT,
        None = ANY_OBJECT,
        Self = ANY_OBJECT,
        Owner = ANY_OBJECT,
        OwnerTr = ANY_OBJECT,
        Body = ANY_OBJECT,
        Entity = ANY_OBJECT,
        MonsterPosition = ANY_OBJECT,
        SelfOriented = ANY_OBJECT,
        SelfOrientedCenter = ANY_OBJECT,
        Face = ANY_OBJECT,
        Feet_Front = ANY_OBJECT,
        Bottom = ANY_OBJECT,
        Top = ANY_OBJECT,
        Beneath = ANY_OBJECT,
        Target = 1,
        AtTarget = Target,
        AtTargetPosition = Target,
        OnTarget = Target,
        Enemy = Target,
        Hero = Target,
        Player = Target,
        PLAYER = Target,
        ONTO_PLAYER = Target,
        WeaponTarget = Target,
        Hazard = Target,
        ATTACK_NODE = 2,
        ANY = 3,
        ORIGIN = 4,
        OWNS_ATTACK = 5,
        ONTO_ATTACKING_MONSTER = 6,
        EFFECTOR = 7,
    }

    public GameObject m_object;
    public bool m_attach;
    public bool m_detatchOnAnimEnd;
    public bool m_destroyOnAnimEnd;
    public MinMaxRange m_offsetX = new MinMaxRange(0f);
    public MinMaxRange m_offsetY = new MinMaxRange(0f);
    public MinMaxRange m_angle = new MinMaxRange(0f);
    public MinMaxRange m_spawnDelay = new MinMaxRange(0f);
    public MinMaxRange m_scaleX = new MinMaxRange(1f);
    public MinMaxRange m_scaleY = new MinMaxRange(1f);
    public bool m_rotateOffsetX;
    public eSpawnPoint m_spawnPoint;
    public Vector2 m_offsetAimUp;
    public Vector2 m_offsetAimDown;
}
