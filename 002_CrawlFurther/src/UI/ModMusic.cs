/*
 * Swaps the game's music cues for custom .ogg and .wav tracks. Begin scans the registered folders
 * once and runs a coroutine on a persistent object that decodes each file into a clip. A Harmony
 * prefix on SystemMain.PlayMusic sends every requested cue through Map. Map returns a jukebox pin
 * while it holds, repeats the last choice for a repeated request, or, by a set chance, wraps a
 * random clip in a cue cloned from the requested one. ForceTrack and ForceVanilla pin a choice for
 * the current floor; a floor change or an ineligible request releases the pin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.UI
{
    /// <summary>
    /// Egyeni zene: ogg / wav fajlok a megadott mappakbol, a jatek AudioCue-jai helyett.
    /// </summary>
    public static class ModMusic
    {
        /// <summary>
        /// Folders are compared without regard to case, so the same path is registered only once.
        /// </summary>
        private static readonly List<string> s_folders = new List<string>();
        /// <summary>
        /// Holds only clips that loaded and run longer than 1 s, in sorted file order; TrackName
        /// and ForceTrack index into it.
        /// </summary>
        private static readonly List<AudioClip> s_clips = new List<AudioClip>();
        /// <summary>
        /// One cue per clip, built on first use by CueFor.
        /// </summary>
        private static readonly Dictionary<AudioClip, AudioCue> s_cues = new Dictionary<AudioClip, AudioCue>();
        /// <summary>
        /// Appended during loading, logged when loading ends and reported by SelfCheck.
        /// </summary>
        private static readonly List<string> s_failed = new List<string>();
        /// <summary>
        /// Cues that CueFor made; Eligible rejects them so a replacement is never replaced again.
        /// </summary>
        private static readonly HashSet<AudioCue> s_mine = new HashSet<AudioCue>();

        public static void AddFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }

            foreach (string f in s_folders)
            {
                if (string.Equals(f, folder, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            s_folders.Add(folder);
        }

        public static bool Loading { get; private set; }
        public static int Count { get { return s_clips.Count; } }

        public static void Begin()
        {
            // s_started is set only when the setting is on, so Begin can still run later once
            // custom music is enabled.
            if (s_started || !UiSettings.CustomMusic)
            {
                return;
            }

            // Set before scanning, so an exception in the scan does not cause it to run again.
            s_started = true;
            try
            {
                var files = new List<string>();
                foreach (string folder in s_folders)
                {
                    if (!Directory.Exists(folder))
                    {
                        FurtherCore.Log.LogInfo("Music: no music folder (" + folder + ")");
                        continue;
                    }

                    // Only files directly in the folder are found; subfolders are not searched.
                    foreach (string f in Directory.GetFiles(folder))
                    {
                        string ext = Path.GetExtension(f).ToLowerInvariant();
                        if (ext == ".ogg" || ext == ".wav")
                        {
                            files.Add(f);
                        }
                    }
                }

                // Hang szerint sem rendezzuk: ABC, igy kiszamithato.
                files.Sort(StringComparer.OrdinalIgnoreCase);
                if (files.Count == 0)
                {
                    FurtherCore.Log.LogInfo("Music: no .ogg / .wav files to add");
                    return;
                }

                // The empty Runner component only hosts the coroutine, and DontDestroyOnLoad keeps
                // it running across scene loads.
                var runner = new GameObject("CrawlMod_Music");
                UnityEngine.Object.DontDestroyOnLoad(runner);
                runner.AddComponent<Runner>().StartCoroutine(Load(files));
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogError("Music: " + e);
            }
        }

        private static IEnumerator Load(List<string> files)
        {
            Loading = true;
            foreach (string path in files)
            {
                bool ogg = path.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase);
                // Files load one after another; backslashes become forward slashes to form a file
                // URL.
                var www = new WWW("file:///" + path.Replace('\\', '/'));
                yield return www;

                AudioClip clip = null;
                try
                {
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        throw new Exception(www.error);
                    }

                    clip = www.GetAudioClipCompressed(false, ogg ? AudioType.OGGVORBIS : AudioType.WAV);
                }
                catch (Exception e)
                {
                    s_failed.Add(Path.GetFileName(path) + ": " + e.Message);
                }

                if (clip != null)
                {
                    float wait = 0f;
                    // Polls once per frame, asking for the audio data while the clip is unloaded,
                    // and stops waiting after 20 s of unscaled time; the state check below then
                    // decides.
                    while (clip.loadState == AudioDataLoadState.Unloaded || clip.loadState == AudioDataLoadState.Loading)
                    {
                        if (clip.loadState == AudioDataLoadState.Unloaded)
                        {
                            clip.LoadAudioData();
                        }

                        wait += Time.unscaledDeltaTime;
                        if (wait > 20f)
                        {
                            break;
                        }

                        yield return null;
                    }

                    // A clip that decoded but is 1 s or shorter is also reported as a failure,
                    // with the state Loaded.
                    if (clip.loadState == AudioDataLoadState.Loaded && clip.length > 1f)
                    {
                        clip.name = "ModMusic_" + Path.GetFileNameWithoutExtension(path);
                        // Keeps an unused-assets sweep from unloading the clip while no cue plays
                        // it.
                        clip.hideFlags |= HideFlags.DontUnloadUnusedAsset;
                        s_clips.Add(clip);
                        FurtherCore.Log.LogInfo(string.Format("Music: loaded {0} ({1:0.0} s, {2} Hz, {3} ch)",
                            Path.GetFileName(path), clip.length, clip.frequency, clip.channels));
                    }
                    else
                    {
                        s_failed.Add(Path.GetFileName(path) + ": could not be decoded (" + clip.loadState + ")");
                    }
                }

                // A WWW memorias a hang: kulonben nem ol el. A clip maradhat.
                www.Dispose();
                clip = null;
            }

            Loading = false;
            foreach (string f in s_failed)
            {
                FurtherCore.Log.LogWarning("Music: " + f);
            }
        }

        private static bool Eligible(AudioCue cue)
        {
            // The checks run in order: own cues, then named game cues, then environment music,
            // then the current environment.
            if (cue == null || s_mine.Contains(cue))
            {
                return false;
            }

            Constants c = Singleton<Constants>.Get;
            if (c != null)
            {
                if (cue == c.m_musicTitle)
                {
                    // The title cue is replaced only when the title setting allows it.
                    return UiSettings.CustomMusicOnTitle;
                }

                if (cue == c.m_musicGame)
                {
                    return true;
                }

                // Level 10, boss, lead-in, win and lose music are never replaced.
                if (cue == c.m_musicLevel10 || cue == c.m_musicBoss || cue == c.m_musicBossLeadIn
                    || cue == c.m_musicWin || cue == c.m_musicLose)
                {
                    return false;
                }
            }

            // Built once from every Environment loaded at that moment; later ones get in only
            // through the current-environment check below.
            if (s_envMusic == null)
            {
                s_envMusic = new HashSet<AudioCue>();
                foreach (Environment env in Resources.FindObjectsOfTypeAll<Environment>())
                {
                    if (env != null && env.GetMusic() != null)
                    {
                        s_envMusic.Add(env.GetMusic());
                    }
                }
            }

            if (s_envMusic.Contains(cue))
            {
                return true;
            }

            // Any exception from the environment lookup leaves the cue ineligible.
            try
            {
                Environment e = SystemGame.GetEnvironment();
                if (e != null && e.GetMusic() == cue)
                {
                    s_envMusic.Add(cue);
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        public static int TrackCount
        {
            // Reads 0 while custom music is off, so TrackName and ForceTrack reject every index.
            get { return UiSettings.CustomMusic ? s_clips.Count : 0; }
        }

        public static string TrackName(int i)
        {
            if (i < 0 || i >= TrackCount)
            {
                return string.Empty;
            }

            // The "ModMusic_" prefix is 9 characters long; dashes and underscores become word
            // breaks and each word is capitalised, so "ModMusic_deep-cave_2" becomes "Deep Cave
            // 2".
            string n = s_clips[i].name;
            if (n.StartsWith("ModMusic_", StringComparison.Ordinal))
            {
                n = n.Substring(9);
            }

            string[] parts = n.Replace('-', '_').Split('_');
            for (int k = 0; k < parts.Length; k++)
            {
                if (parts[k].Length > 0)
                {
                    parts[k] = char.ToUpperInvariant(parts[k][0]) + parts[k].Substring(1);
                }
            }

            return string.Join(" ", parts).Trim();
        }

        /// <summary>
        /// A jelenlegi palyara jatszatja le; a kovetkezo belepeskor tovabbra is
        /// random, a jelenlegi igyekezet marad.
        /// </summary>
        public static void ForceTrack(int i)
        {
            if (i < 0 || i >= TrackCount)
            {
                return;
            }

            // The floor's cue serves both as the clone template and as the request handed to
            // PlayMusic.
            AudioCue template = FloorCue();
            if (template == null)
            {
                return;
            }

            AudioCue cue = CueFor(s_clips[i], template);
            if (cue == null)
            {
                return;
            }

            // Recorded so that the next random pick in Map avoids this clip.
            s_lastTrack = s_clips[i];
            Pin(cue, template);
        }

        public static void ForceVanilla(object cueOrName)
        {
            AudioCue cue = cueOrName as AudioCue;
            // A name is matched without regard to case against VanillaFloorCues; an unknown name
            // or an unsupported object does nothing.
            if (cue == null && cueOrName is string name)
            {
                foreach (AudioCue c in VanillaFloorCues())
                {
                    if (c != null && string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        cue = c;
                        break;
                    }
                }
            }

            if (cue == null)
            {
                return;
            }

            Pin(cue, FloorCue() ?? cue);
        }

        /// <summary>
        /// Releases the pin and forgets the last request and choice, so the next Map call chooses
        /// afresh.
        /// </summary>
        public static void ClearForce()
        {
            s_pinned = null;
            s_pinnedFloor = int.MinValue;
            s_lastRequest = null;
            s_lastChoice = null;
        }

        public static System.Collections.Generic.List<AudioCue> VanillaFloorCues()
        {
            // Distinct environment cues in the order Resources returns them, then the main game
            // cue if it is not already there.
            var list = new System.Collections.Generic.List<AudioCue>();
            foreach (Environment env in Resources.FindObjectsOfTypeAll<Environment>())
            {
                if (env != null && env.GetMusic() != null && !list.Contains(env.GetMusic()))
                {
                    list.Add(env.GetMusic());
                }
            }

            Constants c = Singleton<Constants>.Get;
            if (c != null && c.m_musicGame != null && !list.Contains(c.m_musicGame))
            {
                list.Add(c.m_musicGame);
            }

            return list;
        }

        private static int Floor()
        {
            try
            {
                // Any exception gives floor 0.
                return SystemGame.GetLevel();
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// A jatek keresese, a kornyezet hangja, vagy vegul a cim: futasidoben kell.
        /// </summary>
        private static AudioCue FloorCue()
        {
            // The last eligible request is preferred, then the current environment's music, then
            // the main game cue.
            if (s_lastRequest != null && Eligible(s_lastRequest))
            {
                return s_lastRequest;
            }

            try
            {
                Environment env = SystemGame.GetEnvironment();
                if (env != null && env.GetMusic() != null)
                {
                    return env.GetMusic();
                }
            }
            catch
            {
            }

            Constants c = Singleton<Constants>.Get;
            return c != null ? c.m_musicGame : null;
        }

        private static void Pin(AudioCue cue, AudioCue request)
        {
            // The floor is recorded so that Map drops the pin once the level changes.
            s_pinned = cue;
            s_pinnedFloor = Floor();
            s_lastRequest = request;
            s_lastChoice = cue;
            FurtherCore.Log.LogInfo("Music: jukebox pinned " + cue.name + " for floor " + s_pinnedFloor);
            // The request, not the pinned cue, is passed on; the prefix then maps it back to the
            // pinned cue because it matches s_lastRequest on the same floor.
            SystemMain.PlayMusic(request, 1.5f);
        }

        /// <summary>
        /// A SystemMain.PlayMusic-prefixen at - csak igy talalja el minden jatek-forrasu zene
        /// (menu, kezdes, szintatlepes, boss). A mod sajat hangjai kozvetlenul meghivjak, ezeket
        /// nem erinti.
        /// </summary>
        internal static AudioCue Map(AudioCue cue)
        {
            if (cue == null)
            {
                return cue;
            }

            // Jukebox: csak a szint vegeig, es csak a szint jatek-zenejere - titlen es
            // boss-szinten a jatek sajat cime marad.
            if (s_pinned != null)
            {
                // Another eligible request on the same floor also gets the pinned cue; any other
                // request, such as title or boss music, or a new floor ends the pin and falls
                // through.
                if (Floor() == s_pinnedFloor && (cue == s_lastRequest || Eligible(cue)))
                {
                    s_lastRequest = cue;
                    s_lastChoice = s_pinned;
                    return s_pinned;
                }

                ClearForce();
            }

            if (!UiSettings.CustomMusic)
            {
                return cue;
            }

            if (!s_started)
            {
                // Loading starts on the first music request when Begin has not run yet.
                Begin();
            }

            // Egy PlayMusic-on belul mindegyik hivas ugyanazt kapja, kulonben a crossfade
            // minden ilyenkor elinditott egy jat uj hangot.
            if (cue == s_lastRequest && s_lastChoice != null && Floor() == s_lastFloor)
            {
                return s_lastChoice;
            }

            s_lastRequest = cue;
            // The original cue is the default, so an ineligible cue, a failed roll or a failed
            // CueFor returns it unchanged.
            s_lastChoice = cue;
            s_lastFloor = Floor();

            // Random.value lies in [0, 1], so a chance of 0.3 replaces about three in ten eligible
            // requests.
            if (s_clips.Count > 0 && Eligible(cue) && UnityEngine.Random.value < UiSettings.CustomMusicChance)
            {
                // Egymas utan ne ugyanaz jojjon, ha van valasztek.
                var list = new List<AudioClip>(s_clips);
                // With a single clip, the same track may play again.
                if (list.Count > 1 && s_lastTrack != null)
                {
                    list.Remove(s_lastTrack);
                }

                AudioClip track = list[UnityEngine.Random.Range(0, list.Count)];
                AudioCue mine = CueFor(track, cue);
                if (mine != null)
                {
                    s_lastChoice = mine;
                    s_lastTrack = track;
                    FurtherCore.Log.LogInfo("Music: playing " + track.name + " in place of " + cue.name);
                }
            }

            return s_lastChoice;
        }

        private class Runner : MonoBehaviour
        {
        }

        /// <summary>
        /// Set once by Begin and never cleared.
        /// </summary>
        private static bool s_started;
        private static AudioCue s_lastRequest;
        private static AudioCue s_lastChoice;
        private static AudioClip s_lastTrack;
        /// <summary>
        /// int.MinValue never equals a real floor, so the first request is never served from the
        /// cache.
        /// </summary>
        private static int s_lastFloor = int.MinValue;
        private static AudioCue s_pinned;
        private static int s_pinnedFloor = int.MinValue;

        private static AudioCue CueFor(AudioClip clip, AudioCue template)
        {
            AudioCue cue;
            // A cached cue whose object was destroyed compares equal to null and is rebuilt.
            if (s_cues.TryGetValue(clip, out cue) && cue != null)
            {
                return cue;
            }

            try
            {
                // The clone is inactive and persistent; the template is only copied and never
                // changed.
                GameObject go = UnityEngine.Object.Instantiate(template.gameObject);
                go.name = clip.name;
                go.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(go);

                cue = go.GetComponent<AudioCue>();
                AudioCue.Clip old = template.m_sounds != null && template.m_sounds.Count > 0 ? template.m_sounds[0] : null;
                // Volume is the template's first sound's maximum times the setting clamped to 0 to
                // 2, for example 0.8 × 1.5 = 1.2; it is fixed when the cue is built, so a later
                // change to the setting does not affect cached cues.
                float vol = (old != null ? old.m_volume.Max : 1f) * Mathf.Clamp(UiSettings.CustomMusicVolume, 0f, 2f);
                cue.m_type = AudioCue.PickType.ITEM;
                cue.m_chance = 1f;
                cue.m_alsoPlay = null;
                // A single looping clip with full weight and neutral pitch, so the cue always
                // plays this track.
                cue.m_sounds = new List<AudioCue.Clip> { new AudioCue.Clip
                {
                    m_sound = clip,
                    m_weight = 100f,
                    m_loop = true,
                    m_volume = new MinMaxRange(vol),
                    m_pitch = new MinMaxRange(1f)
                } };
                // UpdateWeights is called after m_sounds is replaced.
                cue.UpdateWeights();

                s_cues[clip] = cue;
                s_mine.Add(cue);
                return cue;
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogError("Music cue: " + e);
                return null;
            }
        }

        private static HashSet<AudioCue> s_envMusic;

        public static void SelfCheck(Action<string> bad)
        {
            foreach (string f in s_failed)
            {
                bad("music " + f);
            }

            // Both music entry points are checked by name so that a game update that renames them
            // is reported.
            if (AccessTools.Method(typeof(SystemMain), "PlayMusic") == null)
            {
                bad("SystemMain.PlayMusic not found");
            }
            if (AccessTools.Method(typeof(SystemMain), "PlayMusicSynced") == null)
            {
                bad("SystemMain.PlayMusicSynced not found");
            }
        }
    }

    /// <summary>
    /// SystemMain.PlayMusic-prefixen at - csak igy talalja el minden jatek-forrasu zene (menu,
    /// kezdes, szintatlepes, boss). A mod sajat hangjai kozvetlenul meghivjak, ezeket nem erinti.
    /// </summary>
    [HarmonyPatch(typeof(SystemMain), "PlayMusic")]
    internal static class Patch_ModMusicPlay
    {
        /// <summary>
        /// Map's result replaces the argument by ref; if Map throws, the game's cue passes through
        /// unchanged and only a warning is logged.
        /// </summary>
        private static void Prefix(ref AudioCue cue)
        {
            try
            {
                cue = ModMusic.Map(cue);
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Music: " + e.Message);
            }
        }
    }
}
