using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.UI
{
    // music: the cue the game asks for is translated before the game's own
    // PlayMusicSynced plays it.
    [HarmonyLib.HarmonyPatch(typeof(SystemMain), "PlayMusicSynced")]
    internal static class Patch_ModMusicSynced
    {
        static void Prefix(ref AudioCue cue)
        {
            try { cue = ModMusic.Map(cue); }
            catch (Exception e) { FurtherCore.Log.LogWarning("Music: " + e.Message); }
        }
    }

    // The short tip a player sees when they take a monster: its attack and its
    // special in a few words. Shown above that player's own HUD panel.
    public struct MonsterTip
    {
        public string name, attack, special, passive;

        public MonsterTip(string name, string attack, string special, string passive = null)
        {
            this.name = name; this.attack = attack; this.special = special; this.passive = passive;
        }
    }

    public static class MonsterTips
    {
        public const float ShowTime = 7f;      // seconds on screen
        public const float FadeTime = 1f;      // seconds to fade out
        public const float FadeInTime = 0.15f; // seconds to fade in (quick pop, not slow feedback)
        public const float ShowPerLine = 1f;   // extra seconds for each line shown, fade included

        // whether tips show, for which players, and how often: set with the
        // TipsFor and Tooltips keys in CrawlMod.Tips.cfg and the options menu rows
        public enum Mode { All, P1, Off }
        public enum Repeat { Always, FirstTime, Off }

        private const int MaxPlayers = 8;
        private const float SameTake = 2f;
        private static ConfigFile s_cfg;
        private static ConfigEntry<bool> s_show;
        private static ConfigEntry<Mode> s_mode;
        private static ConfigEntry<Repeat> s_repeat;
        private static bool s_cfgTried;
        private static Mode s_fallback = Mode.All;
        private static Repeat s_repeatFallback = Repeat.Always;

        private static void InitConfig()
        {
            if (s_cfgTried) return;
            s_cfgTried = true;
            try
            {
                s_cfg = new ConfigFile(Path.Combine(Paths.ConfigPath, "CrawlMod.Tips.cfg"), true);
                s_show = s_cfg.Bind("General", "ShowMonsterTips", true,
                    "Old switch: false turns tips off. TipsFor below is the setting now.");
                s_mode = s_cfg.Bind("General", "TipsFor", s_show.Value ? Mode.All : Mode.Off,
                    "Who sees the short tips (a monster's attack and special when a player becomes it, an object's use near it): "
                    + "All = every player, each above their own HUD panel; P1 = only player 1; Off = none. "
                    + "Also set in the game's Options menu (Tips: ALL / P1 ONLY / OFF).");
                s_repeat = s_cfg.Bind("General", "Tooltips", Repeat.Always,
                    "When a monster's tip shows: Always = every time a player takes that monster; "
                    + "FirstTime = only the first time that player's save (profile) takes it (kept in CrawlMod.TipsSeen.txt); "
                    + "Off = never. Off here or in TipsFor hides tips. Also set in the game's Options menu (Tooltips: ALWAYS / FIRST TIME / OFF).");
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogError("Monster tips: config failed, using defaults: " + e.Message);
            }
        }
        public static Mode TipsFor
        {
            get { InitConfig(); return s_mode != null ? s_mode.Value : s_fallback; }
            set
            {
                InitConfig();
                if (s_mode != null) s_mode.Value = value; else s_fallback = value;
                if (s_show != null) s_show.Value = value != Mode.Off;
                if (value == Mode.Off) TipView.HideAll();
                FurtherCore.Log.LogInfo("Tips: " + value);
            }
        }
        public static Repeat Tooltips
        {
            get { InitConfig(); return s_repeat != null ? s_repeat.Value : s_repeatFallback; }
            set
            {
                InitConfig();
                if (s_repeat != null) s_repeat.Value = value; else s_repeatFallback = value;
                if (value == Repeat.Off) TipView.HideAll();
                FurtherCore.Log.LogInfo("Tooltips: " + value);
            }
        }
        public static bool Enabled { get { return TipsFor != Mode.Off && Tooltips != Repeat.Off; } set { TipsFor = value ? Mode.All : Mode.Off; if (value && Tooltips == Repeat.Off) Tooltips = Repeat.Always; } }

        public static bool ShowFor(int playerId)
        {
            if (Tooltips == Repeat.Off) return false;
            Mode m = TipsFor;
            return m == Mode.All || (m == Mode.P1 && playerId == 0);
        }

        // A save's name for this player.
        private static string SaveOf(PlayerData pd)
        {
            string n = null;
            try { if (pd.Profile != null) n = pd.Profile.m_name; } catch { }
            if (string.IsNullOrEmpty(n)) return "(no profile) P" + (pd.Id + 1);
            return n.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        private static readonly HashSet<string> s_taken = new HashSet<string>();
        private static bool s_takenLoaded, s_takenUnreadable;
        private const string SeenFile = "CrawlMod.TipsSeen.txt";

        private static void LoadTaken()
        {
            if (s_takenLoaded) return;
            s_takenLoaded = true;
            try
            {
                string p = Path.Combine(Paths.ConfigPath, SeenFile);
                if (!File.Exists(p)) return;
                foreach (string line in File.ReadAllLines(p))
                    if (line.IndexOf('\t') > 0) s_taken.Add(line);
            }
            catch (Exception e)
            {
                // an unreadable file is not an empty one: do not overwrite it, or
                // every save's list would be lost over one locked read
                s_takenUnreadable = true;
                FurtherCore.Log.LogWarning("Monster tips: could not read " + SeenFile + " (it is left as it is): " + e.Message);
            }
        }

        private static void SaveTaken()
        {
            if (s_takenUnreadable) return;
            try
            {
                var lines = new List<string>();
                lines.Add("# Monsters each save has taken (profile, tab, monster). Tooltips = FirstTime "
                    + "shows a tip only for monsters not listed. Delete a line to see that tip again.");
                var sorted = new List<string>(s_taken);
                sorted.Sort(StringComparer.Ordinal);
                lines.AddRange(sorted);
                File.WriteAllLines(Path.Combine(Paths.ConfigPath, SeenFile), lines.ToArray());
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Monster tips: could not write " + SeenFile + ": " + e.Message);
            }
        }

        // true if this save had not taken this monster before (recorded if so)
        private static bool MarkTaken(PlayerData pd, string key)
        {
            LoadTaken();
            if (!s_taken.Add(SaveOf(pd) + "\t" + key)) return false;
            SaveTaken();
            return true;
        }

        // Gives the original enemy type of a ghost body.
        public static Func<Player, string> GhostKey;

        private static readonly string[] s_recentKey = new string[MaxPlayers];
        private static readonly float[] s_recentAt = new float[MaxPlayers];

        // The id of the room the player is in. 0 when there is no level and no
        // room, or when it cannot be resolved.
        internal static int RoomId()
        {
            try
            {
                if (!Singleton<SystemLevel>.HasInstance()) return 0;
                Room room = SystemLevel.GetCurrentRoom();
                return room != null ? room.GetInstanceID() : 0;
            }
            catch { return 0; }
        }
        // last possessed monster per player, and the room it came to rest in
        private static readonly string[] s_lastKey = new string[MaxPlayers];
        private static readonly int[] s_lastRoom = new int[MaxPlayers];

        // A human player who has the converted body: not a bot, boss or hero.
        private static bool IsHumanMonster(PlayerData pd)
        {
            return pd != null && pd.IsHuman && !pd.IsBot && !pd.IsBossOnlyBot && !pd.IsHero
                   && pd.Id >= 0 && pd.Id < MaxPlayers;
        }

        // The key for a monster body, null for a hero, or for a ghost body
        // whose type is not recorded: two key sources must not be guessed
        // between.
        private static string KeyOf(Player body)
        {
            if (body == null || body.Get<bool>("m_isHero")) return null;
            if (body.Get<bool>("m_isGhost"))
                return GhostKey != null ? GhostKey(body) : null;
            return body.gameObject.PrefabName();
        }

        private static void Remember(PlayerData pd, string key)
        {
            if (pd != null && pd.Id >= 0 && pd.Id < MaxPlayers)
            {
                s_lastKey[pd.Id] = key;
                s_lastRoom[pd.Id] = RoomId();
            }
        }

        // the monster this player is (or was made into): null when not in a
        // monster. For a ghost body, a boss part it last took in this room is
        // the answer.
        public static string CurrentKey(PlayerData pd)
        {
            if (pd == null || pd.IsHero) return null;
            GameObject obj = pd.GameObject;
            Player body = obj != null ? obj.GetComponent<Player>() : null;
            if (body == null || body.Get<bool>("m_isHero")) return null;
            if (body.Get<bool>("m_isGhost") && pd.Id >= 0 && pd.Id < MaxPlayers
                && s_lastKey[pd.Id] != null && s_lastRoom[pd.Id] == RoomId()
                && s_lastKey[pd.Id].IndexOf('/') > 0)
                return s_lastKey[pd.Id];
            string key = KeyOf(body);
            return Unwritten(key) ? null : key;
        }

        // a foreign fight's bosses: nothing is written for them, so show
        // nothing rather than a guessed tip
        private static bool Unwritten(string key)
        {
            MonsterTip unused;
            return key != null && !TipRegistry.TryGet(key, out unused)
                && Compat.CompatBosses.ForeignFight;
        }

        public static MonsterTip TipFor(string key, Player body)
        {
            MonsterTip t;
            if (!TipRegistry.TryGet(key, out t)) t = Fallback(key, body);
            return t;
        }

        // Called when a player (re)takes a monster body. Runs on every possession
        // swap too, which is what we want: the panel is re-made each time.
        public static void OnBody(Player body, PlayerData pd)
        {
            if (body == null || !IsHumanMonster(pd)) return;
            string key = KeyOf(body);
            if (key == null || Unwritten(key)) return;
            Remember(pd, key);
            bool first = MarkTaken(pd, key); // always recorded, even with tips off
            if (!Enabled) return;
            Show(pd, key, body, first);
        }

        // Called when a player uses a trap or object.
        public static void OnTrap(PropTrap trap, Player actioner)
        {
            if (trap == null || actioner == null) return;
            PlayerData pd = actioner.GetPlayerData();
            if (!IsHumanMonster(pd)) return;

            string key = trap.gameObject.PrefabName();
            Boss owner = trap.GetComponentInParent<Boss>();
            string boss;
            if (owner != null)
            {
                boss = owner.gameObject.PrefabName() + "/" + key;
                MonsterTip unused;
                if (!TipRegistry.TryGet(boss, out unused) && TipRegistry.TryGet(key, out unused))
                    boss = key;
            }
            else if (key.StartsWith("Boss", StringComparison.Ordinal))
                boss = key; // a lever or switch with no owner of its own
            else
                return;     // a small object: no tip
            if (Unwritten(boss)) return;
            Remember(pd, boss);
            bool first = MarkTaken(pd, boss);
            if (!Enabled) return;
            Show(pd, boss, null, first);
        }

        private static void Show(PlayerData pd, string key, Player body, bool first)
        {
            int id = pd.Id;
            Repeat mode = Tooltips;
            if (mode == Repeat.Off || (mode == Repeat.FirstTime && !first)) return;

            // Suppress double fires: the same monster taken again within a
            // moment does not re-show the panel.
            float now = UnityEngine.Time.unscaledTime;
            if (s_recentKey[id] == key && now - s_recentAt[id] < SameTake)
                return;
            s_recentKey[id] = key;
            s_recentAt[id] = now;

            Audit();

            MonsterTip t;
            if (!TipRegistry.TryGet(key, out t)) t = Fallback(key, body);
            string header = t.name;
            string tag = null;
            try
            {
                if (SystemPlayers.GetNumHumanPlayers() > 1) tag = "P" + (id + 1);
            }
            catch { }

            Color c = Color.white;
            try { if (pd.Setup != null) c = pd.Setup.m_colourGUI; } catch { }
            c.a = 1f;

            // An empty passive is a line with nothing on it: show nothing
            // (but still reserve the row, so the lines do not jump).
            string passive = string.IsNullOrEmpty(t.passive) ? null : "Passive: " + t.passive;

            // tell ghost players they possess rather than aim
            string cg = Ghosts.GhostControls.Name(pd);
            TipView.Get().Show(id, tag != null ? tag + " - " + header : header,
                Ghosts.GhostControls.Personalise("Attack: " + t.attack, cg),
                Ghosts.GhostControls.Personalise("Special: " + t.special, cg),
                Ghosts.GhostControls.Personalise(passive, cg), c, showPassive: true);
        }

        // Generic tip for any monster we have not written one for: the enemy's own
        // name, and an explanation of its primary attack and any special. The point
        // is that the player knows it is a monster, not an incomprehensible blank.
        private static readonly HashSet<string> s_missingLogged = new HashSet<string>();

        private static MonsterTip Fallback(string key, Player body)
        {
            if (s_missingLogged.Add(key))
                FurtherCore.Log.LogWarning("Monster tips: no tip written for '" + key + "', showing a generic one");
            bool hasSpecial = false;
            try { hasSpecial = body != null && body.Get<bool>("m_hasSpecialAttack"); } catch { }
            // drop any owner part, then a leading Enemy or Mod
            string name = key;
            int slash = name.LastIndexOf('/');
            if (slash >= 0) name = name.Substring(slash + 1);
            if (name.StartsWith("Enemy", StringComparison.Ordinal)) name = name.Substring(5);
            else if (name.StartsWith("Mod", StringComparison.Ordinal)) name = name.Substring(3);
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == '_') { sb.Append(' '); continue; }
                if (i > 0 && Char.IsUpper(c) && !Char.IsUpper(name[i - 1]) && name[i - 1] != '_') sb.Append(' ');
                sb.Append(c);
            }
            return new MonsterTip(
                sb.ToString().Trim(),
                "Its basic attack - try it out",
                body == null ? "none, aim with movement" : hasSpecial ? "Fills up over time - use it when ready" : "none");
        }

        // At the first tip shown, log any mod monster with no tip written, and
        // the registry size: a cheap guard against a new monster shipping
        // without a tip.
        private static bool s_audited;

        private static void Audit()
        {
            if (s_audited) return;
            s_audited = true;
            try
            {
                var missing = new List<string>();
                int members = 0;
                foreach (string key in MonsterFactory.Built.Keys)
                {
                    members++;
                    MonsterTip unused;
                    if (!TipRegistry.TryGet("Mod" + key, out unused)) missing.Add("Mod" + key);
                }
                FurtherCore.Log.LogInfo("Monster tips: " + TipRegistry.Tips.Count + " entries"
                    + " (+" + TipRegistry.Alias.Count + " aliases); " + members + " mod monsters built"
                    + (missing.Count > 0 ? ", missing: " + string.Join(", ", missing.ToArray()) : ", all covered"));
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Monster tips audit failed: " + e.Message); }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Player), "InitAsPlayer")]
    internal static class Patch_TipsInitAsPlayer
    {
        static void Postfix(Player __instance, PlayerData playerData)
        {
            try { MonsterTips.OnBody(__instance, playerData); }
            catch (Exception e) { FurtherCore.Log.LogError("Monster tips (InitAsPlayer) failed: " + e.Message); }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Player), "OnInhabitAI")]
    internal static class Patch_TipsInhabit
    {
        static void Postfix(Player __instance, PlayerData playerData)
        {
            try { MonsterTips.OnBody(__instance, playerData); }
            catch (Exception e) { FurtherCore.Log.LogError("Monster tips (OnInhabitAI) failed: " + e.Message); }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(PropTrap), "OnAction")]
    internal static class Patch_TipsTrap
    {
        static void Postfix(PropTrap __instance, Player actioner, bool __result)
        {
            if (!__result) return;
            try { MonsterTips.OnTrap(__instance, actioner); }
            catch (Exception e) { FurtherCore.Log.LogError("Monster tips (trap) failed: " + e.Message); }
        }
    }

    // ---------------- In-game option ----------------
    // Tips and Tooltips rows in the game's own Options list, attached to the
    // existing MenuOptions component.

    [HarmonyLib.HarmonyPatch(typeof(MenuOptions), "InitMenuText")]
    internal static class Patch_TipsOptions
    {
        static void Postfix(MenuOptions __instance)
        {
            try { MonsterTipsOption.Attach(__instance); }
            catch (Exception e) { FurtherCore.Log.LogError("Monster tips option failed: " + e.Message); }
        }
    }

    public class MonsterTipsOption : MonoBehaviour
    {
        public const string Message = "MsgCrawlModMonsterTips";
        public const string MessageTooltips = "MsgCrawlModTooltips";

        private MenuTextMenu m_menu;
        private int m_index = -1;
        private int m_indexTooltips = -1;
        private bool m_waiting;

        public static void Attach(MenuOptions options)
        {
            if (options == null) return;
            MenuTextMenu menu = options.Get<MenuTextMenu>("m_menuOptions");
            if (menu == null) return;

            MonsterTipsOption o = options.GetComponent<MonsterTipsOption>();
            if (o == null) o = options.gameObject.AddComponent<MonsterTipsOption>();
            o.Bind(menu);
        }

        private static string Label()
        {
            switch (MonsterTips.TipsFor)
            {
                case MonsterTips.Mode.P1: return "Tips: P1 ONLY";
                case MonsterTips.Mode.Off: return "Tips: OFF";
                default: return "Tips: ALL";
            }
        }
        private static string LabelTooltips()
        {
            switch (MonsterTips.Tooltips)
            {
                case MonsterTips.Repeat.FirstTime: return "Tooltips: FIRST TIME";
                case MonsterTips.Repeat.Off: return "Tooltips: OFF";
                default: return "Tooltips: ALWAYS";
            }
        }

        // the index of the item with this message, -1 if none
        private static int Find(List<MenuTextMenuItem> all, string message)
        {
            for (int i = 0; i < all.Count; i++)
                if (all[i] != null && all[i].Get<string>("m_message") == message) return i;
            return -1;
        }

        private int Add(MenuTextMenu menu, List<MenuTextMenuItem> all, string message, string label)
        {
            MenuTextMenuItem added = menu.AddItem(MakeData(menu, message, label));
            int idx = added != null ? all.IndexOf(added) : -1;
            if (idx >= 0) FurtherCore.Log.LogInfo("Monster tips: options item " + message + " added (" + all.Count + " items)");
            return idx;
        }

        private void Bind(MenuTextMenu menu)
        {
            if (menu == null) return;
            if (m_menu != menu)
            {
                m_menu = menu;
                m_index = -1;
                m_indexTooltips = -1;
                m_waiting = false;
            }

            if (m_index < 0 || m_indexTooltips < 0)
            {
                if (!menu.Get<bool>("m_initialised"))
                {
                    if (!m_waiting)
                    {
                        m_waiting = true;
                        menu.RegisterInitCallback(OnMenuInitialised);
                    }
                    return;
                }

                List<MenuTextMenuItem> all = menu.Get<List<MenuTextMenuItem>>("m_itemsAll");
                m_index = Find(all, Message);
                if (m_index < 0) m_index = Add(menu, all, Message, Label());
                m_indexTooltips = Find(all, MessageTooltips);
                if (m_indexTooltips < 0) m_indexTooltips = Add(menu, all, MessageTooltips, LabelTooltips());
            }

            if (m_index >= 0) menu.SetItemString(m_index, Label());
            if (m_indexTooltips >= 0) menu.SetItemString(m_indexTooltips, LabelTooltips());
        }

        private void OnMenuInitialised()
        {
            m_waiting = false;
            try { Bind(m_menu); } catch (Exception e) { FurtherCore.Log.LogError("Monster tips option failed: " + e.Message); }
        }

        private static MenuTextMenuItemData MakeData(MenuTextMenu menu, string message, string label)
        {
            // the Tutorial row, else the Flicker row, to copy its item prefab
            MenuTextMenuItemData proto = null;
            foreach (MenuTextMenuItemData d in menu.m_itemsData)
            {
                if (d == null) continue;
                if (d.m_message == "MsgTutorial" || proto == null && d.m_message == "MsgFlicker")
                { proto = d; if (d.m_message == "MsgTutorial") break; }
            }
            return new MenuTextMenuItemData
            {
                m_text = label,
                m_enabled = true,
                m_visible = true,
                m_message = message,
                m_prefabMenuItem = proto != null ? proto.m_prefabMenuItem : null,
                m_platforms = proto != null ? proto.m_platforms : (ePlatform)(-1),
            };
        }

        private void MsgCrawlModMonsterTips()
        {
            MonsterTips.TipsFor = MonsterTips.TipsFor == MonsterTips.Mode.All ? MonsterTips.Mode.P1
                : MonsterTips.TipsFor == MonsterTips.Mode.P1 ? MonsterTips.Mode.Off : MonsterTips.Mode.All;
            if (m_menu != null && m_index >= 0) m_menu.SetItemString(m_index, Label());
        }

        private void MsgCrawlModTooltips()
        {
            MonsterTips.Tooltips = MonsterTips.Tooltips == MonsterTips.Repeat.Always ? MonsterTips.Repeat.FirstTime
                : MonsterTips.Tooltips == MonsterTips.Repeat.FirstTime ? MonsterTips.Repeat.Off : MonsterTips.Repeat.Always;
            if (m_menu != null && m_indexTooltips >= 0) m_menu.SetItemString(m_indexTooltips, LabelTooltips());
        }
    }
}
