// Stand-in for the game's Player: a body in play (hero, monster, ghost), its state, attacks,
// animations and the messages and animation events it answers.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour, IAttacksOwner
{
    // The mod spells some states several ways: every spelling of one state shares its value.
    public enum ePlayerState
    {
        None = 0,
        Idle = 1,
        IDLE = Idle,
        kState_Idle = Idle,
        Default = Idle,
        Run = 2,
        RUN = Run,
        Running = Run,
        kState_Run = Run,
        Attack = 3,
        Special = 4,
        SpecialMove = Special,
        Knockback = 5,
        Stunned = 6,
        Jump = 7,
        ROLL = 8,
        Spawn = 9,
        Statue = 10,
        Down = 11,
        Corpse = 12,
        GhostPlayer = 13,
        Striving = 14,
        Architect_PreChargeAttacking = 15,
        Architect_ChargeAttacking = 16,
    }

    public Vector2 m_portraitOffset;
    public Vector2 m_portraitOffsetEvolve;

    private bool m_isHero;
    private bool m_isGhost;
    private exSpriteAnimClip m_animationIdle;
    private exSpriteAnimClip m_animationRun;
    private exSpriteAnimClip m_animationDead;
    private exSpriteAnimClip m_animationStatue;
    private exSpriteAnimClip m_animationKnockback;
    private exSpriteAnimClip m_animationSpawn;
    private exSpriteAnimClip m_portraitAnim;
    private float m_evolveCost;
    private Player[] m_evolveTo = new Player[0];
    private float[] m_evolveToCostOverride = new float[0];
    private bool m_hasSpecialAttack;
    private AttackData m_specialAttack;
    private float m_specialAttackChargeTime = 5f;
    private float m_specialCharge;
    private float m_timePressedSpecial = -1000f;
    private List<AttackData> m_attacks = new List<AttackData>();
    private List<DamageEffectData> m_attackDamageEffects = new List<DamageEffectData>();
    private Attacks.eAttackOrderType m_attackOrderType;
    private float m_comboResetTime = 1f;
    private DamageEffectData[] m_spawnOnDeath = new DamageEffectData[0];
    private DamageEffectData[] m_spawnOnHit = new DamageEffectData[0];
    private Vector2 m_attackSpawnNode;
    private Vector3 m_healthBarOffset;
    private ePlayerState m_state = ePlayerState.None;
    private ePlayerState m_stateNext = ePlayerState.None;
    private PlayerData m_playerData;
    private PlayerData m_spawner;
    private exSprite m_sprite;
    private GUIHealthBar m_healthbar;
    private exSpriteAnimation m_animation;
    private Health m_health;
    private PlayerMovement m_movement;
    private PlayerAI m_playerAI;
    private Attacks m_playerAttacks;
    private PlayerStatusManager m_statusManager;
    private List<Prop> m_props = new List<Prop>();
    private TimedList<string> m_dontAttackList = new TimedList<string>();
    private Material m_originalMaterial;
    private float m_stunTime;
    private bool m_collide = true;
    private bool m_inputMultiplied;
    private bool m_initialised;

    private void Awake()
    {
        m_sprite = GetComponent<exSprite>();
        m_animation = GetComponent<exSpriteAnimation>();
        m_health = GetComponent<Health>();
        m_movement = GetComponent<PlayerMovement>();
        m_playerAI = GetComponent<PlayerAI>();
        Renderer r = GetComponent<Renderer>();
        if (r != null) m_originalMaterial = r.sharedMaterial;
        m_playerAttacks = new Attacks(this, m_attacks, m_attackDamageEffects, m_attackOrderType, m_comboResetTime);
        m_statusManager = new PlayerStatusManager(gameObject, m_playerData);
    }

    private void Init()
    {
        if (m_playerAttacks == null) Awake();
        m_playerAttacks.Setup(m_attacks, m_attackDamageEffects, m_attackOrderType, m_comboResetTime);
        if (m_hasSpecialAttack && m_specialAttack != null) m_playerAttacks.SetSpecialAttack(m_specialAttack, null);
        m_statusManager.SetPlayerData(m_playerData);
        if (m_health != null) m_health.ResetHealth();
        m_initialised = true;
        SetState(ePlayerState.Idle);
    }

    public void InitAsPlayer(PlayerData playerData)
    {
        m_playerData = playerData;
        m_isHero = playerData != null && playerData.IsHero;
        m_isGhost = false;
        if (m_playerAI != null) m_playerAI.enabled = false;
        if (playerData != null) playerData.Assign(gameObject);
        if (playerData != null && playerData.IsBot) (GetComponent<Bot>() ?? gameObject.AddComponent<Bot>()).Init(playerData);
        Init();
        ApplyColorSwap();
        if (playerData != null) SystemLibrary.OnEntryFound(playerData, gameObject, null); // the player finds the monster it plays
    }

    public void InitAsAI(GameObject spawner)
    {
        m_playerData = null;
        m_isHero = false;
        m_isGhost = false;
        Player owner = spawner != null ? spawner.GetComponent<Player>() : null;
        if (owner != null) m_spawner = owner.GetAttackSpawnerPlayer();
        if (m_playerAI != null) m_playerAI.enabled = true;
        if (m_movement != null) m_movement.InitAsAI(m_playerAI);
        Init();
    }

    public void InitAsGhost(PlayerData playerData)
    {
        m_playerData = playerData;
        m_isHero = false;
        m_isGhost = true;
        if (m_playerAI != null) m_playerAI.enabled = false;
        Init();
        SetState(ePlayerState.GhostPlayer);
    }

    // A ghost player takes over this AI body.
    public void OnInhabitAI(PlayerData playerData)
    {
        m_playerData = playerData;
        m_spawner = playerData;
        if (m_playerAI != null) m_playerAI.enabled = false;
        m_statusManager.SetPlayerData(playerData);
        if (playerData != null) playerData.Assign(gameObject);
    }

    public void OnUninhabitAI()
    {
        PlayerData was = m_playerData;
        m_playerData = null;
        if (m_playerAI != null) m_playerAI.enabled = true;
        m_statusManager.SetPlayerData(null);
        if (was != null && was.GameObject == gameObject) was.Unassign();
    }

    private void Update()
    {
        if (!m_initialised) return;
        if (m_stateNext != ePlayerState.None)
        {
            ePlayerState next = m_stateNext;
            m_stateNext = ePlayerState.None;
            // An Attack queued by a special press starts the special.
            if (next == ePlayerState.Attack && m_playerAttacks != null) m_playerAttacks.SetNextAttackOverride(m_playerAttacks.GetSpecialAttackId());
            SetState(next);
        }
        if (m_hasSpecialAttack && m_specialCharge < m_specialAttackChargeTime) m_specialCharge += Time.deltaTime;
        if (m_stunTime > 0f)
        {
            m_stunTime -= Time.deltaTime;
            if (m_stunTime <= 0f && m_state == ePlayerState.Stunned) SetState(ePlayerState.Idle);
        }
        if (m_playerAttacks != null) m_playerAttacks.Update();
        // The sprite faces the way the body faces: flipped facing left, which mirrors its attacks' offsets.
        Vector2 face = m_movement != null ? m_movement.GetFaceDirection() : Vector2.right;
        if (m_sprite != null && Mathf.Abs(face.x) > 0.01f) m_sprite.isHFlipped = face.x < 0f;
        m_statusManager.Update();
        if (m_state == ePlayerState.Attack && m_playerAttacks != null && !m_playerAttacks.GetAttacking()) SetState(ePlayerState.Idle);
        if (m_state == ePlayerState.Idle || m_state == ePlayerState.Run)
        {
            bool moving = m_movement != null && m_movement.GetVelocity().sqrMagnitude > 1f;
            ePlayerState want = moving ? ePlayerState.Run : ePlayerState.Idle;
            if (want != m_state) SetState(want);
        }
        // A player's body takes its input (a human's or a bot's) while it lives and is not stunned. A ghost, once it
        // may act, takes over the body it floats over with Attack, else attacks with its own body; its Ghost reads its Special.
        if (m_playerData == null || m_state == ePlayerState.Stunned || (m_health != null && m_health.IsDead()) || (m_isGhost && !GetComponent<Ghost>().GetCanAct())) return;
        Prop body = m_isGhost && m_playerData.GetInputDownAttack() ? m_props.Find(p => p is PropFodder && p.OnPlayerCanAction(m_playerData, false)) : null;
        if (body != null) body.OnAction(this, false);
        else if (!GetInAttackState() && m_playerData.GetInputDownAttack()
            && m_playerAttacks != null && m_playerAttacks.CanAttack(false) && !m_statusManager.GetPreventAttack())
            SetState(ePlayerState.Attack);
        HandleAlternateInput();
    }

    public void SetState(ePlayerState state)
    {
        // An attack that ends gives the body its input back (its clip may have turned it off or scaled it).
        if (GetInAttackState() && state != ePlayerState.Attack && state != ePlayerState.Special)
        {
            AnimInputOn();
            if (m_inputMultiplied) AnimInputMultiplyStop();
        }
        m_state = state;
        switch (state)
        {
            case ePlayerState.Idle: Play(m_animationIdle); break;
            case ePlayerState.Run: Play(m_animationRun); break;
            case ePlayerState.Knockback: Play(m_animationKnockback); break;
            case ePlayerState.Spawn: Play(m_animationSpawn); break;
            case ePlayerState.Statue: Play(m_animationStatue); break;
            case ePlayerState.Down:
            case ePlayerState.Corpse: Play(m_animationDead); break;
            case ePlayerState.Attack: StartAttack(); break;
        }
    }

    public void QueueState(ePlayerState state)
    {
        m_stateNext = state;
    }

    public void MsgQueueState(ePlayerState state)
    {
        QueueState(state);
    }

    public ePlayerState GetState()
    {
        return m_state;
    }

    // An AI starts the attack its AI has chosen, turned to the hero where the attack says so; a player the next
    // one in order.
    private void StartAttack()
    {
        if (m_playerAttacks == null) return;
        int id = m_playerAI != null && m_playerAI.enabled ? m_playerAI.GetCurrentAttackId() : -1;
        if (id >= 0 && m_playerAI.GetFacePlayer() && m_movement != null) m_movement.SetDirection(m_playerAI.GetFaceDirection());
        if (!m_playerAttacks.StartAttack(id)) m_state = ePlayerState.Idle;
    }

    private void Play(exSpriteAnimClip clip)
    {
        if (clip == null || m_animation == null) return;
        if (m_animation.GetAnimation(clip.name) == null) m_animation.AddAnimation(clip);
        m_animation.Play(clip.name);
    }

    public void StartStatusAnimation(exSpriteAnimClip clip)
    {
        Play(clip);
    }

    // The special attack: a press (its time kept in m_timePressedSpecial) fires once charged, within a
    // moment of the press.
    private bool HandleAlternateInput()
    {
        if (m_playerData != null && m_playerData.GetInputDownSpecial()) m_timePressedSpecial = Time.timeSinceLevelLoad;
        if (!GetSpecialReady() || Time.timeSinceLevelLoad - m_timePressedSpecial > 0.2f) return false;
        return UseSpecial();
    }

    public bool UseSpecial()
    {
        if (!GetSpecialReady() || m_playerAttacks == null) return false;
        int id = m_playerAttacks.GetSpecialAttackId();
        if (id < 0 || !m_playerAttacks.StartAttack(id)) return false;
        m_specialCharge = 0f;
        m_state = ePlayerState.Attack;
        if (m_isHero && m_playerData != null) m_playerData.GameData.UseSpell(this); // the hero's special is its spell
        return true;
    }

    public bool HasSpecialAttack()
    {
        return m_hasSpecialAttack;
    }

    public void SetHasSpecialAttack(bool hasSpecialAttack)
    {
        m_hasSpecialAttack = hasSpecialAttack;
    }

    public bool GetSpecialReady()
    {
        return m_hasSpecialAttack && m_specialCharge >= GetSpecialChargeTime();
    }

    public float GetSpecialChargeTime()
    {
        float t = m_specialAttackChargeTime;
        if (m_playerData != null && m_playerData.GameData != null)
            t = m_playerData.GameData.Modify(PlayerModifier.eType.CooldownSpecial, t);
        return t;
    }

    public bool GetInAttackState()
    {
        return m_state == ePlayerState.Attack || m_state == ePlayerState.Special;
    }

    public bool GetIsAI()
    {
        return m_playerAI != null && m_playerAI.enabled && m_playerData == null;
    }

    public bool GetIsHero()
    {
        return m_isHero;
    }

    public bool GetIsGhost()
    {
        return m_isGhost;
    }

    public PlayerData GetPlayerData()
    {
        return m_playerData;
    }

    // Who this body's kills and spawns are credited to: its player, else whoever spawned it.
    public PlayerData GetAttackSpawnerPlayer()
    {
        return m_playerData ?? m_spawner;
    }

    public void MsgSetSpawner(DamageSource source)
    {
        if (source != null && source.m_sourcePlayer != null) m_spawner = source.m_sourcePlayer;
    }

    public ValueModifierStack GetDamageModifierStack(bool includeStatuses)
    {
        ValueModifierStack stack = new ValueModifierStack();
        if (m_playerData != null && m_playerData.GameData != null)
            foreach (PlayerModifier m in m_playerData.GameData.GetModifiers(PlayerModifier.eType.Damage)) stack.Add(m);
        if (includeStatuses)
            foreach (PlayerModifier m in m_statusManager.GetModifiers(PlayerModifier.eType.Damage)) stack.Add(m);
        return stack;
    }

    public PlayerStatusManager GetStatusManager()
    {
        return m_statusManager;
    }

    public Attacks GetAttackComponent()
    {
        return m_playerAttacks;
    }

    public Player[] GetEvolveTo()
    {
        return m_evolveTo;
    }

    public float GetEvolveCost()
    {
        return m_evolveCost;
    }

    // Whether this body evolves (directly or down its line) back into the given one.
    public bool GetIsEvolveCircular(GameObject into)
    {
        List<Player> seen = new List<Player>();
        List<Player> open = new List<Player> { this };
        while (open.Count > 0)
        {
            Player p = open[0];
            open.RemoveAt(0);
            if (p == null || seen.Contains(p)) continue;
            if (p.gameObject == into) return true;
            seen.Add(p);
            if (p.m_evolveTo != null) open.AddRange(p.m_evolveTo);
        }
        return false;
    }

    public bool GetBleeding()
    {
        return m_statusManager != null && m_statusManager.GetHasStatusWithClass("Bleeding");
    }

    public exSpriteAnimClip GetIdleAnim()
    {
        return m_animationIdle;
    }

    public exSpriteAnimClip GetRunAnim()
    {
        return m_animationRun;
    }

    public exSpriteAnimClip GetAnimationStatue()
    {
        return m_animationStatue;
    }

    public exSpriteAnimClip GetPortraitAnim()
    {
        return m_portraitAnim ?? m_animationIdle;
    }

    public float GetFaceAngle()
    {
        Vector2 f = m_movement != null ? m_movement.GetFaceDirection() : Vector2.right;
        return Mathf.Atan2(f.y, f.x) * Mathf.Rad2Deg;
    }

    public Quaternion GetFaceRotation(int effectId)
    {
        return Quaternion.Euler(0f, 0f, GetFaceAngle());
    }

    public bool GetFlipped(int effectId)
    {
        return m_sprite != null && m_sprite.isHFlipped;
    }

    public Vector2 GetAttackSpawnNode()
    {
        return (Vector2)transform.position + m_attackSpawnNode;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public void AddStatus(Status status, string tag)
    {
        AddStatus(status, new DamageSource(gameObject, gameObject, m_playerData), tag);
    }

    public void AddStatus(Status status, DamageSource damageSource, string tag)
    {
        m_statusManager.AddStatus(status, damageSource, tag);
    }

    public void Stun(float time)
    {
        Stun(time, false);
    }

    public void Stun(float time, bool force)
    {
        if (!force && m_state == ePlayerState.Stunned && m_stunTime > time) return;
        m_stunTime = time;
        if (m_playerAttacks != null) m_playerAttacks.StopAttack();
        SetState(time > 0f ? ePlayerState.Stunned : ePlayerState.Idle);
    }

    public void Knockback(Vector2 direction, float knockbackMultiplier)
    {
        if (knockbackMultiplier <= 0f || m_movement == null) return;
        m_movement.Push(direction.normalized * 200f * knockbackMultiplier, 0.2f);
        SetState(ePlayerState.Knockback);
        QueueState(ePlayerState.Idle);
    }

    public void KnockbackPush(Vector2 direction, float knockbackMultiplier)
    {
        Knockback(direction, knockbackMultiplier);
    }

    // Health calls this when a hit lands.
    public void OnDamaged(DamageInfo damage)
    {
        if (damage == null) return;
        SpawnEffects(m_spawnOnHit);
        if (damage.m_stunTime > 0f) Stun(damage.m_stunTime, false);
        else Knockback(damage.m_direction, damage.m_knockbackMultiplier);
    }

    // Health calls this when this body's health runs out.
    public void OnKilled(DamageInfo damage)
    {
        if (m_playerAttacks != null) m_playerAttacks.StopAttack();
        SpawnEffects(m_spawnOnDeath);
        SetState(m_isHero ? ePlayerState.Down : ePlayerState.Corpse);
        if (Singleton<SystemLevel>.HasInstance()) SystemLevel.Get.OnPlayerKilled(this, damage);
    }

    private void SpawnEffects(DamageEffectData[] effects)
    {
        if (effects == null || m_playerAttacks == null) return;
        foreach (DamageEffectData d in effects)
            if (d != null && d.m_object != null) m_playerAttacks.SpawnEffect(d, -1);
    }

    // This body's attack struck something.
    public void MsgOnAttackContact(DamageInfo damage)
    {
        if (m_playerData != null && damage != null && damage.m_victim != null)
        {
            Player victim = damage.m_victim.GetComponent<Player>();
            if (victim != null && victim.m_health != null && !victim.m_health.IsAlive() && victim.m_playerData != null)
                m_playerData.OnKilledPlayer(victim.m_playerData, false);
        }
    }

    public void MsgCollectHealth(MsgParams msgParams)
    {
        if (m_health != null && msgParams != null) m_health.Heal(msgParams.m_float);
    }

    public void MsgCollectGold(MsgParams msgParams)
    {
        if (m_playerData != null && msgParams != null) m_playerData.OnGoldCollected(Mathf.RoundToInt(msgParams.m_float));
    }

    public void MsgCollectEctoplasm(MsgParams msgParams)
    {
        if (m_playerData != null && msgParams != null) m_playerData.OnEctoplasmCollected(msgParams.m_float);
    }

    public void MsgCollectPowerup(MsgParams msgParams)
    {
        Powerup prefab = msgParams != null && msgParams.m_object != null ? msgParams.m_object.GetComponent<Powerup>() : null;
        if (prefab != null && m_playerData != null) Powerup.Collect(prefab, m_playerData, false, false);
    }

    public void MsgPlaySpawnEffect()
    {
        SetState(ePlayerState.Spawn);
        QueueState(ePlayerState.Idle);
    }

    public void MsgDespawn()
    {
        Despawn();
    }

    public void Despawn()
    {
        if (m_playerData != null && m_playerData.GameObject == gameObject) m_playerData.Unassign();
        if (Singleton<SystemLevel>.HasInstance() && m_playerData == null) SystemLevel.Get.OnMonsterDespawned(gameObject);
        SystemPool.Despawn(gameObject);
    }

    public void ChangeWeapon(WeaponData weaponData)
    {
        if (m_playerData == null || m_playerData.GameData == null) return;
        m_playerData.GameData.SetWeaponData(weaponData);
        Weapon w = weaponData != null ? weaponData.m_weapon : null;
        if (w != null) SystemLibrary.OnEntryFound(m_playerData, w.gameObject, weaponData.m_combo != null ? weaponData.m_combo.m_name : null); // the hero finds the weapon it takes
        if (w != null)
        {
            if (w.m_animationIdle != null) m_animationIdle = w.m_animationIdle;
            if (w.m_animationRun != null) m_animationRun = w.m_animationRun;
            // The held weapon's attacks and hitboxes are the body's attacks.
            m_attacks = new List<AttackData>(w.m_attacks);
            m_attackDamageEffects = new List<DamageEffectData>(w.m_attackDamageEffects);
            if (m_playerAttacks != null) m_playerAttacks.Setup(m_attacks, m_attackDamageEffects, m_attackOrderType, m_comboResetTime);
        }
        OnAnimationSetChanged();
    }

    // The body's clips changed: its look is set again.
    private void OnAnimationSetChanged()
    {
        Renderer r = GetComponent<Renderer>();
        if (r != null && m_originalMaterial != null) r.sharedMaterial = m_originalMaterial;
        if (m_state == ePlayerState.Idle) Play(m_animationIdle);
        else if (m_state == ePlayerState.Run) Play(m_animationRun);
    }

    // The hero's colours come from its player's setup.
    private void ApplyColorSwap()
    {
        ColorTinter tint = GetComponent<ColorTinter>();
        if (tint != null) tint.ReapplyTint();
    }

    private void RemoveColorSwaps()
    {
        Renderer r = GetComponent<Renderer>();
        if (r != null && m_originalMaterial != null) r.sharedMaterial = m_originalMaterial;
    }

    public void SetupPortrait(exSprite portraitSprite, bool evolve)
    {
        if (portraitSprite == null) return;
        exSpriteAnimClip clip = GetPortraitAnim();
        if (clip != null && clip.frameInfos.Count > 0)
        {
            exSpriteAnimClip.FrameInfo f = clip.frameInfos[0];
            portraitSprite.SetSprite(f.atlas, f.index, false);
        }
        portraitSprite.offset = evolve ? m_portraitOffsetEvolve : m_portraitOffset;
    }

    public void SetupPortraitAnimRun(exSprite portraitSprite, exSpriteAnimation anim, bool evolve)
    {
        SetupPortrait(portraitSprite, evolve);
        if (anim == null || m_animationRun == null) return;
        if (anim.GetAnimation(m_animationRun.name) == null) anim.AddAnimation(m_animationRun);
        anim.Play(m_animationRun.name);
    }

    // Animation events sent by the clips.
    public void AnimAttack(int effectId)
    {
        DamageEffectData d = m_playerAttacks != null ? m_playerAttacks.GetEffect(effectId) : null;
        if (d != null) m_playerAttacks.SpawnEffect(d, effectId);
    }

    // The event's object is the sound's cue or the object holding it.
    public void AnimSound(UnityEngine.Object sound)
    {
        AudioCue cue = sound as AudioCue;
        GameObject go = sound as GameObject;
        if (cue == null && go != null) cue = go.GetComponent<AudioCue>();
        if (cue != null) cue.Play(transform.position);
    }

    public void AnimRun()
    {
        if (m_playerAttacks != null) m_playerAttacks.StopAttack();
        SetState(ePlayerState.Run);
    }

    public void AnimInputOff()
    {
        if (m_movement != null) m_movement.InputOff("anim", -1f);
    }

    public void AnimInputOn()
    {
        if (m_movement != null) m_movement.InputOn("anim");
    }

    public void AnimInputMultiplyStop()
    {
        m_inputMultiplied = false;
        if (m_movement != null) m_movement.ResetSpeedMultiplier();
    }

    // The player's move input counts this much (0: stands, free to turn) until AnimInputMultiplyStop.
    public void AnimInputMultiply(float multiplier)
    {
        m_inputMultiplied = true;
        if (m_movement != null) m_movement.SetSpeedMultiplier(multiplier);
    }

    public void AnimInputMultiplyFreeFace(float multiplier)
    {
        AnimInputMultiply(multiplier);
    }

    public void AnimShadowAlpha(float alpha)
    {
        Transform shadow = transform.Find("Shadow");
        exSprite s = shadow != null ? shadow.GetComponent<exSprite>() : null;
        if (s != null) s.color = new Color(s.color.r, s.color.g, s.color.b, alpha);
    }

    public void AnimMoveStick()
    {
        if (m_movement != null) m_movement.InputOn("anim");
    }

    public void AnimMoveStop()
    {
        if (m_movement != null) m_movement.AnimMoveStop();
    }

    public void AnimDamageOn()
    {
        if (m_health != null) m_health.StopInvincibility("anim");
    }

    public void AnimDamageOff()
    {
        if (m_health != null) m_health.StartInvincibility("anim");
    }

    public void AnimStartInvincibility()
    {
        AnimDamageOff();
    }

    public void AnimStopInvincibility()
    {
        AnimDamageOn();
    }

    public void AnimMagic()
    {
        if (m_playerData != null && m_playerData.GameData != null) m_playerData.GameData.UseSpell(this);
    }

    public void AnimActionBounce()
    {
        foreach (Prop p in m_props) if (p != null) p.OnActionBounce();
    }

    public void AnimCollideOn()
    {
        m_collide = true;
        foreach (Collider c in GetComponentsInChildren<Collider>(true)) c.enabled = true;
    }

    public void AnimCollideOff()
    {
        m_collide = false;
        foreach (Collider c in GetComponentsInChildren<Collider>(true)) c.enabled = false;
    }

    public void AddProp(Prop prop)
    {
        if (prop != null && !m_props.Contains(prop)) m_props.Add(prop);
    }

    public void RemoveProp(Prop prop)
    {
        m_props.Remove(prop);
    }

    // A player's body at props: each prop in reach is offered to the player, and the action key uses the
    // nearest that offers itself (the movement keys aim a trap).
    private void LateUpdate()
    {
        if (!m_initialised || m_playerData == null || !m_playerData.IsHuman || m_playerData.GameObject != gameObject) return;
        if (m_health != null && !m_health.IsAlive()) return;
        Prop prop = GetPropInReach();
        Vector2 move = m_playerData.GetInputMove();
        if (prop is PropTrap && move != Vector2.zero) ((PropTrap)prop).SetAngle(Mathf.Atan2(move.y, move.x) * Mathf.Rad2Deg); // movement aims a trap
        if (prop != null && SystemInput.InputDown(eInput.Accept, m_playerData.ControllerId))
            prop.OnAction(this, false);
    }

    // The current room's props within reach are this body's props; of those that offer themselves to its player,
    // the nearest.
    private Prop GetPropInReach()
    {
        Room room = SystemLevel.GetCurrentRoom();
        m_props.Clear();
        if (room == null) return null;
        Prop nearest = null;
        float reach = 20f, best = reach;
        foreach (Prop p in room.GetComponentsInChildren<Prop>())
        {
            float d = Vector2.Distance(p.GetActionCenterPoint(), transform.position);
            if (p.gameObject == gameObject || d > reach) continue;
            m_props.Add(p);
            if (p.OnPlayerCanAction(m_playerData, false) && d <= best) { nearest = p; best = d; }
        }
        return nearest;
    }
}
