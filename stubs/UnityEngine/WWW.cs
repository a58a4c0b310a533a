// Stand-in for the engine's UnityEngine.WWW: fetches a URL; here only file:// URLs, read at once (isDone is
// true from the start; there is no network).
using System;
using System.IO;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private byte[] m_bytes;

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone => true;
        public float progress => 1f;
        public byte[] bytes => m_bytes ?? new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);

        public WWW(string url)
        {
            this.url = url;
            if (url == null || !url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                error = "unsupported URL";
                return;
            }
            string path = Uri.UnescapeDataString(url.Substring(5)).TrimStart('/');
            if (!(path.Length > 1 && path[1] == ':')) path = "/" + path;
            try { m_bytes = File.ReadAllBytes(path); }
            catch (Exception e) { error = e is FileNotFoundException || e is DirectoryNotFoundException ? "Cannot resolve destination host" : e.Message; }
        }

        public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false, Guess()); }
        public AudioClip GetAudioClip(bool threeD, bool stream) { return GetAudioClip(threeD, stream, Guess()); }
        /// <summary>
        /// threeD and stream have no effect here, since only the audio type reaches Clip; in Unity,
        /// a stream of true lets the clip start playing before the download is complete.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) { return Clip(audioType); }
        public AudioClip GetAudioClipCompressed() { return Clip(Guess()); }
        public AudioClip GetAudioClipCompressed(bool threeD) { return Clip(Guess()); }
        public AudioClip GetAudioClipCompressed(bool threeD, AudioType audioType) { return Clip(audioType); }

        AudioClip Clip(AudioType type)
        {
            AudioClip clip = AudioClip.FromFile(m_bytes, type);
            clip.name = Path.GetFileNameWithoutExtension(url ?? "");
            return clip;
        }

        AudioType Guess()
        {
            string u = url ?? "";
            return u.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase) ? AudioType.OGGVORBIS
                 : u.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) ? AudioType.WAV : AudioType.UNKNOWN;
        }

        public void Dispose() { m_bytes = null; }
    }
}
