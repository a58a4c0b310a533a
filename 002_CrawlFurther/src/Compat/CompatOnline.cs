using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using CrawlFurther.Ghosts;
using HarmonyLib;
using InControl;
using UnityEngine;

namespace CrawlFurther.Compat
{
    /// <summary>
    /// Optional integration with the "Crawl Online" mod (<c>CrawlOnline.Online</c>). Everything
    /// is reached by reflection and every hook is guarded, so nothing changes without it.
    /// </summary>
    public static class CompatOnline
    {
        public const string Guid = "crawl.online";

        /// <summary>Crawl Online version this code was written against. Members that cannot be
        /// found are listed by the install check and the matching feature stays off.</summary>
        public const string TestedVersion = "0.4.1";

        private static bool s_resolved;
        private static Assembly s_asm;

        private static Func<bool> s_isHost;
        private static Func<bool> s_isClient;
        private static PropertyInfo p_host;
        private static FieldInfo f_capturing, f_suppress, f_slots, f_changed;
        private static FieldInfo f_slEngaged, f_slButtons, f_slCounters;
        private static Type t_netPad;
        private static FieldInfo f_npCounters, f_npApplied;
        private static MethodInfo m_texBump, m_texVersion, m_meshUpdated;
        private static FieldInfo f_hsClients, f_hsCapture, f_scDefs, f_clDefs, f_csSent, f_clTexReq, f_clTexVer;
        private static MethodInfo m_getTexId, m_forPlayer, m_menuWorldPos;
        private static FieldInfo f_cfgUnlockAll;
        private static MethodInfo m_hsHello, m_hsDrop;
        private static FieldInfo f_clInputSeq, f_clInputAt, f_clName;
        private static string s_version;

        /// <summary>Seconds without input after which a repeated hello is taken as a client
        /// coming back from a lost connection rather than a duplicate.</summary>
        private const float RehelloQuiet = 3f;

        public static bool Present { get { Resolve(); return s_asm != null; } }
        public static string Version { get { Resolve(); return s_version; } }
        public static Type NetPadType { get { Resolve(); return t_netPad; } }

        public static bool IsHost { get { Resolve(); try { return s_isHost != null && s_isHost(); } catch { return false; } } }
        public static bool IsClient { get { Resolve(); try { return s_isClient != null && s_isClient(); } catch { return false; } } }

        private static void Resolve()
        {
            if (s_resolved) return;
            s_resolved = true;   // whatever happens, don't re-try every call
            try
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type t = null;
                    try { t = a.GetType("CrawlOnline.Online", false); } catch { }
                    if (t != null) { s_asm = a; break; }
                }
                if (s_asm == null) return;

