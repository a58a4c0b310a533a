// Stand-in for the game's Environment: a floor's look (tileset) and its music.
using System;
using UnityEngine;

public class Environment : MonoBehaviour
{
    public AudioCue m_music;

    public AudioCue GetMusic()
    {
        return m_music;
    }
}
