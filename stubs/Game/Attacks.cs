// Stand-in for the game's Attacks: the attack list of a body or trap, which one runs, and the
// effects its animation events spawn.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Attacks
{
    // How the next attack is picked. The game's orders are distinct; the mod names two of them many
    // ways: every spelling of one order shares its value.
    public enum eAttackOrderType
    {
        Sequential = 0,
        SEQUENTIAL = Sequential,
        InOrder = Sequential,
        Order = Sequential,
        OneAfterAnother = Sequential,
        StrikeInOrder = Sequential,
        Cycle = Sequential,
        Alternate = Sequential,
        AlternateAngle = Sequential,
        STANDARD = Sequential,
        Default = Sequential,
        PriorityList = Sequential,
        Single = Sequential,
        Stay = Sequential,
        Rear = Sequential,
        MaintainDistance = Sequential,
        AttackAfterMove = Sequential,
        AlwaysMove = Sequential,
        BeingDmgAnotherBeingOneEnemyOnly = Sequential,
        NormalAttackOnly = Sequential,
        SAME_ORDER_LONGEST_COOLDOWN = Sequential,
        Random = 1,
        RandomNoBlock = Random,
        RandomStarting = Random,
        RandomUnique = Random,
        NoRepeat = Random,
        SpecialRandom = Random,
        BasicSpecialMove = 2,
    }

    private IAttacksOwner m_owner;
    private List<AttackData> m_attacks = new List<AttackData>();
    private List<DamageEffectData> m_effects = new List<DamageEffectData>();
    private eAttackOrderType m_orderType;
    private float m_comboResetTime = 1f;
    private AttackData m_specialAttack;
    private List<DamageEffectData> m_specialEffects;
    private int m_currAttackId = -1;
    private int m_lastAttackId = -1;
    private int m_nextAttackOverride = -1;
    private float m_attackTimeLeft;
    private float m_timeSinceAttack = 1000f;
    private Dictionary<int, float> m_cooldownEnds = new Dictionary<int, float>();
    private bool m_initialised;

    public Attacks(IAttacksOwner owner, List<AttackData> attacks, List<DamageEffectData> effects,
        eAttackOrderType orderType, float comboResetTime)
    {
        m_owner = owner;
        Setup(attacks, effects, orderType, comboResetTime);
    }

    public void Setup(List<AttackData> attacks, List<DamageEffectData> effects, eAttackOrderType orderType, float comboResetTime)
    {
        m_attacks = attacks ?? new List<AttackData>();
        m_effects = effects ?? new List<DamageEffectData>();
        m_orderType = orderType;
        m_comboResetTime = comboResetTime;
        m_initialised = true;
    }

    public bool GetInitialised()
    {
        return m_initialised;
    }

    public List<AttackData> GetAttacks()
    {
        return m_attacks;
    }

    public bool GetAttacking()
    {
        return m_currAttackId >= 0;
    }

    public int GetCurrAttackId()
    {
        return m_currAttackId;
    }

    // The special attack takes the id after the normal attacks.
    public int GetSpecialAttackId()
    {
        return m_specialAttack != null ? m_attacks.Count : -1;
    }

    public AttackData GetSpecialAttackData()
    {
        return m_specialAttack;
    }

    public void SetSpecialAttack(AttackData attack, List<DamageEffectData> effects)
    {
        m_specialAttack = attack;
        m_specialEffects = effects;
    }

    public void RemoveSpecialAttack()
    {
        if (m_currAttackId >= 0 && m_currAttackId == GetSpecialAttackId()) StopAttack();
        m_specialAttack = null;
        m_specialEffects = null;
    }

    public void SetNextAttackOverride(int attackId)
    {
        m_nextAttackOverride = attackId;
    }

    public AttackData GetAttack(int attackId)
    {
        if (attackId >= 0 && attackId < m_attacks.Count) return m_attacks[attackId];
        return attackId == GetSpecialAttackId() ? m_specialAttack : null;
    }

    // Free to start an attack: none running, and (unless ignored) the last one's cooldown over.
    public bool CanAttack(bool ignoreCooldown)
    {
        if (GetAttacking() || (m_attacks.Count == 0 && m_specialAttack == null)) return false;
        if (ignoreCooldown) return true;
        float end;
        return !m_cooldownEnds.TryGetValue(m_lastAttackId, out end) || Time.time >= end;
    }

    private int PickNext()
    {
        if (m_nextAttackOverride >= 0) return m_nextAttackOverride;
        if (m_attacks.Count == 0) return GetSpecialAttackId();
        if (m_orderType == eAttackOrderType.Random) return UnityEngine.Random.Range(0, m_attacks.Count);
        if (m_timeSinceAttack > m_comboResetTime || m_lastAttackId < 0) return 0;
        return (m_lastAttackId + 1) % m_attacks.Count;
    }

    // Starts the attack with this id (or the next in order when negative); false when there is none.
    public bool StartAttack(int attackId)
    {
        if (attackId < 0) attackId = PickNext();
        AttackData a = GetAttack(attackId);
        if (a == null) return false;
        m_nextAttackOverride = -1;
        m_currAttackId = attackId;
        m_attackTimeLeft = a.m_animationFront != null && a.m_animationFront.length > 0f ? a.m_animationFront.length : 0.5f;
        if (a.m_cooldown > 0f) m_cooldownEnds[attackId] = Time.time + a.m_cooldown;
        if (a.m_sound != null) a.m_sound.Play();
        Component body = m_owner as Component;
        exSpriteAnimation anim = body != null ? body.GetComponent<exSpriteAnimation>() : null;
        exSpriteAnimClip clip = a.GetAnimation(m_owner != null ? m_owner.GetFaceRotation(attackId).eulerAngles.z : 0f);
        if (anim != null && clip != null)
        {
            if (anim.GetAnimation(clip.name) == null) anim.AddAnimation(clip);
            anim.Play(clip.name);
        }
        return true;
    }

    public void StopAttack()
    {
        if (m_currAttackId >= 0) m_lastAttackId = m_currAttackId;
        m_currAttackId = -1;
        m_timeSinceAttack = 0f;
    }

    public void Update()
    {
        m_timeSinceAttack += Time.deltaTime;
        if (m_currAttackId < 0) return;
        m_attackTimeLeft -= Time.deltaTime;
        if (m_attackTimeLeft <= 0f) StopAttack();
    }

    // The effect table the running attack addresses: the special's own when it has one.
    public DamageEffectData GetEffect(int effectId)
    {
        List<DamageEffectData> list = m_currAttackId >= 0 && m_currAttackId == GetSpecialAttackId() && m_specialEffects != null
            ? m_specialEffects : m_effects;
        return effectId >= 0 && effectId < list.Count ? list[effectId] : null;
    }

    public GameObject SpawnEffect(DamageEffectData effectData, int effectId)
    {
        if (effectData == null || effectData.m_object == null || m_owner == null) return null;
        GameObject ownerObject = m_owner.GetGameObject();
        Quaternion face = m_owner.GetFaceRotation(effectId);
        bool flipped = m_owner.GetFlipped(effectId);
        Vector2 at = GetSpawnPoint(effectData, ownerObject);
        // The offset moves an attached effect, or one at any point but ATTACK_NODE and ANY: a loose effect
        // at those two spawns on the point itself.
        DamageEffectData.eSpawnPoint point = effectData.m_spawnPoint;
        if (effectData.m_attach || (point != DamageEffectData.eSpawnPoint.ATTACK_NODE && point != DamageEffectData.eSpawnPoint.ANY))
            at += CalculateEffectOffset(effectData, effectId, face, flipped);
        Quaternion rot = Quaternion.Euler(0f, 0f, face.eulerAngles.z + effectData.m_angle.GetRandom());
        GameObject fx = SystemPool.Spawn(effectData.m_object, new Vector3(at.x, at.y, ownerObject.transform.position.z), rot);
        if (fx == null) return null;
        if (effectData.m_attach) fx.transform.parent = ownerObject.transform;
        // An effect that keeps its rotation is turned to the face; any other is mirrored when the body is flipped.
        Effect e = fx.GetComponent<Effect>();
        bool mirror = flipped && (e == null || !e.GetFreeRotate());
        fx.transform.localScale = new Vector3(effectData.m_scaleX.GetRandom() * (mirror ? -1f : 1f), effectData.m_scaleY.GetRandom(), 1f);
        Player p = ownerObject.GetComponent<Player>();
        DamageSource source = new DamageSource(fx, ownerObject, p != null ? p.GetAttackSpawnerPlayer() : null,
            m_currAttackId, effectId, p != null ? p.GetDamageModifierStack(true) : null, false);
        fx.SendMessage(Constants.MSG_SETSPAWNER, source, SendMessageOptions.DontRequireReceiver);
        return fx;
    }

    // Where the effect's point is: the target (the hero, for any owner but her), the owner's own
    // position, or its attack node.
    private Vector2 GetSpawnPoint(DamageEffectData effectData, GameObject ownerObject)
    {
        switch (effectData.m_spawnPoint)
        {
            case DamageEffectData.eSpawnPoint.Target:
                GameObject hero = SystemLevel.GetHeroObject();
                if (hero != null && hero != ownerObject) return hero.transform.position;
                break;
            case DamageEffectData.eSpawnPoint.ANY:
            case DamageEffectData.eSpawnPoint.ORIGIN:
            case DamageEffectData.eSpawnPoint.OWNS_ATTACK:
            case DamageEffectData.eSpawnPoint.ONTO_ATTACKING_MONSTER:
                return ownerObject.transform.position;
        }
        return m_owner.GetAttackSpawnNode();
    }

    private Vector2 CalculateEffectOffset(DamageEffectData effectData, int effectId, Quaternion faceRotation, bool flipped)
    {
        Vector2 offset = new Vector2(effectData.m_offsetX.GetRandom(), effectData.m_offsetY.GetRandom());
        // An attack aimed at a target above or below reaches that way (an offset that turns with the face
        // already does) and takes the effect's offset for aiming up or down.
        float aim = Mathf.DeltaAngle(0f, faceRotation.eulerAngles.z);
        bool up = aim > 45f && aim < 135f, down = aim < -45f && aim > -135f;
        if ((up || down) && !effectData.m_rotateOffsetX) offset = new Vector2(0f, offset.y + (up ? offset.x : -offset.x));
        if (up) offset += effectData.m_offsetAimUp;
        if (down) offset += effectData.m_offsetAimDown;
        // An offset that turns with the face turns its x that way; any other is mirrored when the body is flipped.
        if (effectData.m_rotateOffsetX) offset = new Vector2(0f, offset.y) + (Vector2)(faceRotation * new Vector3(offset.x, 0f, 0f));
        else if (flipped) offset.x = -offset.x;
        return offset;
    }
}
