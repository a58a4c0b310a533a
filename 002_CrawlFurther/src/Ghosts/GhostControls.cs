using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx;
using InControl;
using UnityEngine;
using CrawlFurther.Compat;
using CrawlFurther.Util;

namespace CrawlFurther.Ghosts {
    /// <summary>
    /// The ghost button of each controller, stored in CrawlFurther.Controls.cfg. A player may choose
    /// one, or the controller takes the first free default. The mouse always uses the middle click.
    /// </summary>
    public static class GhostControls {
        public const string FILE = "CrawlFurther.Controls.cfg";
        private static string Path { get { return System.IO.Path.Combine(BepInEx.Paths.ConfigPath, FILE); } }

        /// <summary>What a button with no resolved name is called.</summary>
        public const string AnyName = "C, middle click or X";

        public const float BindTime = 0.5f;

        private const float PressAt = 0.5f;
        public const float BindAt = 0.65f;

        private const int None = int.MinValue; // choice: take the default
        private const int Unset = int.MaxValue; // last seen: not resolved yet

        public const int KeyLimit = 323;

        private static int[] Filled(int n, int v) { var a = new int[n]; for (int i = 0; i < n; i++) a[i] = v; return a; }

        /// <summary>Each controller's chosen code: a key, or a pad button plus one (negative for the minus
        /// side of an axis). None takes the default.</summary>
        private static readonly int[] s_choice = Filled(9, None);

        /// <summary>The device a pad's choice was made on; null fits any pad.</summary>
        private static readonly string[] s_padDevice = new string[4];
        private static readonly int[] s_eff = Filled(9, None); // the button in use
        private static readonly int[] s_last = Filled(9, Unset);
        private static readonly bool[] s_moved = new bool[9];
        private static int s_frame = -1;
        /// <summary>A resolved result is kept for a second.</summary>
        private static float s_resolvedAt;

        /// <summary>
        /// Each keyboard's default keys, in order.
        /// </summary>
        private static readonly KeyCode[][] KeyLists = {
            new[]{ KeyCode.C, KeyCode.V }, new[]{ KeyCode.B, KeyCode.N },
            new[]{ KeyCode.M, KeyCode.Comma }, new[]{ KeyCode.Period, KeyCode.Slash },
        };
        private static readonly KeyCode[] KeyExtras = { KeyCode.G, KeyCode.H, KeyCode.J, KeyCode.K,
            KeyCode.L, KeyCode.F, KeyCode.R, KeyCode.T, KeyCode.Y, KeyCode.U, KeyCode.I, KeyCode.O,
            KeyCode.P, KeyCode.Q };
        /// <summary>Always taken: escape, enter, F8, F9 and F10.</summary>
        private static readonly KeyCode[] KeyAlways = { KeyCode.Escape, KeyCode.Return,
            KeyCode.F8, KeyCode.F9, KeyCode.F10 };
        /// <summary>The game's keyboard keys, taken while the first keyboard has no binding.</summary>
        private static readonly KeyCode[] KeyDefaults = { KeyCode.X, KeyCode.Space, KeyCode.Z,
            KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow };

        // A pad's default buttons, in order.
        private static readonly InputControlType[] PadList = { InputControlType.Action3, InputControlType.RightBumper,
            InputControlType.LeftBumper, InputControlType.RightTrigger, InputControlType.LeftTrigger,
            InputControlType.RightStickButton, InputControlType.LeftStickButton, InputControlType.Action4 };
        /// <summary>The command buttons, never a ghost button.</summary>
        private static readonly InputControlType[] PadSystem = { InputControlType.Back, InputControlType.Start, InputControlType.Select,
            InputControlType.System, InputControlType.Options, InputControlType.Pause, InputControlType.Menu,
            InputControlType.Share, InputControlType.Home, InputControlType.View, InputControlType.Power,
            (InputControlType)300 };
        /// <summary>Buttons taken together: the left stick, the right stick and the d-pad.</summary>
        private static readonly InputControlType[][] PadGroups = {
            new[]{ InputControlType.LeftStickUp, InputControlType.LeftStickDown, InputControlType.LeftStickLeft, InputControlType.LeftStickRight,
                (InputControlType)301, (InputControlType)302 },
            new[]{ InputControlType.RightStickUp, InputControlType.RightStickDown, InputControlType.RightStickLeft, InputControlType.RightStickRight,
                (InputControlType)303, (InputControlType)304 },
            new[]{ InputControlType.DPadUp, InputControlType.DPadDown, InputControlType.DPadLeft, InputControlType.DPadRight,
                (InputControlType)305, (InputControlType)306 },
        };

