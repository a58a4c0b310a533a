// Stand-in for the game's SystemAudio: plays cues and the music track; keeps what played.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemAudio : Singleton<SystemAudio>
{
    private AudioCue m_music;
    private List<string> m_played = new List<string>();

    public static void Play(AudioCue cue)
    {
        if (cue != null) cue.Play();
    }

    public static void Play(AudioCue cue, Vector3 position)
    {
        if (cue != null) cue.Play(position);
    }

    public static void Play(AudioCue cue, Transform at)
    {
        if (cue != null) cue.Play(at != null ? at.position : Vector3.zero);
    }

    public static void PlayMusic(AudioCue cue)
    {
        if (!HasInstance()) return;
        Get.m_music = cue;
        if (cue != null) cue.Play();
    }

    public static void StopMusic(float fadeTime)
    {
        if (HasInstance()) Get.m_music = null;
    }

    public static AudioCue GetMusic()
    {
        return HasInstance() ? Get.m_music : null;
    }

    public void OnCuePlayed(AudioCue cue, AudioCue.Clip clip, Vector3 position)
    {
        m_played.Add(cue.name);
        if (m_played.Count > 64) m_played.RemoveAt(0);
    }

    public List<string> GetPlayed()
    {
        return m_played;
    }
}
