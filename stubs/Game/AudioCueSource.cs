// Stand-in for the game's AudioCueSource: plays a cue when its object spawns.
using System;
using UnityEngine;

public class AudioCueSource : MonoBehaviour
{
    private AudioCue m_playOnSpawn;

    private void OnEnable()
    {
        if (m_playOnSpawn != null) m_playOnSpawn.Play(transform.position);
    }

    public void Play(AudioCue cue)
    {
        if (cue != null) cue.Play(transform.position);
    }
}