        /// <summary>True for a keyboard.</summary>
        public static bool IsKeyboard(int cid) {
            return cid >= 4 && cid <= 7;
        }

        /// <summary>True for a numbered pad.</summary>
        public static bool IsPad(int cid) { return cid >= 0 && cid <= 3; }

        /// <summary>True for the mouse.</summary>
        public static bool IsMouse(int cid) { return cid == 8; }

        /// <summary>
        /// True the frame a player's ghost button goes down. A network pad's press comes from Online.
        /// </summary>
        public static bool Down(PlayerData pd) {
            try {
                if (pd == null || pd.IsBot || !pd.IsActive || SystemTime.Paused) return false;
                int cid = (int)pd.ControllerId;
                if (IsPad(cid) && CompatOnline.IsNetPad(Device(cid)))
                    return CompatOnline.GhostPressed(Device(cid));
                return LocalDown(cid);
            } catch (Exception e) { Warn("Down", e); return false; }
        }

        /// <summary>On this peer's own device.</summary>
        public static bool LocalDown(int cid) {
            try {
                if (IsMouse(cid)) return UnityEngine.Input.GetMouseButtonDown(2);
                Resolve();
                if (IsKeyboard(cid))
                    return s_eff[cid] != None && UnityEngine.Input.GetKeyDown((KeyCode)s_eff[cid]);
                if (IsPad(cid)) {
                    InputDevice dev = Device(cid);
                    return dev != null && s_eff[cid] != None && !CompatOnline.IsNetPad(dev)
                        && PadWasPressed(dev, s_eff[cid]);
                }
            } catch (Exception e) { Warn("LocalDown", e); }
            return false;
        }

        /// <summary>The ghost button's name, for a player.</summary>
        public static string Name(PlayerData pd) {
            try {
                if (pd == null || (int)pd.ControllerId == None) return AnyName;
                return NameOf((int)pd.ControllerId);
            } catch (Exception e) { Warn("Name", e); return AnyName; }
        }

        /// <summary>By player number.</summary>
        public static string Name(int playerId) {
            PlayerData pd = null;
            try { pd = SystemPlayers.GetPlayer(playerId); } catch {}
            return Name(pd);
        }

        /// <summary>The name of one controller's chosen or default button.</summary>
        public static string NameOf(int cid) {
            if (IsMouse(cid)) return "middle click";
            if (!IsKeyboard(cid) && !IsPad(cid)) return AnyName;
            // A remote pad's button is not known here.
            if (CompatOnline.IsRemotePad(cid)) return AnyName;
            Resolve();
            if (s_eff[cid] == None) return "none";
            if (!IsKeyboard(cid)) return PadName(s_eff[cid]);
            return KeyName((KeyCode)s_eff[cid]);
        }

        /// <summary>
        /// Puts the name in place of the default names, and after the words "ghost button" (past a
        /// closing colour tag) unless a name in brackets already follows.
        /// </summary>
        public static string Personalise(string s, string name) {
            if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(name)) return s;
            s = s.Replace(AnyName, name);
            const string WORD = "ghost button";
            int w = s.IndexOf(WORD, StringComparison.OrdinalIgnoreCase);
            if (w < 0) return s;
            int i = w + WORD.Length;
            if (string.CompareOrdinal(s, i, "</color>", 0, "</color>".Length) == 0) i += "</color>".Length;
            string rest = s.Substring(i);
            // A name already beside the word: leave it.
            if (rest.StartsWith(" (", StringComparison.Ordinal) || rest.StartsWith("(", StringComparison.Ordinal)) return s;
            return s.Substring(0, i) + " (" + name + ")" + rest;
        }

