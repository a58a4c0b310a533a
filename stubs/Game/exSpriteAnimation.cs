// Stand-in for the game's exSpriteAnimation (ex2D sprite library): plays clips on the object's
// exSprite, frame by frame, sending each clip event as a message to the object.
using System;
using System.Collections.Generic;
using UnityEngine;

public class exSpriteAnimation : MonoBehaviour
{
    public List<exSpriteAnimClip> animations = new List<exSpriteAnimClip>();
    public exSpriteAnimClip defaultAnimation;
    public bool playAutomatically = true;
    private Dictionary<string, exSpriteAnimState> nameToState;
    private exSpriteAnimState m_current;
    private bool m_playing;

    private void Init()
    {
        if (nameToState != null) return;
        nameToState = new Dictionary<string, exSpriteAnimState>();
        foreach (exSpriteAnimClip c in animations) if (c != null) nameToState[c.name] = new exSpriteAnimState(c);
        if (defaultAnimation != null && !nameToState.ContainsKey(defaultAnimation.name))
            nameToState[defaultAnimation.name] = new exSpriteAnimState(defaultAnimation);
    }

    private void Awake()
    {
        nameToState = null;
        Init();
    }

    private void Start()
    {
        if (playAutomatically && defaultAnimation != null && !m_playing) Play(defaultAnimation.name);
    }

    public exSpriteAnimState AddAnimation(exSpriteAnimClip clip)
    {
        Init();
        if (clip == null) return null;
        if (!animations.Contains(clip)) animations.Add(clip);
        exSpriteAnimState state = new exSpriteAnimState(clip);
        nameToState[clip.name] = state;
        return state;
    }

    public void RemoveAnimation(exSpriteAnimClip clip)
    {
        Init();
        if (clip == null) return;
        animations.Remove(clip);
        nameToState.Remove(clip.name);
    }

    public exSpriteAnimState GetAnimation(string name)
    {
        Init();
        exSpriteAnimState s;
        if (name == null) return null;
        if (nameToState.TryGetValue(name, out s)) return s;
        exSpriteAnimClip clip = animations.Find(c => c != null && c.name == name);
        if (clip == null && defaultAnimation != null && defaultAnimation.name == name) clip = defaultAnimation;
        return clip != null ? AddAnimation(clip) : null;
    }

    public exSpriteAnimState GetCurrentAnimation()
    {
        return m_current;
    }

    public bool IsPlaying(string name)
    {
        return m_playing && m_current != null && (name == null || m_current.name == name);
    }

    public bool IsPlaying()
    {
        return IsPlaying(null);
    }

    public exSpriteAnimState Play(string name)
    {
        return Play(name, 0f);
    }

    public exSpriteAnimState Play(string name, float time)
    {
        exSpriteAnimState s = GetAnimation(name);
        if (s == null) return null;
        m_current = s;
        s.time = time;
        m_playing = true;
        Show();
        return s;
    }

    public exSpriteAnimState Play(exSpriteAnimClip clip)
    {
        return Play(clip, 0f);
    }

    public exSpriteAnimState Play(exSpriteAnimClip clip, float time)
    {
        if (clip == null) return null;
        if (GetAnimation(clip.name) == null) AddAnimation(clip);
        return Play(clip.name, time);
    }

    public void PlayDefault()
    {
        if (defaultAnimation != null)
        {
            if (GetAnimation(defaultAnimation.name) == null) AddAnimation(defaultAnimation);
            Play(defaultAnimation.name);
        }
    }

    public void Stop()
    {
        m_playing = false;
        if (m_current != null) m_current.time = 0f;
    }

    public void Pause()
    {
        m_playing = false;
    }

    // The index in the current clip's frames of the frame shown now; -1 when nothing plays.
    public int GetCurFrameIndex()
    {
        if (m_current == null || m_current.clip == null) return -1;
        return m_current.clip.frameInfos.IndexOf(m_current.clip.GetFrame(m_current.time));
    }

    public void Resume()
    {
        if (m_current != null) m_playing = true;
    }

    private void Show()
    {
        exSprite spr = GetComponent<exSprite>();
        exSpriteAnimClip.FrameInfo f = m_current != null && m_current.clip != null ? m_current.clip.GetFrame(m_current.time) : null;
        if (spr != null && f != null && (spr.atlas != f.atlas || spr.index != f.index)) spr.SetSprite(f.atlas, f.index, spr.useTextureOffset);
    }

    private void Update()
    {
        if (!m_playing || m_current == null || m_current.clip == null) return;
        exSpriteAnimState s = m_current;
        exSpriteAnimClip clip = s.clip;
        float from = s.time;
        float to = from + Time.deltaTime * s.speed;
        float length = clip.length > 0f ? clip.length : 0f;
        foreach (exSpriteAnimClip.EventInfo ev in clip.eventInfos)
        {
            if (ev == null || string.IsNullOrEmpty(ev.methodName)) continue;
            if (ev.time >= from && ev.time < to)
            {
                SendMessage(ev.methodName, ev.GetParam(), ev.msgOptions);
                if (m_current != s || !m_playing) return;
            }
        }
        s.time = to;
        if (length > 0f && to >= length)
        {
            if (s.wrapMode == WrapMode.Loop)
                s.time = to % length;
            else
            {
                s.time = length;
                m_playing = false;
                switch (clip.stopAction)
                {
                    case exSpriteAnimClip.StopAction.DefaultAnimation: PlayDefault(); break;
                    case exSpriteAnimClip.StopAction.Hide: { Renderer r = GetComponent<Renderer>(); if (r != null) r.enabled = false; } break;
                    case exSpriteAnimClip.StopAction.Deactivate: gameObject.SetActive(false); break;
                    case exSpriteAnimClip.StopAction.Destroy: UnityEngine.Object.Destroy(gameObject); break;
                }
            }
        }
        Show();
    }
}
