/*
 * Boots the content pack under BepInEx. Awake registers with the core and hands over OnGameReady,
 * which applies the patches, sets the sheet scales, installs the content and then sets s_started.
 * Before that flag is set, Update only counts down the banner timer. After it, each frame checks
 * F10, which cycles a forced boss choice through BossFactory. OnGUI stacks a fading load banner,
 * the latest boss note and an optional test line down the screen.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Logging;
using CrawlFurther.Monsters;
using CrawlFurther.Testing;
using UnityEngine;

namespace CrawlFurther.Content
{
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency("com.valtalin.crawlfurther.core")]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "com.valtalin.crawlfurther";
        public const string NAME = "Crawl: Further";
        public const string VERSION = "1.4.6";

        public static Plugin I;
        internal static ManualLogSource Log;
        internal static string ModDir;

        private static bool s_started;
        private static FurtherMod s_mod;

        private static int s_bossPick;     // 0 = random; see CycleBoss
        /// <summary>
        /// The text and remaining seconds of the on-screen note. CycleBoss sets both, so each F10
        /// press restarts a four-second display.
        /// </summary>
        private static string s_note;
        private static float s_noteTime;

        private GUIStyle m_lineStyle;

        void Awake()
        {
            I = this;
            Log = Logger;
            // Turns off Unity's GUILayout pass for OnGUI, since the drawing here only uses
            // GUI.Label with explicit Rects.
            useGUILayout = false;
            ModDir = System.IO.Path.GetDirectoryName(Info.Location);
            // OnGameReady is passed as a callback rather than called here, so patching and content
            // install wait until it is invoked.
            s_mod = Further.AddMod(this, OnGameReady);
            Log.LogInfo("Crawl: Further awake. Unity "
                + Application.unityVersion + ", dir " + ModDir);
        }

        void Update()
        {
            // Counted in unscaled time, so the banner still fades while the game is paused or
            // slowed.
            if (m_bannerTimer > 0) m_bannerTimer -= Time.unscaledDeltaTime;
            if (!s_started) return;
            GameTick();
        }

        /// <summary>
        /// NoInlining keeps this as its own JIT-compiled method, so the types it references are
        /// resolved only when it first runs. The other NoInlining helpers here are built the same
        /// way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnGameReady()
        {
            s_mod.PatchAll(PatchOrder);
            SheetScales.Register();
            ContentSetup.Install();
            if (TestMode.On) Content.Testing.ContentTestActions.Register();
            s_started = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GameTick()
        {
            if (Input.GetKeyDown(KeyCode.F10)) CycleBoss();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CycleBoss()
        {
            List<Boss> built = BossFactory.Built;
            if (built.Count == 0) return;
            // Steps through Count + 1 states, where 0 means random. With 3 built bosses, presses
            // give 1, 2, 3, 0, 1 and so on. If the list shrinks, the modulo also brings an old
            // index back into range.
            s_bossPick = (s_bossPick + 1) % (built.Count + 1);
            BossFactory.Forced = s_bossPick == 0 ? null : built[s_bossPick - 1];
            s_note = "Next boss: " + (BossFactory.Forced == null
                ? "random" : BossFactory.Forced.GetDisplayName());
            s_noteTime = 4f;
            Log.LogInfo(s_note);
        }

        private readonly GUIContent m_line = new GUIContent();

        void OnGUI()
        {
            bool note = s_noteTime > 0f;
            bool banner = m_bannerTimer > 0f;
            if (!note && !banner) return;
            if (m_lineStyle == null)
                m_lineStyle = new GUIStyle(GUI.skin.label) { wordWrap = true, clipping = TextClipping.Overflow };

            float y = 6f;
            float w = Mathf.Min(900f, Screen.width - 16f);

            if (banner)
            {
                // Alpha follows the timer clamped to 0..1, so the banner stays opaque until its
                // last second and then fades; 0.25 s left gives alpha 0.25.
                GUI.color = new Color(1f, 0.85f, 0.4f, Mathf.Clamp01(m_bannerTimer));
                y = Line("Crawl: Further " + VERSION + " loaded: "
                    + (s_started ? StatusText() : "starting")
                    + (s_started && AnyModBoss() ? "  (F10: force a mod boss)" : ""), y, w);
            }
            if (note)
            {
                // This timer is only counted down here, so it advances only while OnGUI runs.
                if (Event.current.type == EventType.Repaint) s_noteTime -= Time.unscaledDeltaTime;
                GUI.color = new Color(0.8f, 0.9f, 1f, Mathf.Clamp01(s_noteTime));
                y = Line("(Crawl: Further) " + s_note, y, w);
            }
            string test = (banner && s_started) ? TestBanner() : null;
            if (test != null)
            {
                GUI.color = new Color(1f, 0.85f, 0.4f, Mathf.Clamp01(m_bannerTimer));
                Line(test, y, w);
            }
        }

        /// <summary>
        /// Draws one wrapped label at y and returns the y just below it. The height is the wrapped
        /// text height but never less than 22 pixels.
        /// </summary>
        private float Line(string text, float y, float w)
        {
            m_line.text = text;
            float h = Mathf.Max(22f, m_lineStyle.CalcHeight(m_line, w));
            GUI.Label(new Rect(8f, y, w, h), m_line, m_lineStyle);
            return y + h;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool AnyModBoss()
        {
            return BossFactory.Built.Count > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string TestBanner()
        {
            return TestMode.Banner;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string StatusText()
        {
            return Further.Status;
        }

        /// <summary>
        /// Starts at 12 when the plugin is created, so the banner shows for the first 12 unscaled
        /// seconds either way. Until startup finishes it reads "starting".
        /// </summary>
        private float m_bannerTimer = 12f;

        /// <summary>
        /// Patch names handed to PatchAll in OnGameReady, in the order listed.
        /// </summary>
        private static readonly string[] PatchOrder =
        {
            "Patch_Items3PlayerAwake",
            "Patch_Items3HeroChange",
            "Patch_Items3Kill",
            "Patch_Items3Damage",
            "Patch_SilverAwake",
            "Patch_HeroKill",
            "Patch_UmbraelHits",
            "Patch_JinxHeroHits",
            "Patch_VhorrulHits",
            "Patch_GhostSlotsNewRun",
            "Patch_GhostSlotDamage",
            "Patch_HexBoltHits",
            "Patch_SylveneHeroHits",
            "Patch_GoldDamage",
            "Patch_GoldSecretAwake",
            "Patch_StatueDamageOut",
            "Patch_StatueDamageIn",
            "Patch_StatueAwake",
            "Patch_WeaponRuntimeAwake",
            "Patch_WeaponHeroHit",
            "Patch_WeaponHandsMaterial",
            "Patch_ItemDamageTag",
            "Patch_OssHits",
            "Patch_ZhkHeroHits",
            "Patch_ZhkHeroStruck",
            "Patch_ZhekraMantisExecute",
            "Patch_ZhekraAwake",
            "Patch_GleanerValue",
            "Patch_GleanerGathered",
            "Patch_KaurnAwake",
            "Patch_BelMoraHits",
            "Patch_SilverVariantFrames",
            "Patch_CustomGodInUse",
            "Patch_CustomPerkEcho",
        };
    }
}