        /// <summary>
        /// The button names for a group of players, each marked with its player number.
        /// </summary>
        public static string NameFor(IList<PlayerData> players) {
            if (players == null || players.Count == 0) return AnyName;
            if (players.Count == 1) return Name(players[0]);
            List<string> parts = new List<string>();
            foreach (PlayerData pd in players) {
                if (pd != null) parts.Add("P" + (pd.Id + 1) + " " + Name(pd));
            }
            return parts.Count > 0 ? string.Join(", ", parts.ToArray()) : AnyName;
        }

        /// <summary>
        /// Why a controller cannot choose this code, or null if it may.
        /// </summary>
        public static string Refuse(int cid, int code) {
            Resolve();
            if (IsKeyboard(cid)) {
                if (code <= 0 || code >= KeyLimit) return "not a key";
                if (KeyTakenBase().Contains(code)) return KeyName((KeyCode)code) + " is taken";
                for (int c = 4; c <= 7; c++)
                    if (c != cid && (s_choice[c] == code || (s_eff[c] == code && KeyboardInUse(c))))
                        return "keys " + (c - 3) + " has " + KeyName((KeyCode)code);
                return null;
            }
            if (IsPad(cid)) {
                if (code == None || code == 0) return "not a button";
                if (PadTaken(cid).Contains(Mathf.Abs(code) - 1)) return PadName(code) + " is taken";
                return null;
            }
            return "fixed";
        }

        /// <summary>Chooses a controller's ghost button and saves it.</summary>
        public static void Choose(int cid, int code) {
            Load();
            if (!IsKeyboard(cid) && !IsPad(cid)) return;
            Watch();
            s_choice[cid] = code;
            if (IsPad(cid)) s_padDevice[cid] = DeviceName(cid);
            s_moved[cid] = false;
            s_last[cid] = Unset;
            Changed();
            Save();
        }

        /// <summary>Back to the default.</summary>
        public static void Reset(int cid) {
            Load();
            if (cid < 0 || cid >= 9 || s_choice[cid] == None) return;
            s_choice[cid] = None;
            if (IsPad(cid)) s_padDevice[cid] = null;
            s_moved[cid] = false;
            s_last[cid] = Unset;
            Changed();
            Save();
        }

        /// <summary>Back to the defaults, for the keyboards.</summary>
        public static void ResetKeyboards() {
            for (int c = 4; c <= 7; c++) Reset(c);
        }

        /// <summary>Back to the defaults, for everyone.</summary>
        public static void ResetAll() {
            for (int c = 0; c < 9; c++) Reset(c);
        }

        /// <summary>True when a controller's ghost button is its own choice.</summary>
        public static bool IsChosen(int cid) {
            Resolve();
            return cid >= 0 && cid < 9 && s_choice[cid] != None;
        }

        /// <summary>True when a controller's resolved button changed while watched.</summary>
        public static bool Moved(int cid) {
            Resolve();
            return cid >= 0 && cid < 9 && s_moved[cid];
        }

        /// <summary>True when a controller's resolved button is the one the redrawn controls picture
        /// shows: a keyboard's first default key, a pad's first default button.</summary>
        public static bool IsPictured(int cid) {
            Resolve();
            if (IsKeyboard(cid)) return s_eff[cid] == (int)KeyLists[cid - 4][0];
            return IsPad(cid) && s_eff[cid] == (int)PadList[0] + 1;
        }

        public static void ClearMoved(int cid) { if (cid >= 0 && cid < 9) s_moved[cid] = false; }

        /// <summary>Makes the next read resolve again.</summary>
        public static void Changed() { s_frame = -1; }