                Type plugin = T("CrawlOnline.Plugin");
                if (plugin != null)
                {
                    FieldInfo fVer = plugin.GetField("Version", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    try { s_version = fVer != null ? fVer.GetValue(null) as string : null; } catch { }
                    f_cfgUnlockAll = Fld(plugin, "CfgUnlockAll", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                }

                Type online = T("CrawlOnline.Online");
                if (online != null)
                {
                    s_isHost = Getter(online, "IsHost");
                    s_isClient = Getter(online, "IsClient");
                    p_host = online.GetProperty("Host", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    if (p_host == null) s_missing.Add("Online.Host");
                }

                Type li = T("CrawlOnline.Client.LocalInput");
                if (li != null)
                {
                    f_capturing = Fld(li, "Capturing", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    f_suppress = Fld(li, "Suppress", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    f_slots = Fld(li, "Slots", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    f_changed = Fld(li, "Changed", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    Type slot = li.GetNestedType("Slot", BindingFlags.Public | BindingFlags.NonPublic);
                    if (slot != null)
                    {
                        f_slEngaged = Fld(slot, "Engaged", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        f_slButtons = Fld(slot, "Buttons", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        f_slCounters = Fld(slot, "Counters", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    }
                    else s_missing.Add("LocalInput.Slot");
                }

                t_netPad = T("CrawlOnline.Host.NetGamepad");
                if (t_netPad != null)
                {
                    f_npCounters = Fld(t_netPad, "m_counters", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    f_npApplied = Fld(t_netPad, "m_applied", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                }

                Type tv = T("CrawlOnline.Host.TextureVersions");
                if (tv != null)
                {
                    m_texBump = Mth(tv, "Bump", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, typeof(Texture));
                    m_texVersion = Mth(tv, "Get", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, typeof(Texture));
                }

                Type sc = T("CrawlOnline.Host.SceneCapture");
                if (sc != null)
                {
                    m_meshUpdated = Mth(sc, "OnMeshUpdated", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, typeof(Mesh));
                    f_scDefs = Fld(sc, "Defs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                }
                Type hs = T("CrawlOnline.Host.HostSession");
                if (hs != null)
                {
                    f_hsClients = Fld(hs, "Clients", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    f_hsCapture = Fld(hs, "Capture", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    Type tClient = hs.GetNestedType("Client", BindingFlags.Public | BindingFlags.NonPublic);
                    if (tClient != null)
                    {
                        f_clDefs = Fld(tClient, "Defs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        f_clTexReq = Fld(tClient, "TexRequests", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        f_clTexVer = Fld(tClient, "TexSentVersion", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        f_clInputSeq = Fld(tClient, "LastInputSeq", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        f_clInputAt = Fld(tClient, "LastClientTimeAt", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        f_clName = tClient.GetField("Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        m_hsHello = Mth(hs, "HandleHello", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                            typeof(ulong), tClient);
                        m_hsDrop = Mth(hs, "Drop", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                            tClient, typeof(string), typeof(bool));
                    }
                    else s_missing.Add("HostSession.Client");
                }
                Type hd = T("CrawlOnline.Host.HostDefs");
                if (hd != null)
                {
                    m_getTexId = Mth(hd, "GetTextureId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, typeof(Texture));
                    Type tCs = hd.GetNestedType("ClientState", BindingFlags.Public | BindingFlags.NonPublic);
                    if (tCs != null) f_csSent = Fld(tCs, "Sent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    else s_missing.Add("HostDefs.ClientState");
                }
                Type mouse = T("CrawlOnline.Host.RemoteMouse");
                if (mouse != null)
                {
                    m_forPlayer = Mth(mouse, "ForPlayer", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, typeof(int));
                    if (t_netPad != null)
                        m_menuWorldPos = Mth(mouse, "MenuWorldPos", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, t_netPad);
                }
                FurtherCore.Log.LogInfo("Crawl Online " + (s_version ?? "?") + " detected: online compatibility on" +
                    (s_missing.Count > 0 ? " (missing: " + string.Join(", ", s_missing.ToArray()) + ")" : ""));
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Crawl Online compat: " + e.Message); }
        }

        private static Type T(string name)
        {
            Type t = null;
            try { t = s_asm.GetType(name, false); } catch { }
            if (t == null) s_missing.Add(name);
            return t;
        }

        private static FieldInfo Fld(Type t, string name, BindingFlags f)
        {
            FieldInfo fi = t.GetField(name, f);
            if (fi == null) s_missing.Add(t.Name + "." + name);
            return fi;
        }

        private static MethodInfo Mth(Type t, string name, BindingFlags f, params Type[] args)
        {
            MethodInfo m = null;
            try { m = t.GetMethod(name, f, null, args, null); } catch { }
            if (m == null) s_missing.Add(t.Name + "." + name);
            return m;
        }

        private static Func<bool> Getter(Type t, string prop)
        {
            PropertyInfo pi = t.GetProperty(prop, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            MethodInfo m = pi != null ? pi.GetGetMethod(true) : null;
            if (m == null) { s_missing.Add(t.Name + "." + prop); return null; }
            try { return (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), m); }
            catch { return () => (bool)m.Invoke(null, null); }
        }

        private static float s_lastWarn = -100f;
        private static readonly List<string> s_missing = new List<string>();
        private static readonly Dictionary<object, int> s_chord = new Dictionary<object, int>();
        private static readonly Dictionary<int, float> s_texAt = new Dictionary<int, float>();
        private static readonly Dictionary<string, Texture2D> s_art = new Dictionary<string, Texture2D>();

        private static void Warn(string where, Exception e)
        {
            if (Time.realtimeSinceStartup - s_lastWarn < 10f) return;
            s_lastWarn = Time.realtimeSinceStartup;
            FurtherCore.Log.LogWarning("Crawl Online compat (" + where + "): " + e.Message);
        }

        // ---------- integration (all guarded, no-ops without the mod) ----------

        /// <summary>True when the device is Crawl Online's NetGamepad, i.e. a remote player's pad.</summary>
        public static bool IsNetPad(InputDevice dev)
        {
            return dev != null && NetPadType != null && NetPadType.IsInstanceOfType(dev);
        }

        public static bool IsRemotePad(int cid)
        {
            return GhostControls.IsPad(cid) && IsNetPad(GhostControls.Device(cid));
        }

        /// <summary>Called before NetGamepad.Update. When both ghost counters of the pad run ahead
        /// of their applied values, the remote player pressed the ghost button: consume one tick
        /// of each and remember the press for this frame.</summary>
        internal static void OnNetPadUpdate(object pad)
        {
            try
            {
                if (pad == null || f_npCounters == null || f_npApplied == null) return;
                byte[] cur = f_npCounters.GetValue(pad) as byte[];
                byte[] app = f_npApplied.GetValue(pad) as byte[];
                if (cur == null || app == null || cur.Length < 2 || app.Length < 2) return;
                int d0 = unchecked((byte)(cur[0] - app[0]));
                int d1 = unchecked((byte)(cur[1] - app[1]));
                if (d0 <= 0 || d0 >= 128 || d1 <= 0 || d1 >= 128) return; // same or went backwards
                app[0]++; app[1]++;   // consume, so a repeat Update() can't count it twice
                s_chord[pad] = Time.frameCount;
                if (s_chord.Count > 32) s_chord.Clear();
            }
            catch (Exception e) { Warn("pad update", e); }
        }

        /// <summary>Did this remote pad press the ghost button this frame or the one before?
        /// True at most once per press.</summary>
        public static bool GhostPressed(InputDevice dev)
        {
            int f;
            if (dev == null || !s_chord.TryGetValue(dev, out f)) return false;
            s_chord.Remove(dev);
            return Time.frameCount - f <= 1;
        }

        /// <summary>Host: this texture's pixels changed. Bumps its version in Crawl Online and
        /// queues it for every client that already has it. With <paramref name="minInterval"/>,
        /// changes coming faster than that are skipped.</summary>
        public static void TextureChanged(Texture tex, float minInterval = 0f)
        {
            if (tex == null || m_texBump == null || !IsHost) return;
            try
            {
                int id = tex.GetInstanceID();
                float now = Time.realtimeSinceStartup;
                float prev;
                if (minInterval > 0f && s_texAt.TryGetValue(id, out prev) && now - prev < minInterval)
                    return;
                if (s_texAt.Count > 256) s_texAt.Clear();
                s_texAt[id] = now;
                m_texBump.Invoke(null, new object[] { tex });

                // Queue the texture for each client that was already sent it.
                if (p_host == null || f_hsClients == null || f_hsCapture == null || f_scDefs == null ||
                    m_getTexId == null || f_clDefs == null || f_csSent == null ||
                    f_clTexReq == null || f_clTexVer == null || m_texVersion == null)
                    return;
                object host = p_host.GetValue(null, null);
                Array clients = host != null ? f_hsClients.GetValue(host) as Array : null;
                if (clients == null) return;
                object capture = null, defs = null;
                int tid = 0, ver = 0;
                foreach (object c in clients)
                {
                    if (c == null) continue;
                    if (defs == null)
                    {
                        capture = f_hsCapture.GetValue(host);
                        defs = capture != null ? f_scDefs.GetValue(capture) : null;
                        if (defs == null) return;
                        tid = (int)m_getTexId.Invoke(defs, new object[] { tex });
                        ver = (int)m_texVersion.Invoke(null, new object[] { tex });
                        if (tid <= 0) return;
                    }
                    object cd = f_clDefs.GetValue(c);
                    HashSet<int>[] s = cd != null ? f_csSent.GetValue(cd) as HashSet<int>[] : null;
                    if (s == null || s.Length < 3 || s[2] == null || !s[2].Contains(tid)) continue;
                    List<int> req = f_clTexReq.GetValue(c) as List<int>;
                    Dictionary<int, int> sent = f_clTexVer.GetValue(c) as Dictionary<int, int>;
                    if (req == null || sent == null) continue;
                    sent[tid] = ver;
                    if (!req.Contains(tid)) req.Add(tid);
                }
            }
            catch (Exception e) { Warn("texture", e); }
        }

        /// <summary>Host: one of our meshes changed; queue a push to the clients.</summary>
        public static void MeshChanged(Mesh m)
        {
            if (m == null || m_meshUpdated == null || !IsHost) return;
            try { m_meshUpdated.Invoke(null, new object[] { m }); }
            catch (Exception e) { Warn("mesh", e); }
        }


        /// <summary>Crawl Online's host setting to unlock every character. True only while this
        /// PC is hosting a session and the setting is on.</summary>
        public static bool SessionUnlockAll
        {
            get
            {
                if (f_cfgUnlockAll == null || !IsHost) return false;
                try
                {
                    ConfigEntry<bool> e = f_cfgUnlockAll.GetValue(null) as ConfigEntry<bool>;
                    return e != null && e.Value;
                }
                catch { return false; }
            }
        }

        /// <summary>Crawl Online's overlay toggle key. 0 = mod not installed; F8 when the setting
        /// cannot be read.</summary>
        public static int MenuKey
        {
            get
            {
                Resolve();
                if (s_asm == null) return 0;
                try
                {
                    Type p = s_asm.GetType("CrawlOnline.Plugin", false);
                    FieldInfo f = p != null ? p.GetField("CfgOverlayKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static) : null;
                    ConfigEntry<KeyCode> e = f != null ? f.GetValue(null) as ConfigEntry<KeyCode> : null;
                    return e != null ? (int)e.Value : (int)KeyCode.F8;
                }
                catch { return (int)KeyCode.F8; }
            }
        }

        /// <summary>Everything checkable right now, for the install check. Missing pieces here
        /// affect online play only.</summary>
        public static void SelfCheck(Action<string> bad, Action<string> note)
        {
            Resolve();
            if (s_asm == null) { note("Crawl Online not installed: nothing to check"); return; }
            note("Crawl Online " + (s_version ?? "?") + " found (" + s_asm.GetName().Name + ")");
            if (s_version != TestedVersion)
                note("  WARNING: written against Crawl Online " + TestedVersion + "; if online play misbehaves, check this section");
            if (s_missing.Count > 0)
                bad("Crawl Online members not found (the matching online feature is off): " +
                    string.Join(", ", s_missing.ToArray()));
            if (t_netPad == null || f_npCounters == null || f_npApplied == null || f_slCounters == null)
                bad("online ghost button unavailable: remote players cannot use it");
            if (m_meshUpdated == null || m_texBump == null)
                bad("online art pushes unavailable: tip panels / Lights Out may look stale on clients");

            // Both mods patching the same method is normal; a bool prefix of ours on such a
            // method can skip it, which is worth reporting.
            try
            {
                int shared = 0;
                foreach (MethodBase m in Harmony.GetAllPatchedMethods())
                {
                    Patches info = Harmony.GetPatchInfo(m);
                    if (info == null) continue;
                    bool ours = false, theirs = false;
                    foreach (string o in info.Owners)
                    {
                        if (FurtherCore.IsOurHarmonyId(o)) ours = true;
                        else if (o == Guid) theirs = true;
                    }
                    if (!ours || !theirs) continue;
                    shared++;
                    string line = "  shared patch: " + m.DeclaringType.Name + "." + m.Name +
                        "  ours " + Kinds(info, s => FurtherCore.IsOurHarmonyId(s)) +
                        ", theirs " + Kinds(info, o => o == Guid);
                    note(line);
                    FurtherCore.Log.LogInfo("Crawl Online compat:" + line);
                    foreach (Patch p in info.Prefixes)
                        if (FurtherCore.IsOurHarmonyId(p.owner) && p.PatchMethod.ReturnType == typeof(bool))
                            bad("our prefix " + p.PatchMethod.DeclaringType.Name + " can skip " +
                                m.DeclaringType.Name + "." + m.Name + ", which Crawl Online also patches");
                }
                note("  " + shared + " method(s) patched by both mods");

                // Report the hooks that did not take.
                if (t_netPad != null &&
                    !PatchedBy(AccessTools.Method(t_netPad, "Update", new Type[] { typeof(ulong), typeof(float) }), o => FurtherCore.IsOurHarmonyId(o)))
                    bad("the NetGamepad.Update hook is not in: remote ghost button off");
                if (!PatchedBy(AccessTools.Method(typeof(SystemInput), "UpdateInternal"), o => FurtherCore.IsOurHarmonyId(o)))
                    bad("the SystemInput.UpdateInternal hook is not in: this PC cannot send its ghost button as a client");

                // The rejoin fix: a returning client's old session is dropped before its hello
                // is handled.
                if (RejoinFixApplies)
                {
                    if (!PatchedBy(m_hsHello, o => FurtherCore.IsOurHarmonyId(o)))
                        bad("the HostSession.HandleHello hook is not in: a player who joins again within 12 s of losing the connection may get an empty screen");
                    else note("  rejoin fix on: a returning peer's old session is dropped before it joins again");
                }
                else note("  rejoin fix off" + (m_hsHello != null && m_hsDrop != null ? " (Crawl Online " + (s_version ?? "?") + " is newer than " + TestedVersion + ")" : " (members not found)"));
            }
            catch (Exception e) { bad("patch overlap scan failed: " + e.Message); }

            try
            {
                string n = s_asm.GetName().Name;
                if (n != "CrawlOnline") note("  note: assembly is named " + n + " (expected CrawlOnline)");
            }
            catch { }
            note("  online now: " + (IsHost ? "hosting" : IsClient ? "client" : "not in a session") +
                "; unlock-all while hosting: " + SessionUnlockAll);
        }

        /// <summary>True when <paramref name="m"/> carries at least one patch whose owner passes
        /// <paramref name="owner"/> (any kind: prefix, postfix or transpiler).</summary>
        private static bool PatchedBy(MethodBase m, Func<string, bool> owner)
        {
            if (m == null) return false;
            Patches info = Harmony.GetPatchInfo(m);
            if (info == null) return false;
            foreach (string o in info.Owners)
                if (owner(o)) return true;
            return false;
        }

        /// <summary>The patch kinds ("prefix+postfix", ...) whose owner passes
        /// <paramref name="owner"/>; "-" when there are none.</summary>
        private static string Kinds(Patches info, Func<string, bool> owner)
        {
            List<string> kinds = new List<string>();
            foreach (Patch p in info.Prefixes)
                if (owner(p.owner)) { kinds.Add("prefix"); break; }
            foreach (Patch p in info.Postfixes)
                if (owner(p.owner)) { kinds.Add("postfix"); break; }
            foreach (Patch p in info.Transpilers)
                if (owner(p.owner)) { kinds.Add("transpiler"); break; }
            return kinds.Count > 0 ? string.Join("+", kinds.ToArray()) : "-";
        }

        #region Rejoin refresh
        /// <summary>True when every member <see cref="OnHello"/> touches resolved and the Crawl
        /// Online version is no newer than the tested one. Otherwise the patch is not applied
        /// (Prepare fails).</summary>
        public static bool RejoinFixApplies
        {
            get
            {
                Resolve();
                return m_hsHello != null && m_hsDrop != null && f_clInputSeq != null && f_clInputAt != null
                    && VersionAtMost(s_version, TestedVersion);
            }
        }

        /// <summary>The method the fix patches, when resolved.</summary>
        internal static MethodInfo HelloMethod { get { Resolve(); return m_hsHello; } }

        private static bool VersionAtMost(string v, string max)
        {
            try { return !string.IsNullOrEmpty(v) && new Version(v) <= new Version(max); }
            catch { return false; }
        }


        /// <summary>A client's hello arrived. If that client has sent input before and none for
        /// <see cref="RehelloQuiet"/> seconds or more, its old session is dropped; a client whose
        /// input is still flowing passes through unchanged.</summary>
        /// <returns>False to skip <c>HandleHello</c>.</returns>
        internal static bool OnHello(object host, object[] args)
        {
            try
            {
                object c = args != null && args.Length > 1 ? args[1] : null;
                if (c == null || host == null) return true;
                if (Convert.ToUInt64(f_clInputSeq.GetValue(c)) == 0ul) return true; // hasn't sent input yet
                float idleFor = Time.realtimeSinceStartup - Convert.ToSingle(f_clInputAt.GetValue(c));
                if (idleFor < RehelloQuiet) return true;      // input is flowing: a genuine duplicate hello
                string name = f_clName != null ? f_clName.GetValue(c) as string : null;
                m_hsDrop.Invoke(host, new object[] { c, "reconnecting", false });
                FurtherCore.Log.LogInfo("Crawl Online compat: " + (name ?? "a client") + " joined again " +
                    idleFor.ToString("F1") + " s after its last input; the old session was dropped so the new one starts clean");
                return false;
            }
            catch (Exception e) { Warn("rejoin", e); return true; }
        }
        #endregion

        /// <summary>On a client PC, while Crawl Online captures local input: tick both ghost
        /// counters of every engaged local slot whose ghost button is down, so the press reaches
        /// the host with the next input packet.</summary>
        internal static void ClientInject()
        {
            if (f_capturing == null || f_slots == null || f_slCounters == null || f_slEngaged == null) return;
            try
            {
                if (!(bool)f_capturing.GetValue(null)) return;
                if (f_suppress != null && (bool)f_suppress.GetValue(null)) return;
                Array slots = f_slots.GetValue(null) as Array;
                if (slots == null) return;
                bool changed = false;
                int lim = Mathf.Min(8, slots.Length);
                for (int i = 0; i < lim; i++)
                {
                    object s = slots.GetValue(i);
                    if (s == null || !(bool)f_slEngaged.GetValue(s)) continue;
                    bool down = GhostControls.LocalDown(i);
                    if (i == 4)
                    {
                        // While the middle mouse button is held (without Enter) it is the ghost
                        // button: take the menu bit away, and on its press undo the menu press
                        // tick and count a ghost press instead.
                        bool blockMenuKey = Input.GetMouseButton(2) && !Input.GetKey(KeyCode.Return) && !Input.GetKey(KeyCode.KeypadEnter);
                        if (blockMenuKey && f_slButtons != null)
                        {
                            int b = (int)f_slButtons.GetValue(s);
                            if ((b & 64) != 0)
                            {
                                f_slButtons.SetValue(s, b & ~64);
                                changed = true;
                            }
                        }
                        if (blockMenuKey && Input.GetMouseButtonDown(2))
                        {
                            byte[] cnt = f_slCounters.GetValue(s) as byte[];
                            if (cnt != null && cnt.Length > 6) cnt[6]--;
                            down = true;
                        }
                    }
                    if (!down) continue;
                    byte[] ct = f_slCounters.GetValue(s) as byte[];
                    if (ct == null || ct.Length < 2) continue;
                    ct[0]++;
                    ct[1]++;
                    changed = true;
                }
                if (changed && f_changed != null) f_changed.SetValue(null, true);
            }
            catch (Exception e) { Warn("client input", e); }
        }

        /// <summary>Client side: art that Crawl Online cannot find by name. For our own sheet
        /// names the sheet png is loaded from disk and cached; null when the name is not ours,
        /// the file is missing or the size does not match.</summary>
        internal static Texture LocalArt(string name, int w, int h)
        {
            string sheet = OnlineNames.SheetOf(name);
            if (sheet == null) return null;
            Texture2D t;
            if (s_art.TryGetValue(name, out t))
                return (t != null && t.width == w && t.height == h) ? (Texture)t : null;
            t = null;
            try
            {
                string path = Art.SpriteSheets.PathOf(sheet + ".png");
                if (File.Exists(path))
                {
                    t = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                    t.LoadImage(File.ReadAllBytes(path));
                    t.filterMode = FilterMode.Point;
                    t.wrapMode = TextureWrapMode.Clamp;
                    t.name = name;
                    t.hideFlags |= HideFlags.DontUnloadUnusedAsset;
                }
            }
            catch (Exception e) { Warn("art " + name, e); t = null; }
            s_art[name] = t;                        // cache failures too
            return (t != null && t.width == w && t.height == h) ? (Texture)t : null;
        }

        #region Character-select mouse
        /// <summary>CrawlOnline.Host.RemoteMouse.ForPlayer + MenuWorldPos, bundled: the remote
        /// player's mouse position on this host's menu. Host side only. False when the
        /// integration is absent or the player has no remote mouse.</summary>
        public static bool RemoteMenuMouse(int playerId, out Vector2 pos)
        {
            pos = Vector2.zero;
            if (m_forPlayer == null || m_menuWorldPos == null || !IsHost) return false;
            try
            {
                object dev = m_forPlayer.Invoke(null, new object[] { playerId });
                if (dev == null) return false;
                pos = (Vector2)m_menuWorldPos.Invoke(null, new object[] { dev });
                return true;
            }
            catch (Exception e) { Warn("menu mouse", e); return false; }
        }
        #endregion
    }

    /// <summary>NetGamepad.Update hook: reads the remote pad's ghost counters before each
    /// update (see CompatOnline.OnNetPadUpdate).</summary>
    [HarmonyPatch]
    internal static class Patch_OnlineNetPadUpdate
    {
        private static bool Prepare() { return CompatOnline.NetPadType != null; }

        private static MethodBase TargetMethod()
        {
            return AccessTools.Method(CompatOnline.NetPadType, "Update", new Type[] { typeof(ulong), typeof(float) });
        }

        private static void Prefix(object __instance)
        {
            CompatOnline.OnNetPadUpdate(__instance);
        }
    }

    /// <summary>HostSession.HandleHello rejoin refresh (see CompatOnline.OnHello). The prefix
    /// may skip the hello after dropping the old session.</summary>
    [HarmonyPatch]
    internal static class Patch_OnlineRehello
    {
        private static bool Prepare() { return CompatOnline.RejoinFixApplies; }

        private static MethodBase TargetMethod() { return CompatOnline.HelloMethod; }

        private static bool Prefix(object __instance, object[] __args)
        {
            return CompatOnline.OnHello(__instance, __args);
        }
    }

    /// <summary>The local ghost button on a client PC (see CompatOnline.ClientInject).</summary>
    [HarmonyPatch(typeof(SystemInput), "UpdateInternal")]
    [HarmonyAfter(CompatOnline.Guid)]
    internal static class Patch_OnlineClientInput
    {
        private static bool Prepare() { return CompatOnline.Present; }

        private static void Postfix()
        {
            CompatOnline.ClientInject();
        }
    }

    /// <summary>Last chance for Crawl Online's client AssetIndex.FindTexture: when it finds
    /// nothing, our own art is supplied by CompatOnline.LocalArt; other names keep the
    /// not-found result.</summary>
    [HarmonyPatch]
    internal static class Patch_OnlineAssetIndex
    {
        private static MethodBase s_target;

        private static bool Prepare()
        {
            if (!CompatOnline.Present) return false;
            Type t = AccessTools.TypeByName("CrawlOnline.Client.AssetIndex");
            s_target = t != null
                ? AccessTools.Method(t, "FindTexture", new Type[] { typeof(string), typeof(int), typeof(int) })
                : null;
            return s_target != null;
        }

        private static MethodBase TargetMethod()
        {
            return s_target;
        }

        private static void Postfix(string name, int w, int h, ref Texture __result)
        {
            if (__result != null) return;
            try { __result = CompatOnline.LocalArt(name, w, h); }
            catch { }
        }
    }
}
