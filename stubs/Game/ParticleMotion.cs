// Stand-in for the game's ParticleMotion: moves a spawned object along the direction it was spawned facing,
// speeding up to a top speed, dropping a trail.
using System;
using UnityEngine;

public class ParticleMotion : MonoBehaviour
{
    private MinMaxRange m_speed = new MinMaxRange(0f);
    private float m_accelleration;
    private MinMaxRange m_speedMax = new MinMaxRange(0f);
    private GameObject m_trailObject;
    private MinMaxRange m_trailDropDistance = new MinMaxRange(50f);
    private MinMaxRange m_trailDropTime = new MinMaxRange(0f);
    private bool m_collide;
    private float m_bounce;
    private float m_speedSnapToZero;
    private bool m_destroyWhenOffScreen = true;
    private Vector2 m_direction = Vector2.right;
    private float m_currentSpeed;
    private float m_currentSpeedMax;
    private float m_trailDistance;
    private float m_trailTime;
    private float m_nextTrailDistance;
    private float m_nextTrailTime;

    private void OnEnable()
    {
        Effect effect = GetComponent<Effect>(); // an Effect has already turned its visual: it keeps the spawn rotation
        float a = (effect != null ? effect.GetOriginalRotation() : transform.rotation).eulerAngles.z * Mathf.Deg2Rad;
        m_direction = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
        m_currentSpeed = m_speed.GetRandom();
        m_currentSpeedMax = m_speedMax.GetRandom();
        m_trailDistance = 0f;
        m_trailTime = 0f;
        m_nextTrailDistance = m_trailDropDistance.GetRandom();
        m_nextTrailTime = m_trailDropTime.GetRandom();
    }

    private void Update()
    {
        m_currentSpeed += m_accelleration * Time.deltaTime;
        if (m_currentSpeedMax > 0f) m_currentSpeed = Mathf.Min(m_currentSpeed, m_currentSpeedMax);
        if (m_currentSpeed < 0f) m_currentSpeed = 0f;
        if (m_speedSnapToZero > 0f && m_currentSpeed < m_speedSnapToZero) m_currentSpeed = 0f;
        float step = m_currentSpeed * Time.deltaTime;
        transform.position += (Vector3)(m_direction * step);
        if (m_destroyWhenOffScreen && !SystemLevel.GetInCurrentRoom(transform.position) && SystemLevel.GetCurrentRoom() != null)
        {
            SystemPool.Despawn(gameObject);
            return;
        }
        if (m_trailObject == null) return;
        m_trailDistance += step;
        m_trailTime += Time.deltaTime;
        bool byDistance = m_nextTrailDistance > 0f && m_trailDistance >= m_nextTrailDistance;
        bool byTime = m_nextTrailTime > 0f && m_trailTime >= m_nextTrailTime;
        if (byDistance || byTime)
        {
            SystemPool.Spawn(m_trailObject, transform.position, transform.rotation);
            m_trailDistance = 0f;
            m_trailTime = 0f;
        }
    }

    public Vector2 GetDirection()
    {
        return m_direction;
    }

    public void SetDirection(Vector2 direction)
    {
        if (direction.sqrMagnitude > 0.0001f) m_direction = direction.normalized;
    }

    public Vector2 GetVelocity()
    {
        return m_direction * m_currentSpeed;
    }
}