        /// <summary>Resolves now and starts noting changes.</summary>
        public static void Watch() { Changed(); Resolve(); s_watching = true; }

        private static bool s_watching;

        private static void Resolve() {
            float now = Time.realtimeSinceStartup;
            if (s_frame >= 0 && now - s_resolvedAt < 1f) return;
            s_frame = Time.frameCount;
            s_resolvedAt = now;
            Load();
            bool dirty = false;
            // Chosen keys are checked first; the keyboards without one then take the first free default.
            HashSet<int> taken = KeyTakenBase();
            HashSet<int> keys = new HashSet<int>();
            for (int cid = 4; cid <= 7; cid++) {
                int chosen = s_choice[cid];
                if (chosen != None) {
                    if (chosen <= 0 || chosen >= KeyLimit || taken.Contains(chosen) || keys.Contains(chosen)) {
                        s_choice[cid] = None; dirty = true;
                    } else keys.Add(chosen);
                }
            }
            for (int cid = 4; cid <= 7; cid++) {
                int k = s_choice[cid];
                if (k == None) {
                    foreach (KeyCode c in KeyCandidates(cid - 4))
                        if (!taken.Contains((int)c) && !keys.Contains((int)c)) { k = (int)c; break; }
                    if (k != None) keys.Add(k);
                }
                Settle(cid, k);
            }
            for (int cid = 0; cid <= 3; cid++) {
                HashSet<int> systems = PadTaken(cid);
                int pad = None;
                if (s_choice[cid] != None && (s_padDevice[cid] == null || s_padDevice[cid] == DeviceName(cid) || Device(cid) == null) && Device(cid) != null) {
                    if (systems.Contains(Mathf.Abs(s_choice[cid]) - 1)) { s_choice[cid] = None; s_padDevice[cid] = null; dirty = true; }
                    else pad = s_choice[cid];
                }
                if (pad == None) foreach (InputControlType b in PadList)
                    if (!systems.Contains((int)b) && (Device(cid) == null || Device(cid).HasControl(b) || b == InputControlType.Action3))
                        { pad = (int)b + 1; break; }
                Settle(cid, pad);
            }
            s_eff[8] = 2;
            if (dirty) Save();
        }

        /// <summary>Records one controller's resolved button, noting a change while watched.</summary>
        private static void Settle(int c, int k) {
            if (s_watching && s_last[c] != Unset && s_last[c] != k) s_moved[c] = true;
            s_last[c] = k;
            s_eff[c] = k;
        }

        /// <summary>A keyboard's default keys in order, then the extras.</summary>
        private static IEnumerable<KeyCode> KeyCandidates(int slot) {
            for (int i = 0; i < KeyLists[slot].Length; i++) yield return KeyLists[slot][i];
            for (int i = 0; i < KeyExtras.Length; i++) yield return KeyExtras[i];
        }

        /// <summary>Keys no ghost button may take: the always-taken ones, Online's menu key, the game's
        /// keys while the first keyboard has no binding, and every keyboard's bound keys.</summary>
        private static HashSet<int> KeyTakenBase() {
            HashSet<int> t = new HashSet<int>();
            foreach (KeyCode k in KeyAlways) t.Add((int)k);
            int menu = CrawlFurther.Compat.CompatOnline.MenuKey;
            if (menu > 0) t.Add(menu);
            if (Binding(4) == null)
                foreach (KeyCode k in KeyDefaults) t.Add((int)k);
            for (int c = 4; c <= 7; c++) {
                int[] m = Binding(c);
                if (m != null) foreach (int k in m) if (k != None) t.Add(k);
            }
            return t;
        }

        /// <summary>A keyboard is in use when it has a binding or a human player uses it.</summary>
        private static bool KeyboardInUse(int cid) {
            if (Binding(cid) != null) return true;
            try {
                foreach (PlayerData pd in SystemPlayers.GetPlayers())
                    if (pd != null && pd.IsHuman && (int)pd.ControllerId == cid) return true;
            } catch {}
            return false;
        }

