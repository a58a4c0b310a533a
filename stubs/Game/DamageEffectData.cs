// Stand-in for the game's DamageEffectData: one effect an attack (or death, hit, status) spawns.
using System;
using UnityEngine;

[Serializable]
public class DamageEffectData
{
    // Where the effect appears. The mod names the same points several ways: spellings of one
    // point share its value.
    public enum eSpawnPoint
    {
        ATTACK_NODE = 0,
        ANY = ATTACK_NODE,
        Relative = ATTACK_NODE,
        Default = ATTACK_NODE,
        DEFAULT = ATTACK_NODE,
        None = ATTACK_NODE,
        Self = ATTACK_NODE,
        EFFECTOR = ATTACK_NODE,
        Owner = ATTACK_NODE,
        OwnerTr = ATTACK_NODE,
        OWNS_ATTACK = ATTACK_NODE,
        ORIGIN = ATTACK_NODE,
        Body = ATTACK_NODE,
        Entity = ATTACK_NODE,
        MonsterPosition = ATTACK_NODE,
        SelfOriented = ATTACK_NODE,
        SelfOrientedCenter = ATTACK_NODE,
        ONTO_ATTACKING_MONSTER = ATTACK_NODE,
        ANY_OBJECT = ATTACK_NODE,
        Face = ATTACK_NODE,
        Feet_Front = ATTACK_NODE,
        Bottom = ATTACK_NODE,
        Top = ATTACK_NODE,
        Beneath = ATTACK_NODE,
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
