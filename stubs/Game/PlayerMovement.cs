// Stand-in for the game's PlayerMovement: moves a body from its player's input or its AI.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    private float m_speedMax = 90f;
    private float m_speedMaxFinal = 90f;
    private float m_speedMultiplier = 1f;
    private Vector2 m_velocity;
    private Vector2 m_moveVelocity;
    private Vector2 m_faceDirection = Vector2.right;
    private bool m_ai;
    private PlayerAI m_playerAI;
    private PlayerData m_playerData;
    private float m_animTagVelocity;
    private Vector2 m_pushVelocity;
    private float m_friction = 8f;
    private float m_deceleration = 600f;
    private float m_pushTimer;
    private Vector2? m_inputOverride;
    private TimedList<string> m_inputOff = new TimedList<string>();

    private void Awake()
    {
        m_playerAI = GetComponent<PlayerAI>();
        m_ai = m_playerAI != null && m_playerAI.enabled;
    }

    public void InitAsAI(PlayerAI ai)
    {
        m_playerAI = ai;
        m_ai = ai != null;
        m_playerData = null;
    }

    public void InitAsPlayer(PlayerData playerData)
    {
        m_playerData = playerData;
        m_ai = false;
    }

    private Vector2 GetInput()
    {
        if (m_inputOverride.HasValue) return m_inputOverride.Value;
        if (!m_inputOff.Empty()) return Vector2.zero;
        Player p = GetComponent<Player>();
        PlayerData pd = p != null ? p.GetPlayerData() : m_playerData;
        Health health = GetComponent<Health>();
        if (health != null && health.IsDead()) return Vector2.zero; // a dead body takes no input of its own
        if (pd != null) return pd.GetInputMove();
        if (m_ai && m_playerAI != null && m_playerAI.enabled) return m_playerAI.GetFaceDirection() * m_playerAI.GetMoveRatio();
        return Vector2.zero;
    }

    private void FixedUpdate()
    {
        Player p = GetComponent<Player>();
        PlayerStatusManager sm = p != null ? p.GetStatusManager() : null;
        PlayerData pd = p != null ? p.GetPlayerData() : null;
        m_speedMaxFinal = m_speedMax * m_speedMultiplier;
        if (pd != null && pd.GameData != null) m_speedMaxFinal = pd.GameData.Modify(PlayerModifier.eType.MoveSpeed, m_speedMaxFinal);
        if (sm != null) m_speedMaxFinal = sm.Modify(PlayerModifier.eType.MoveSpeed, m_speedMaxFinal);
        Vector2 input = sm != null && sm.GetPreventMove() ? Vector2.zero : Vector2.ClampMagnitude(GetInput(), 1f);
        if (input.sqrMagnitude > 0.0001f) m_faceDirection = input.normalized;
        Vector2 want = input * m_speedMaxFinal;
        float slow = Mathf.Max(m_deceleration, m_friction * m_moveVelocity.magnitude) * Time.deltaTime;
        m_moveVelocity = input.sqrMagnitude > 0.0001f ? want : Vector2.MoveTowards(m_moveVelocity, Vector2.zero, slow);
        m_velocity = m_moveVelocity;
        if (m_pushTimer > 0f)
        {
            m_pushTimer -= Time.deltaTime;
            m_velocity += m_pushVelocity;
        }
        m_animTagVelocity = m_velocity.magnitude;
        Vector3 was = transform.position;
        transform.position += (Vector3)(m_velocity * Time.deltaTime);
        // The walls of a room with its doors locked keep the bodies in it inside (a knockback no longer carries a monster
        // out of its fight); a ghost floats through.
        Room room = SystemLevel.GetCurrentRoom();
        if (room != null && room.GetDoorsLocked() && (p == null || !p.GetIsGhost()) && room.IsPointInRoom(was))
            transform.position = room.ClampInRoom(transform.position);
    }

    public void AddImpulse(Vector2 impulse)
    {
        Push(impulse, 0.1f);
    }

    public void Push(Vector2 velocity, float time)
    {
        m_pushVelocity = velocity;
        m_pushTimer = time;
    }

    // Animation events: a move forwards at a speed until AnimMoveStop, and a shove forwards.
    public void AnimMove(float speed)
    {
        Push(m_faceDirection * speed, 10f);
    }

    public void AddImpulseForwards(float amount)
    {
        AddImpulse(m_faceDirection * amount);
    }

    public void AnimCancelKnockback()
    {
        m_pushTimer = 0f;
        m_pushVelocity = Vector2.zero;
    }

    public void AnimMoveStop()
    {
        Stop();
    }

    public void Stop()
    {
        m_velocity = Vector2.zero;
        m_moveVelocity = Vector2.zero;
        AnimCancelKnockback();
    }

    public Vector2 GetFaceDirection()
    {
        return m_faceDirection;
    }

    public void SetDirection(Vector2 direction)
    {
        if (direction.sqrMagnitude > 0.0001f) m_faceDirection = direction.normalized;
    }

    public Vector2 GetVelocity()
    {
        return m_velocity;
    }

    public float GetSpeedMax()
    {
        return m_speedMaxFinal;
    }

    public void SetSpeedMultiplier(float multiplier)
    {
        m_speedMultiplier = multiplier;
    }

    public void ResetSpeedMultiplier()
    {
        m_speedMultiplier = 1f;
    }

    public void SetInputOverride(Vector2 input)
    {
        m_inputOverride = input;
    }

    public void ResetInputOverride()
    {
        m_inputOverride = null;
    }

    public void InputOff(string source, float time)
    {
        m_inputOff.Add(source, time);
    }

    public void InputOn(string source)
    {
        m_inputOff.Remove(source);
    }
}