        /// <summary>The pad buttons a controller may not choose: the command buttons and the pad's bound
        /// buttons, or with no binding A, B, the left stick, the d-pad and, where the pad lacks control
        /// 300, Y. A group with one taken button is taken whole.</summary>
        private static HashSet<int> PadTaken(int cid) {
            HashSet<int> t = new HashSet<int>();
            foreach (InputControlType b in PadSystem) t.Add((int)b);
            int[] m = Binding(cid);
            if (m != null) foreach (int k in m) if (k != None && k != 0) t.Add(Mathf.Abs(k) - 1);
            if (m == null) { t.Add((int)InputControlType.Action1); t.Add((int)InputControlType.Action2);
                foreach (InputControlType b in PadGroups[0]) t.Add((int)b);
                foreach (InputControlType b in PadGroups[2]) t.Add((int)b);
                InputDevice dev = Device(cid);
                if (dev == null || dev.GetControl((InputControlType)300) == InputControl.Null) t.Add((int)InputControlType.Action4);
            }
            foreach (InputControlType[] g in PadGroups) {
                bool hit = false;
                foreach (InputControlType b in g) if (t.Contains((int)b)) { hit = true; break; }
                if (hit) foreach (InputControlType b in g) t.Add((int)b);
            }
            return t;
        }

        /// <summary>A controller's binding array in the game's input, or null.</summary>
        public static int[] Binding(int cid) {
            try {
                if (!Singleton<SystemInput>.HasInstance()) return null;
                SystemInput si = Singleton<SystemInput>.Get;
                if (s_fInputs == null) s_fInputs = R.F(typeof(SystemInput), "m_controllerInput");
                Array arr = s_fInputs.GetValue(si) as Array;
                if (arr == null || cid < 0 || cid >= arr.Length) return null;
                object ctrl = arr.GetValue(cid);
                if (ctrl == null) return null;
                if (s_fBinding == null) s_fBinding = R.F(ctrl.GetType(), "m_controllerBinding");
                object chm = s_fBinding.GetValue(ctrl);
                if (chm == null) return null;
                if (s_fArray == null) s_fArray = R.F(chm.GetType(), "m_binding");
                return s_fArray.GetValue(chm) as int[];
            } catch { return null; }
        }
        private static FieldInfo s_fInputs, s_fBinding, s_fArray;

        /// <summary>A pad's InControl device, or null for a keyboard or a pad off the list.</summary>
        public static InputDevice Device(int cid) {
            try {
                ReadOnlyCollection<InputDevice> devs = InputManager.Devices;
                if (!IsPad(cid) || devs == null || cid >= devs.Count) return null;
                return devs[cid];
            } catch { return null; }
        }

        /// <summary>The pad's device name, or null with no device.</summary>
        private static string DeviceName(int cid) {
            InputDevice dev = Device(cid);
            return dev == null ? null : dev.Meta;
        }

        /// <summary>True the frame a pad control crossed half way: up for a positive code, down for a
        /// negative one.</summary>
        public static bool PadWasPressed(InputDevice dev, int code) {
            InputControl c = dev.GetControl((InputControlType)(Mathf.Abs(code) - 1));
            if (c == null || c == InControl.InputControl.Null) return false;
            return code >= 0 ? c.LastValue < 0.5f && c.Value >= 0.5f : c.LastValue > -0.5f && c.Value <= -0.5f;
        }

        /// <summary>True while a pad control is past half way, the same ranges.</summary>
        public static bool PadIsHeld(InputDevice dev, int code) {
            InputControl c = dev.GetControl((InputControlType)(Mathf.Abs(code) - 1));
            if (c == null || c == InControl.InputControl.Null) return false;
            return code >= 0 ? c.Value >= 0.5f : c.Value <= -0.5f;
        }

