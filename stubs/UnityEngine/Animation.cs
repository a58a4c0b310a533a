// Stand-in for the engine's legacy UnityEngine.Animation component: its clips by name and which one is
// playing (no playback is computed).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        private List<KeyValuePair<string, AnimationClip>> m_clips = new List<KeyValuePair<string, AnimationClip>>();
        private string m_playing;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying => m_playing != null;

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            if (clip != null) m_clips.Add(new KeyValuePair<string, AnimationClip>(newName, clip));
        }
        public void RemoveClip(string clipName) { m_clips.RemoveAll(kv => kv.Key == clipName); }
        public AnimationClip GetClip(string name) { return m_clips.Find(kv => kv.Key == name).Value; }
        public int GetClipCount() { return m_clips.Count; }
        public bool IsPlaying(string name) { return m_playing == name; }

        public bool Play() { return clip != null && Play(clip.name); }

        public bool Play(string animation)
        {
            if (GetClip(animation) == null && (clip == null || clip.name != animation)) return false;
            m_playing = animation;
            return true;
        }

        public void Stop() { m_playing = null; }
        public void Stop(string name) { if (m_playing == name) m_playing = null; }
    }
}
