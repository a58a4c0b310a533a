// Stand-in for the game's Effect: a spawned visual that plays its clip and goes away.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Effect : MonoBehaviour
{
    private exSpriteAnimClip m_animationDefault;
    private bool m_randomAnimation;
    private MinMaxRange m_startFrame = new MinMaxRange(0f);
    private List<exSpriteAnimClip> m_angleAnimations = new List<exSpriteAnimClip>();
    private bool m_destroyOnAnimEnd = true;
    private float m_destroyAfterTime;
    private MinMaxRange m_offsetX = new MinMaxRange(0f);
    private MinMaxRange m_offsetY = new MinMaxRange(0f);
    private GameObject m_spawnOnDestroy;
    private GameObject m_alsoSpawn;
    private bool m_canFlip;
    private float m_snap;
    private bool m_freeRotate;
    private MinMaxRange m_startAngle = new MinMaxRange(0f);
    private float m_fadeOutTime;
    private Quaternion m_originalRotation = Quaternion.identity;
    private DamageSource m_source;
    private float m_age;
    private float m_length;

    private void OnEnable()
    {
        m_age = 0f;
        m_originalRotation = transform.rotation;
        transform.position += new Vector3(m_offsetX.GetRandom(), m_offsetY.GetRandom(), 0f);
        if (!m_freeRotate)
        {
            if (m_canFlip && m_originalRotation.eulerAngles.z > 90f && m_originalRotation.eulerAngles.z < 270f)
                transform.localScale = new Vector3(-Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
            transform.rotation = Quaternion.Euler(0f, 0f, m_startAngle.GetRandom());
        }
        exSpriteAnimClip clip = PickClip();
        m_length = clip != null ? clip.length : 0f;
        exSpriteAnimation anim = GetComponent<exSpriteAnimation>();
        if (anim != null && clip != null)
        {
            if (anim.GetAnimation(clip.name) == null) anim.AddAnimation(clip);
            anim.Play(clip.name);
        }
        if (m_alsoSpawn != null) SystemPool.Spawn(m_alsoSpawn, transform.position, transform.rotation);
    }

    private exSpriteAnimClip PickClip()
    {
        if (m_angleAnimations != null && m_angleAnimations.Count > 0)
        {
            if (m_randomAnimation) return m_angleAnimations[UnityEngine.Random.Range(0, m_angleAnimations.Count)];
            float a = Mathf.Repeat(m_originalRotation.eulerAngles.z, 360f);
            return m_angleAnimations[Mathf.Clamp((int)(a / 360f * m_angleAnimations.Count), 0, m_angleAnimations.Count - 1)];
        }
        return m_animationDefault;
    }

    private void Update()
    {
        m_age += Time.deltaTime;
        bool done = (m_destroyAfterTime > 0f && m_age >= m_destroyAfterTime)
            || (m_destroyAfterTime <= 0f && m_destroyOnAnimEnd && m_length > 0f && m_age >= m_length);
        if (done) Finish();
    }

    private void Finish()
    {
        if (m_spawnOnDestroy != null)
        {
            GameObject fx = SystemPool.Spawn(m_spawnOnDestroy, transform.position, transform.rotation);
            if (fx != null && m_source != null) fx.SendMessage(Constants.MSG_SETSPAWNER, m_source, SendMessageOptions.DontRequireReceiver);
        }
        SystemPool.Despawn(gameObject);
    }

    public void MsgSetSpawner(DamageSource source)
    {
        m_source = source;
    }

    public bool GetFreeRotate()
    {
        return m_freeRotate;
    }

    public Quaternion GetOriginalRotation()
    {
        return m_originalRotation;
    }
}