        /// <summary>The name a key is called by on a menu.</summary>
        public static string KeyName(KeyCode k) {
            switch (k) {
            case KeyCode.Comma: return "comma";
            case KeyCode.Period: return "full stop";
            case KeyCode.Slash: return "slash";
            case KeyCode.Backslash: return "backslash";
            case KeyCode.Semicolon: return "semicolon";
            case KeyCode.Quote: return "quote";
            case KeyCode.BackQuote: return "backquote";
            case KeyCode.LeftBracket: return "left bracket";
            case KeyCode.RightBracket: return "right bracket";
            case KeyCode.Minus: return "minus";
            case KeyCode.Equals: return "equals";
            case KeyCode.Space: return "space";
            case KeyCode.Return: return "enter";
            case KeyCode.KeypadEnter: return "num enter";
            case KeyCode.KeypadPeriod: return "num point";
            case KeyCode.KeypadDivide: return "num slash";
            case KeyCode.KeypadMultiply: return "num times";
            case KeyCode.KeypadMinus: return "num minus";
            case KeyCode.KeypadPlus: return "num plus";
            case KeyCode.KeypadEquals: return "num equals";
            case KeyCode.LeftControl: return "left ctrl";
            case KeyCode.RightControl: return "right ctrl";
            case KeyCode.None: return "none";
            }
            int c = (int)k;
            if (c >= (int)KeyCode.Alpha0 && c <= (int)KeyCode.Alpha9) return ((char)((int)'0' + c - (int)KeyCode.Alpha0)).ToString();
            if (c >= (int)KeyCode.Keypad0 && c <= (int)KeyCode.Keypad9) return "num " + (c - (int)KeyCode.Keypad0);
            if (c >= (int)KeyCode.A && c <= (int)KeyCode.Z) return ((char)((int)'A' + c - (int)KeyCode.A)).ToString();
            string s = k.ToString();
            if (s.Length >= 2 && s[0] == 'F' && char.IsDigit(s[1])) return s;
            return Words(s);
        }

        /// <summary>A pad code's button name.</summary>
        public static string PadName(int code) {
            InputControlType i = (InputControlType)(Mathf.Abs(code) - 1);
            bool less = code < 0;
            switch (i) {
            case InputControlType.Action1: return "A";
            case InputControlType.Action2: return "B";
            case InputControlType.Action3: return "X";
            case InputControlType.Action4: return "Y";
            case InputControlType.LeftBumper: return "LB";
            case InputControlType.RightBumper: return "RB";
            case InputControlType.LeftTrigger: return "LT";
            case InputControlType.RightTrigger: return "RT";
            case InputControlType.LeftStickButton: return "L3";
            case InputControlType.RightStickButton: return "R3";
            case InputControlType.RightStickUp: return "right stick up";
            case InputControlType.RightStickDown: return "right stick down";
            case InputControlType.RightStickLeft: return "right stick left";
            case InputControlType.RightStickRight: return "right stick right";
            case (InputControlType)303: return less ? "right stick left" : "right stick right";
            case (InputControlType)304: return less ? "right stick down" : "right stick up";
            case (InputControlType)301: return less ? "left stick left" : "left stick right";
            case (InputControlType)302: return less ? "left stick down" : "left stick up";
            case (InputControlType)305: return less ? "d-pad left" : "d-pad right";
            case (InputControlType)306: return less ? "d-pad down" : "d-pad up";
            case InputControlType.DPadUp: return "d-pad up";
            case InputControlType.DPadDown: return "d-pad down";
            case InputControlType.DPadLeft: return "d-pad left";
            case InputControlType.DPadRight: return "d-pad right";
            }
            string name = Words(i.ToString());
            return less ? name + " minus" : name;
        }

