using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrawlFurther.Tests
{
    // Boots the host in-process once for every test (the mod keeps static state): a fresh game folder
    // holding the plug-ins the build put in the host's BepInEx/plugins/ and the config the jobs need at
    // start (test mode, dev keys, mod bosses), then five seconds of frames.
    public sealed class HostFixture
    {
        public string BootText { get; private set; }
        // What the screen showed once the start had settled (the load banner fades after a while).
        public string BootLook { get; private set; }

        public HostFixture()
        {
            // tests/CrawlFurther.Tests/bin/<Configuration>/<tfm>/ -> stubs/Host/bin/<Configuration>/<tfm>/
            DirectoryInfo bin = new DirectoryInfo(System.AppContext.BaseDirectory);
            string plugins = Path.Combine(bin.FullName, "../../../../../stubs/Host/bin", bin.Parent.Name, bin.Name, "BepInEx/plugins");
            string root = Path.Combine(bin.FullName, "game");
            if (Directory.Exists(root)) Directory.Delete(root, true);
            foreach (string f in Directory.GetFiles(plugins, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(root, "BepInEx/plugins", Path.GetRelativePath(plugins, f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            // The other mods' stand-ins join them, each in its own folder, as the README's start puts them there.
            foreach (string m in new[] { "CrawlOnline", "CrawlAPI", "CrawlBossKit" })
            {
                Directory.CreateDirectory(Path.Combine(root, "BepInEx/plugins", m));
                File.Copy(Path.Combine(bin.FullName, "../../../../../stubs/OtherMods", m, "bin", bin.Parent.Name, bin.Name, m + ".dll"),
                    Path.Combine(root, "BepInEx/plugins", m, m + ".dll"));
            }
            Directory.CreateDirectory(Path.Combine(root, "BepInEx/config"));
            File.WriteAllText(Path.Combine(root, "BepInEx/config/CrawlMod.Debug.cfg"),
                "[General]\nDebugKeys = true\n[Testing]\nTestMode = true\n[SecretStatues]\nForce = Normal\n");
            File.WriteAllText(Path.Combine(root, "BepInEx/config/com.valtalin.crawlfurther.cfg"), "[Bosses]\nEnabled = true\n");
            Root = root;
            BootText = Host.Program.Boot(root);
            Run("frames 300");
            BootLook = Run("look");
        }

        // Runs one host command (help, frames N, key K, click TEXT, look, open MENU, play); returns what it printed.
        public string Run(string command) { return Host.Program.Run(command); }

        // Test mode's panel (F2): on the page, the action pressed; returns what the panel said.
        public string Panel(string page, string action)
        {
            Run("key F2");
            Run("click " + page);
            string said = Run("click " + action) + Run("frames 1");
            Run("key F2");
            return said;
        }

        // The player on the first keyboard (or keyboard 2) walks the body, a key a frame, until it stands at the point.
        public void WalkTo(UnityEngine.GameObject body, UnityEngine.Vector2 to, bool keyboard2 = false)
        {
            string[] keys = keyboard2 ? Keyboard2 : new[] { "UpArrow", "DownArrow", "LeftArrow", "RightArrow" };
            for (int i = 0; i < 400; i++)
            {
                UnityEngine.Vector2 d = to - (UnityEngine.Vector2)body.transform.position;
                if (d.magnitude < 4f) return;
                Run("key " + keys[System.Math.Abs(d.x) > System.Math.Abs(d.y) ? (d.x > 0 ? 3 : 2) : (d.y > 0 ? 0 : 1)]);
            }
        }

        // The player on the first keyboard (or keyboard 2) presses the action key (Accept).
        public void Action(bool keyboard2 = false)
        {
            Run("key " + (keyboard2 ? Keyboard2[7] : "Return"));
        }

        // `play` with the hero alone (for tests that hit or place her): the hitboxes still flying from the last
        // run are cleared before it starts, and the monster player's body (its bot hunts the hero) after.
        public UnityEngine.GameObject PlayAlone()
        {
            foreach (DamageEffect d in UnityEngine.Object.FindObjectsOfType<DamageEffect>()) SystemPool.Despawn(d.gameObject);
            Run("play");
            foreach (PlayerData pd in SystemPlayers.GetActivePlayers()) if (!pd.IsHero) SystemPool.Despawn(pd.GameObject);
            return SystemLevel.GetHeroObject();
        }

        // Keyboard 2's keys as a second person sharing the keyboard sets them on the keyboards page: the number
        // pad's 8 2 4 6 move, 0 jumps, 5 attacks, 9 is the special, + accepts and - goes back.
        private static readonly string[] Keyboard2 = { "Keypad8", "Keypad2", "Keypad4", "Keypad6", "Keypad0", "Keypad5", "Keypad9", "KeypadPlus", "KeypadMinus" };

        public void Keys(params string[] keys)
        {
            foreach (string k in keys) { Run("key " + k); Run("frames 1"); }
        }

        // A person joins the join menu's first free panel and confirms the god, the origin and the ghost form
        // that many steps right of the first of each list (READY): on the first keyboard, or on keyboard 2 (its
        // keys set on the keyboards page first).
        public void Join(bool keyboard2, int god, int origin = 0, int form = 0)
        {
            if (keyboard2) SetKeyboard2();
            // up, left, right and accept on that keyboard
            string[] k = keyboard2 ? new[] { "Keypad8", "Keypad4", "Keypad6", "KeypadPlus" } : new[] { "UpArrow", "LeftArrow", "RightArrow", "Return" };
            Run("open MenuJoin");
            Keys(k[3], k[0], k[0], k[0], k[0], k[1], k[1]);      // joins; the strip's first entry
            foreach (int steps in new[] { god, origin, form })
            {
                for (int i = 0; i < steps; i++) Keys(k[2]);
                Keys(k[3]);
            }
        }

        // Keyboard 2's keys, set on the keyboards page where they are not yet.
        public void SetKeyboard2()
        {
            if (SystemInput.GetBinding((eController)5) != null) return;
            Run("open MenuKeyboards");
            for (int i = 0; i < 8; i++) Keys("UpArrow");    // a list keeps its place from an earlier visit
            Keys("DownArrow", "Return");
            Keys(Keyboard2);
            Keys("UpArrow");
        }

        // Everything the host and the plug-ins printed since the start.
        public string Log { get { return Host.Program.Output; } }

        // The game folder the host plays from.
        public string Root { get; private set; }
    }

    [CollectionDefinition("Host")]
    public sealed class HostCollection : ICollectionFixture<HostFixture> { }
}
