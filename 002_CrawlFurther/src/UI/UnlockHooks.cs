/*
 * Counts progress toward unlocks from Harmony hooks on the game's events, and shows a banner for
 * each unlock the counters reach. The hooks feed Unlocks.Count, CountFraction and CountDistinct,
 * bail out whenever UnlockHooks.Excluded reports a run that earns nothing, and turn any exception
 * into a single warning per hook so the game's own method still runs. UnlockToast lives on an
 * object kept across scene loads; Ensure creates it once and loads the saved unlocks. Its Update
 * ticks Unlocks every frame and drains Unlocks.Announce one entry at a time, building a plate
 * under the menu camera that slides in, holds and slides out. If the menu camera goes away while a
 * banner shows, that unlock goes back to the front of the queue.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Testing;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.UI
{
    /// <summary>
    /// One unlock as read here: SelfCheck uses stat and target, the banner uses tier, slot and
    /// text.
    /// </summary>
    public class UnlockDef
    {
        public string id, title, text, stat, slot;
        public int target;
        public SlotTier tier;
    }

    // counters come from hooks on the game's own events: kills through PlayerData.OnKilledPlayer,
    // hero wins through OnGameComplete, ectoplasm through the change of the earned totals around
    // OnEctoplasmCollected, evolutions through PlayerMonsterData.Evolve(int). Every hook does nothing
    // in the training grounds, challenge mode, hero battles and test runs.
    [HarmonyPatch(typeof(PlayerData), "OnKilledPlayer")]
    static class Patch_UnlockKills
    {
        /// <summary>
        /// Counts only when __instance is human. A hero __instance against a non-hero other adds a
        /// HeroKills, a non-hero against a hero adds a HeroesSlain; two heroes or two non-heroes
        /// count nothing.
        /// </summary>
        static void Prefix(PlayerData __instance, PlayerData other)
        {
            try
            {
                if (__instance == null || other == null || !__instance.IsHuman || UnlockHooks.Excluded()) return;
                if (__instance.IsHero && !other.IsHero) Unlocks.Count("HeroKills", 1);
                else if (!__instance.IsHero && other.IsHero) Unlocks.Count("HeroesSlain", 1);
            }
            catch (Exception e) { UnlockHooks.Warn("kills", e); }
        }
    }

    [HarmonyPatch(typeof(PlayerData), "OnGameComplete")]
    static class Patch_UnlockWins
    {
        // runs before the game's own OnGameComplete
        static void Prefix(PlayerData __instance, bool won)
        {
            try
            {
                // Only a human hero's win counts, and not when ContinueGame.WinCounted reports
                // this player's win as already counted.
                if (won && __instance != null && __instance.IsHuman && __instance.IsHero && !UnlockHooks.Excluded()
                    && !CrawlFurther.Game.ContinueGame.WinCounted(__instance))
                    Unlocks.Count("HeroWins", 1);
                // Save runs on every completion, won or lost, even in excluded runs.
                Unlocks.Save();   // flush in case the process ends hard right after
            }
            catch (Exception e) { UnlockHooks.Warn("wins", e); }
        }
    }

    [HarmonyPatch(typeof(PlayerGameData), "OnEctoplasmCollected")]
    static class Patch_UnlockEcto
    {
        /// <summary>
        /// Earned ectoplasm is the sum of the developed and gift stats; the hooks compare it before
        /// and after the game's method.
        /// </summary>
        static float Earned(PlayerGameData gd)
        {
            var s = gd.StatsGame;
            return s.GetStat(PlayerStats.eStat.EctoplasmDeveloped) + s.GetStat(PlayerStats.eStat.EctoplasmGift);
        }

        /// <summary>
        /// __state of -1 marks a failed read, so Postfix skips rather than count the whole total.
        /// Example: 40 before and 47 after counts 7.
        /// </summary>
        static void Prefix(PlayerGameData __instance, out float __state)
        {
            __state = -1f;
            try { __state = Earned(__instance); } catch { }
        }

        static void Postfix(PlayerGameData __instance, float __state)
        {
            try
            {
                // Nothing counts while Unlocks.EctoRefunding is set and returns true.
                if (__state < 0f || (Unlocks.EctoRefunding != null && Unlocks.EctoRefunding()) || UnlockHooks.Excluded()) return;
                // The owner's id comes by reflection from the private field m_ownerPlayerId.
                var pd = SystemPlayers.GetPlayer(Util.R.Get<int>(__instance, "m_ownerPlayerId"));
                if (pd == null || !pd.IsHuman) return;
                // CountFraction takes the float difference, so partial amounts are kept.
                Unlocks.CountFraction("Ectoplasm", Earned(__instance) - __state);
            }
            catch (Exception e) { UnlockHooks.Warn("ectoplasm", e); }
        }
    }

    [HarmonyPatch(typeof(PlayerMonsterData), "Evolve", typeof(int))]
    static class Patch_UnlockEvolve
    {
        static void Postfix(PlayerMonsterData __instance, bool __result)
        {
            try
            {
                // A false __result means Evolve did not happen, so nothing counts.
                if (!__result || UnlockHooks.Excluded()) return;
                var owner = UnlockHooks.OwnerOf(__instance);
                if (owner == null || !owner.IsHuman) return;        // only the human player's monsters count
                Unlocks.Count("Evolutions", 1);
                // GetPrefab is read after Evolve has run; its name keys the FinalForms count.
                var pre = __instance.GetPrefab();
                var pl = pre != null ? pre.GetComponent<Player>() : null;
                if (pl != null && UnlockHooks.IsFinal(pl)) Unlocks.CountDistinct("FinalForms", pre.name);
            }
            catch (Exception e) { UnlockHooks.Warn("evolve", e); }
        }
    }

    public static class UnlockHooks
    {
        // the training grounds, challenge mode, hero battles and test runs earn nothing
        public static bool Excluded()
        {
            // Any exception inside the checks falls through to false, so counting goes on; the
            // HasInstance checks keep uncreated systems from being touched.
            try
            {
                if (TestMode.Active) return true;
                if (SystemTutorial.GetActive()) return true;
                if (Singleton<SystemMenu>.HasInstance() && SystemMenu.GetChallengeMode()) return true;
                if (Singleton<SystemLevel>.HasInstance() && SystemLevel.GetHeroBattleActive()) return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Labels already warned; a hook that keeps failing logs only its first failure.
        /// </summary>
        static readonly HashSet<string> s_warned = new HashSet<string>();
        public static void Warn(string what, Exception e) { if (s_warned.Add(what)) FurtherCore.Log.LogWarning("Unlock hook (" + what + "): " + e.Message); }

        /// <summary>
        /// Finds the player whose monster list holds md by reference; null when no player holds it.
        /// </summary>
        public static PlayerData OwnerOf(PlayerMonsterData md)
        {
            var all = SystemPlayers.GetPlayers();
            if (all == null) return null;
            foreach (var pd in all)
            {
                if (pd == null || pd.GameData == null) continue;
                var mons = pd.GameData.GetMonsterData();
                if (mons == null) continue;
                foreach (var m in mons) if (m == md) return pd;
            }
            return null;
        }

        /// <summary>
        /// Final when there is nothing to evolve into, or when every non-null target reports
        /// GetIsEvolveCircular for p; one non-circular target makes p not final.
        /// </summary>
        public static bool IsFinal(Player p)
        {
            var to = p.GetEvolveTo();
            if (to == null || to.Length == 0) return true;
            foreach (var n in to) if (n != null && !n.GetIsEvolveCircular(p.gameObject)) return false;
            return true;
        }

        // every final form reachable from the starting monsters of the non-trial gods
        public static List<Player> AllFinals()
        {
            // Depth-first walk from the starting monsters; seen stops cycles and repeats, so each
            // final form is listed once.
            var seen = new HashSet<Player>();
            var finals = new List<Player>();
            var stack = new Stack<Player>();
            foreach (var d in SystemDeity.GetDeities())
            {
                if (d == null || d.GetIsTrial()) continue;
                foreach (var s in d.GetStartingMonsters())
                    if (s != null && s.GetComponent<Player>() != null) stack.Push(s.GetComponent<Player>());
            }
            while (stack.Count > 0)
            {
                var p = stack.Pop();
                if (p == null || !seen.Add(p)) continue;
                if (IsFinal(p)) { finals.Add(p); continue; }
                // IsFinal already returned true for a null or empty list, so this list is
                // non-empty.
                foreach (var n in p.GetEvolveTo()) if (n != null) stack.Push(n);
            }
            return finals;
        }

        public static void SelfCheck(Action<string> bad)
        {
            Unlocks.SelfCheck(bad);
            // The final-form count is computed once, on the first FinalForms unlock, and reused.
            // An unlock is reported when fewer finals exist than one and a half times its target
            // in integer math: target 10 needs 15, target 5 needs 7.
            int finals = -1;
            foreach (var d in Unlocks.All)
                if (d.stat == "FinalForms" && (finals < 0 ? finals = AllFinals().Count : finals) < d.target * 3 / 2)
                    bad("Unlocks: only " + finals + " final forms exist for a " + d.target + "-form challenge");
            UnlockToast.Ensure();
        }
    }

    // announcement banner on the menu camera: a sliding gold or silver plate from the UnlockBanner
    // sheet, the unlock's slot and text in the game's own fonts (taken off already-built menu text)
    public class UnlockToast : MonoBehaviour
    {
        /// <summary>
        /// Hold is the whole showing time in seconds including both slides; Slide is each slide's
        /// length; TextRoom is the width the two text lines are shrunk to; LookEvery spaces the
        /// queue checks. All timing uses unscaled time.
        /// </summary>
        const float Hold = 3.6f, Slide = 0.18f, TextRoom = 112f, LookEvery = 0.25f;
        static UnlockToast s_inst;
        GameObject m_root;
        exSpriteAnimation m_anim;
        TextMesh m_text, m_sub;
        Camera m_cam;
        UnlockDef m_cur;
        float m_t, m_nextLook;
        /// <summary>
        /// Failed Build calls in a row for the entry at the head of the queue.
        /// </summary>
        int m_fails;

        public static void Ensure()
        {
            if (s_inst != null) return;
            var go = new GameObject("CrawlFurther.Unlocks");
            DontDestroyOnLoad(go);
            s_inst = go.AddComponent<UnlockToast>();
            Unlocks.Load();
        }

        void Update()
        {
            Unlocks.Tick();
            if (m_cur == null)
            {
                // Peek leaves the entry queued, so a failed Build can retry it.
                if (Unlocks.Announce.Count == 0 || Time.unscaledTime < m_nextLook) return;
                m_nextLook = Time.unscaledTime + LookEvery;
                var cam = MenuCamera();
                if (cam == null) return;
                var def = Unlocks.Announce.Peek();
                m_t = 0f;
                if (!Build(cam, def))
                {
                    // try again in a moment, but never wedge the queue behind one that keeps failing
                    if (++m_fails >= 3) { Unlocks.Announce.Dequeue(); m_fails = 0; }
                    return;
                }
                m_fails = 0;
                m_cur = Unlocks.Announce.Dequeue();
            }
            // The banner or the menu camera is gone; the unlock is requeued and shown again later.
            if (m_root == null || m_cam == null || !m_cam.isActiveAndEnabled)
            {
                Requeue(m_cur);
                Hide();
                return;
            }
            m_t += Time.unscaledDeltaTime;
            // k rises from 0 to 1 over the first 0.18 s, stays 1 until 3.42 s, then falls to 0 at
            // 3.6 s. Example: m_t 0.09 gives 0.5, and so does m_t 3.51.
            float k = m_t < Slide ? m_t / Slide
                    : m_t > Hold - Slide ? Mathf.Max(0f, (Hold - m_t) / Slide) : 1f;
            Place(k);
            // Hide clears m_cur, so the next Update looks at the queue again.
            if (m_t >= Hold) Hide();
        }

        void OnApplicationQuit() { Unlocks.Save(); }

        // the menu went away under the banner: put it back at the front of the queue
        static void Requeue(UnlockDef c)
        {
            if (c == null) return;
            // Rebuilds the queue with c first and drops any other copy of c.
            var pend = Unlocks.Announce.ToArray();
            Unlocks.Announce.Clear();
            Unlocks.Announce.Enqueue(c);
            foreach (var d in pend) if (d != c) Unlocks.Announce.Enqueue(d);
        }

        // the menu camera only
        static Camera MenuCamera()
        {
            foreach (var c in Camera.allCameras)
                if (c != null && c.isActiveAndEnabled && c.orthographic && c.name == "CameraMenu") return c;
            return null;
        }

        // any already-built TextMesh by font name (any with a font otherwise)
        static TextMesh FindFont(string want)
        {
            // Returns the first TextMesh whose font name contains want, else the first with any
            // font, else null.
            TextMesh any = null;
            foreach (var t in FindObjectsOfType<TextMesh>())
            {
                if (t.font == null) continue;
                if (t.font.name.Contains(want)) return t;
                if (any == null) any = t;
            }
            return any;
        }

        // both lines copy the game's own text: font object, size, scale and material
        TextMesh MakeText(TextMesh src, string name, float y, Color col)
        {
            // The child takes the root's layer so the same camera draws it, and sits half a unit
            // off the plate in depth.
            var go = new GameObject(name);
            go.layer = m_root.layer;
            go.transform.SetParent(m_root.transform, false);
            go.transform.localPosition = new Vector3(0f, y, -0.5f);
            var tm = go.AddComponent<TextMesh>();
            tm.font = src.font;
            tm.fontSize = src.fontSize;
            tm.characterSize = src.characterSize;
            tm.anchor = TextAnchor.MiddleCenter;
            tm.alignment = TextAlignment.Center;
            tm.color = col;
            // The source's material is copied so the glyphs draw with that font's texture.
            go.GetComponent<MeshRenderer>().sharedMaterial = src.GetComponent<MeshRenderer>().sharedMaterial;
            return tm;
        }

        bool Build(Camera cam, UnlockDef def)
        {
            try
            {
                // Hide clears any earlier banner before this one is built.
                Hide();
                m_cam = cam;
                var sheet = SpriteSheets.Get("UnlockBanner");
                if (sheet == null) return false;
                string flavor = def.tier == SlotTier.Gold ? "Gold" : "Silver";
                m_root = new GameObject("ModUnlockBanner");
                m_root.layer = cam.gameObject.layer;
                m_root.transform.SetParent(cam.transform, false);
                m_root.AddComponent<MeshFilter>();
                m_root.AddComponent<MeshRenderer>();
                var spr = m_root.AddComponent<exSprite>();
                spr.anchor = exPlane.Anchor.MID_CENTER;
                // The looping clip for the tier's flavour; its first frame is set as the sprite
                // before the animation plays.
                var clip = new ClipBuilder(sheet, flavor, "ModUnlockBanner" + flavor).Loop().Build();
                spr.SetSprite(sheet.atlas, clip.frameInfos[0].index, false);
                m_root.GetComponent<Renderer>().sharedMaterial = sheet.atlas.material;
                m_anim = m_root.AddComponent<exSpriteAnimation>();
                m_anim.Play(clip);

                var font = FindFont("CrawlMedium");
                var sub = FindFont("CrawlTextBodyThin") ?? font;
                // With no font found the plate shows without text.
                if (font != null)
                {
                    var k = def.tier == SlotTier.Gold ? new Color(1f, 0.91f, 0.55f) : new Color(0.92f, 0.95f, 1f);
                    m_text = MakeText(font, "Title", 4.2f, k);
                    m_text.text = def.slot + " UNLOCKED";
                    m_sub = MakeText(sub, "Sub", -4.8f, new Color(0.83f, 0.75f, 0.61f));
                    m_sub.text = def.text;
                    SlotArt.ShrinkToWidth(m_text, TextRoom);
                    SlotArt.ShrinkToWidth(m_sub, TextRoom);
                }
                // Starts collapsed at the slide-in offset, so nothing pops in at full size.
                Place(0f);
                return true;
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Unlock banner: " + e.Message); Hide(); return false; }
        }

        void Place(float k)
        {
            if (m_root == null || m_cam == null) return;
            float hy = m_cam.orthographicSize;
            // The plate hangs from the top edge: with orthographicSize 100 it sits at y 114 when k
            // is 0 and at 84 when k is 1. The height scale follows k but never drops below 0.05.
            m_root.transform.localPosition = new Vector3(0f, hy - 16f + (1f - k) * 30f, m_cam.nearClipPlane + 2f);
            m_root.transform.localScale = new Vector3(1f, Mathf.Max(0.05f, k), 1f);
        }

        void Hide()
        {
            if (m_root != null) Destroy(m_root);
            m_root = null;
            m_anim = null;
            m_text = null;
            m_sub = null;
            m_cur = null;
        }
    }
}