        /// <summary>An enum member's name as lower-case words: "Action2" is "action 2".</summary>
        private static string Words(string s) {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < s.Length; i++) {
                char c = s[i];
                if (i > 0 && (char.IsUpper(c) && !char.IsUpper(s[i - 1]) || char.IsDigit(c) && !char.IsDigit(s[i - 1]))) b.Append(' ');
                b.Append(char.ToLowerInvariant(c));
            }
            return b.ToString();
        }

        private static bool s_loaded;
        /// <summary>Reads the file, once.</summary>
        public static void Load() {
            if (s_loaded) return;
            s_loaded = true;
            try {
                if (!File.Exists(Path)) return;
                foreach (string raw in File.ReadAllLines(Path)) {
                    string line = raw.Trim();
                    if (line.Length == 0 || line[0] == '#' || line[0] == '[') continue;
                    int eq = line.IndexOf('=');
                    if (eq <= 0) continue;
                    string key = line.Substring(0, eq).Trim();
                    string value = line.Substring(eq + 1).Trim();
                    for (int cid = 0; cid < Slots.Length; cid++) {
                        if (key == Slots[cid] + "Device" && cid < 4)
                            s_padDevice[cid] = value.Length > 0 ? value : null;
                        // A blank or auto choice keeps the default.
                        else if (key == Slots[cid] && value.Length > 0 && value != "auto")
                            s_choice[cid] = cid < 4 ? ParsePad(value) : ParseKey(value);
                    }
                }
            } catch (Exception e) { FurtherCore.Log.LogWarning("Ghost controls: could not read " + FILE + ": " + e.Message); }
        }
        private static int ParseKey(string v) {
            try { KeyCode k = (KeyCode)Enum.Parse(typeof(KeyCode), v, true); return (int)k > 0 && (int)k < KeyLimit ? (int)k : None; }
            catch { return None; }
        }
        /// <summary>The names Save writes and Load reads, Pad1..4 and then Keyboard1..4.</summary>
        private static string[] Slots = new string[] { "Pad1", "Pad2", "Pad3", "Pad4", "Keyboard1", "Keyboard2", "Keyboard3", "Keyboard4" };

        private static int ParsePad(string v) {
            bool m = v.StartsWith("-", StringComparison.Ordinal);
            try {
                InputControlType i = (InputControlType)Enum.Parse(typeof(InputControlType), m ? v.Substring(1) : v, true);
                return (int)i == 0 ? None : m ? -((int)i + 1) : (int)i + 1;
            } catch { return None; }
        }

        private static void Save() {
            try {
                StringBuilder b = new StringBuilder();
                b.AppendLine("# The ghost button (Crawl Further Core). Written by the mod.");
                b.AppendLine("# Set it in the game: Options, Keyboards (keyboards) or a player's Controls on the join screen.");
                b.AppendLine("# auto = the first free one of the defaults: keyboard 1 C or V, 2 B or N, 3 M or Comma, 4 Period");
                b.AppendLine("# or Slash; pads X, RB or LB. The mouse always uses the middle click. Delete the file to reset.");
                b.AppendLine("[GhostButton]");
                for (int cid = 0; cid < Slots.Length; cid++) {
                    // A pad's code is its InControl button plus one, negative for the minus side.
                    int c = s_choice[cid];
                    string name = c == None ? "auto"
                        : cid >= 4 ? ((KeyCode)c).ToString()
                        : (c < 0 ? "-" : "") + (InputControlType)(Mathf.Abs(c) - 1);
                    b.AppendLine(Slots[cid] + " = " + name);
                    if (cid < 4)
                        b.AppendLine(Slots[cid] + "Device = " + (c != None ? s_padDevice[cid] ?? "" : ""));
                }
                File.WriteAllText(Path, b.ToString());
            } catch (Exception e) { FurtherCore.Log.LogWarning("Ghost controls: could not write " + FILE + ": " + e.Message); }
        }

        private static float s_lastWarn = -100f;
        private static void Warn(string where, Exception e) {
            if (Time.realtimeSinceStartup - s_lastWarn < 10f) return;
            s_lastWarn = Time.realtimeSinceStartup;
            FurtherCore.Log.LogWarning("Ghost controls (" + where + "): " + e.Message);
        }

        /// <summary>Reports each problem found in the names, the default lists, Personalise and the
        /// resolved buttons.</summary>
        public static void SelfCheck(Action<string> bad) {
            // Every name must be printable ASCII without % { | } ~ [ ] #, which the HUD fonts lack.
            List<string> names = new List<string> { AnyName, NameOf(8) };
            foreach (KeyCode[] list in KeyLists) foreach (KeyCode c in list) names.Add(KeyName(c));
            foreach (KeyCode c in KeyExtras) names.Add(KeyName(c));
            foreach (KeyCode c in Enum.GetValues(typeof(KeyCode))) if ((int)c > 0 && (int)c < KeyLimit) names.Add(KeyName(c));
            foreach (InputControlType i in Enum.GetValues(typeof(InputControlType)))
                if (i != InputControlType.None && i != (InputControlType)520) {
                    names.Add(PadName((int)i + 1));
                    names.Add(PadName(-((int)i + 1)));
                }
            foreach (string n in names) {
                if (string.IsNullOrEmpty(n)) { bad("ghost controls: an empty button name"); continue; }
                foreach (char c in n) if ("%{|}~[]#".IndexOf(c) >= 0 || c < ' ' || c > '~') {
                    bad("ghost controls: name '" + n + "' has a character the HUD fonts lack"); break;
                }
            }
            if (KeyName(KeyCode.Period) != "full stop" || KeyName(KeyCode.C) != "C"
                || PadName((int)InputControlType.RightBumper + 1) != "RB") bad("ghost controls: key names changed");
            // No key may be in two default lists, nor be both always taken and a default.
            HashSet<KeyCode> seen = new HashSet<KeyCode>();
            foreach (KeyCode[] list in KeyLists) foreach (KeyCode c in list) if (!seen.Add(c)) bad("ghost controls: " + c + " is in two fallback lists");
            foreach (KeyCode c in KeyExtras) if (!seen.Add(c)) bad("ghost controls: extra " + c + " repeats");
            foreach (KeyCode c in KeyAlways) if (seen.Contains(c)) bad("ghost controls: " + c + " is always taken but is a fallback");
            foreach (KeyCode c in KeyDefaults) if (seen.Contains(c)) bad("ghost controls: " + c + " is a vanilla key but is a fallback");
            // Personalise puts the name after the words ghost button, past a colour tag or bare.
            string hint = Personalise("Press the <color=#fff>ghost button</color> to fuse.", "C");
            if (hint != "Press the <color=#fff>ghost button</color> (C) to fuse.")
                bad("ghost controls: Personalise gave '" + hint + "'");
            if (Personalise("As a monster, ghost button: jump out", "C") != "As a monster, ghost button (C): jump out")
                bad("ghost controls: Personalise skipped 'ghost button:'");
            if (Personalise("C, middle click or X: fuse two blobs", "RB") != "RB: fuse two blobs")
                bad("ghost controls: Personalise kept the fixed names");
            // A name already beside the word is left alone.
            if (Personalise("the ghost button (X) again", "C") != "the ghost button (X) again")
                bad("ghost controls: Personalise named twice");
            // Resolve's output: every controller has a button, no two keyboards share one, and none is a game key.
            Changed();
            for (int cid = 0; cid < 8; cid++) if (NameOf(cid) == "none")
                bad("ghost controls: controller " + (eController)cid + " has no free ghost button");
            for (int a = 4; a <= 7; a++)
                for (int b = a + 1; b <= 7; b++)
                    if (s_eff[a] != None && s_eff[a] == s_eff[b]) bad("ghost controls: keyboards "
                        + (a - 3) + " and " + (b - 3)
                        + " share " + KeyName((KeyCode)s_eff[a]));
            for (int cid = 4; cid <= 7; cid++)
                if (s_eff[cid] != None && KeyTakenBase().Contains(s_eff[cid]))
                    bad("ghost controls: keyboard " + (cid - 3) + " ghost key is a game key");
        }
    }
}
