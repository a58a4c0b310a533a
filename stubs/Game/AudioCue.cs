// Stand-in for the game's AudioCue: a sound (or music) picked from weighted clips and played.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioCue : MonoBehaviour
{
    public enum PickType
    {
        RANDOM = 0,
        ITEM = 1,
        SEQUENCE = 2,
    }

    // One clip the cue may play.
    [Serializable]
    public class Clip
    {
        public AudioClip m_sound;
        public float m_weight = 100f;
        public bool m_loop;
        public MinMaxRange m_volume = new MinMaxRange(1f);
        public MinMaxRange m_pitch = new MinMaxRange(1f);
    }

    public PickType m_type = PickType.RANDOM;
    public float m_chance = 1f;
    public AudioCue m_alsoPlay;
    public List<Clip> m_sounds = new List<Clip>();
    private float m_totalWeight;
    private int m_next;
    private Clip m_lastPlayed;

    public void UpdateWeights()
    {
        m_totalWeight = 0f;
        foreach (Clip c in m_sounds) if (c != null) m_totalWeight += c.m_weight;
    }

    private Clip Pick()
    {
        if (m_sounds == null || m_sounds.Count == 0) return null;
        if (m_type != PickType.RANDOM) return m_sounds[m_next++ % m_sounds.Count];
        if (m_totalWeight <= 0f) UpdateWeights();
        float r = UnityEngine.Random.Range(0f, m_totalWeight);
        foreach (Clip c in m_sounds)
        {
            if (c == null) continue;
            r -= c.m_weight;
            if (r <= 0f) return c;
        }
        return m_sounds[m_sounds.Count - 1];
    }

    public void Play()
    {
        Play(transform.position);
    }

    public void Play(Vector3 position)
    {
        if (UnityEngine.Random.value > m_chance) return;
        m_lastPlayed = Pick();
        if (Singleton<SystemAudio>.HasInstance()) SystemAudio.Get.OnCuePlayed(this, m_lastPlayed, position);
        if (m_alsoPlay != null && m_alsoPlay != this) m_alsoPlay.Play(position);
    }

    public Clip GetLastPlayed()
    {
        return m_lastPlayed;
    }
}
