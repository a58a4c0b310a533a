// Stand-in for the game's DamageEffectData: one effect an attack (or death, hit, status) spawns.
using System;
using UnityEngine;

[Serializable]
public class DamageEffectData
{
    // Where the effect appears. The game's points are distinct; the mod's other spellings of one
    // point share its value.
    public enum eSpawnPoint
    {
        DEFAULT = 0,
        Default = DEFAULT,
        Relative = DEFAULT,
        None = DEFAULT,
        Self = DEFAULT,
        Owner = DEFAULT,
        OwnerTr = DEFAULT,
        Body = DEFAULT,
        Entity = DEFAULT,
        MonsterPosition = DEFAULT,
        SelfOriented = DEFAULT,
        SelfOrientedCenter = DEFAULT,
        Face = DEFAULT,
        Feet_Front = DEFAULT,
        Bottom = DEFAULT,
        Top = DEFAULT,
        Beneath = DEFAULT,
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
        ANY_OBJECT = 5,
        OWNS_ATTACK = 6,
        ONTO_ATTACKING_MONSTER = 7,
        EFFECTOR = 8,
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
