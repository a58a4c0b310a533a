using System;
using System.Collections.Generic;
using CrawlFurther.Content.Secrets;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods
{
    // Every player slot gets custom gods of its own - silver idol and gold idol - made up of
    // an existing god's perk and starting heroes you choose. The choices persist in their own
    // config file. The gold idol's last starter may be the secret starter (GoldSecret), and
    // only that slot offers it; Fix moves a stored secret back there or drops it.
    public static class CustomGod
    {
        public const string FILE = "CrawlFurther.CustomGods.cfg";

        public class Record
        {
            public int pid;
            public SlotTier tier;
            public string perk;                 // chosen perk god's name
            public List<string> starters = new List<string>();  // prefab names
            public Deity deity;                 // built god, reused while saved
            public Deity PerkGod { get { return Perk(perk); } }
            public Record Copy()
            {
                return new Record() { pid = pid, tier = tier, perk = perk,
                    starters = new List<string>(starters), deity = deity };
            }
        }

        private static Dictionary<string, string> s_cfg;        // whole cfg: "P1.Silver.X" = value
        private static readonly Dictionary<string, Record> s_rec = new Dictionary<string, Record>();
        private static readonly Dictionary<Deity, Record> s_byDeity = new Dictionary<Deity, Record>();
        private static bool s_inUse;   // an active player holds one of our custom gods

        public static int Slots(SlotTier t)
        { return t == SlotTier.Gold ? 4 : 3; }
        public static string TierName(SlotTier t)
        { return t == SlotTier.Gold ? "GOLD IDOL" : "SILVER IDOL"; }
        public static bool InUse { get { return s_inUse; } }

        public static void RefreshInUse()
        {
            bool used = false;
            try
            {
                PlayerData[] all = SystemPlayers.GetPlayers();
                if (all != null)
                    foreach (PlayerData pd in all)
                        if (pd != null && pd.IsActive && pd.GameData != null
                            && Of(pd.GetDeity()) != null)
                        { used = true; break; }
            }
            catch { used = s_byDeity.Count > 0; }
            s_inUse = used;
        }

        // Gods that bring perks - the pick/view lists. Trials and locked gods are excluded.
        public static List<Deity> PerkGods()
        {
            List<Deity> list = new List<Deity>();
            foreach (Deity d in SystemDeity.GetDeities())
                if (d != null && !d.GetIsTrial() && SystemDeity.GetUnlocked(d)
                    && d.GetStartingMonsters() != null)
                    list.Add(d);
            return list;
        }
        public static Deity Perk(string name)
        {
            foreach (Deity d in PerkGods())
                if (d.GetName() == name) return d;
            return null;
        }

        public class Starter { public Player p; public Deity god; }   // god = whose starter; null = secret

        // Every hero any god can start as (deduplicated). The secret starter is not in this
        // list; it is offered only to the gold idol's last slot (StartersFor).
        public static List<Starter> Starters()
        {
            List<Starter> list = new List<Starter>();
            HashSet<GameObject> seen = new HashSet<GameObject>();
            foreach (Deity d in PerkGods())
                foreach (GameObject go in d.GetStartingMonsters())
                {
                    if (go == null || go.GetComponent<Player>() == null) continue;
                    if (seen.Add(go))
                        list.Add(new Starter() { p = go.GetComponent<Player>(), god = d });
                }
            return list;
        }

        // The secret starter, once MonsterFactory has built it; null otherwise (and then
        // nothing extra is offered).
        public static Player SecretStarter()
        {
            string id = GoldSecret.StarterId;
            if (string.IsNullOrEmpty(id)) return null;
            foreach (Player m in MonsterFactory.Built.Values)
                if (m != null && m.gameObject.name == id) return m;
            return null;
        }
        public static bool IsSecret(string prefab)
        {
            return !string.IsNullOrEmpty(prefab) && prefab == GoldSecret.StarterId && SecretStarter() != null;
        }
        // Offered in this god's picker: only the gold idol's last starter slot carries it.
        public static bool SecretAllowed(SlotTier tier, int slot)
        {
            return tier == SlotTier.Gold && slot == Slots(tier) - 1;
        }
        // The starters offered in one slot: all of them, plus the secret starter as the last
        // entry in the gold idol's last starter slot.
        public static List<Starter> StartersFor(SlotTier tier, int slot)
        {
            List<Starter> list = Starters();
            Player SP = SecretAllowed(tier, slot) ? SecretStarter() : null;
            if (SP != null) list.Add(new Starter() { p = SP, god = null });
            return list;
        }

        public static string GodName(Deity d) { return d == null ? "" : d.GetName(); }
        // God's passive perk line (g.GetText()), cleaned for a fixed HUD panel.
        public static string PerkLine(Deity d)
        {
            if (d == null) return "";
            string t = (d.GetText() ?? "").Replace("\r", " ").Replace("\n", " ");
            while (t.Contains("  ")) t = t.Replace("  ", " ");
            return t.Trim();
        }

        private static string Key(int pid, SlotTier t)
        { return "P" + (pid + 1) + "." + (t == SlotTier.Gold ? "Gold" : "Silver"); }

        // The slot's god of one tier, loaded from its config section; missing or bad falls back
        // to defaults and is fixed against the current content.
        public static Record Get(int pid, SlotTier tier)
        {
            Record r;
            string key = Key(pid, tier);
            if (!s_rec.TryGetValue(key, out r))
            {
                r = new Record() { pid = pid, tier = tier };
                LoadCfg();
                string v;
                if (s_cfg.TryGetValue(key + ".Perk", out v)) r.perk = v;
                if (s_cfg.TryGetValue(key + ".Starters", out v))
                    foreach (string s in v.Split(','))
                        if (s.Trim().Length > 0) r.starters.Add(s.Trim());
                s_rec[key] = r;
            }
            Fix(r);
            return r;
        }

        // Whatever a slot lost - a bad value or a duplicate - is filled back in, first from the
        // perk god's own starters, then from all starters, and the result trimmed to the tier's
        // size. The gold idol's last starter is special: a stored secret there stays last;
        // without it, every slot gets an ordinary starter.
        public static void Fix(Record r)
        {
            List<Deity> pool = PerkGods();
            if (pool.Count == 0) return;   // editing before any god is built; retry later
            if (Perk(r.perk) == null) r.perk = pool[0].GetName();
            List<Starter> all = Starters();
            HashSet<string> good = new HashSet<string>();
            foreach (Starter s in all) good.Add(s.p.gameObject.name);
            int size = Slots(r.tier);
            bool withSecret = size > 0 && r.starters.Count >= size
                && SecretAllowed(r.tier, size - 1) && IsSecret(r.starters[size - 1]);
            int normal = withSecret ? size - 1 : size;
            List<string> keep = new List<string>();
            for (int i = 0; i < r.starters.Count && i < (withSecret ? size - 1 : r.starters.Count); i++)
            {
                string n = r.starters[i];
                if (good.Contains(n) && !keep.Contains(n)) keep.Add(n);
            }
            if (keep.Count > normal) keep.RemoveRange(normal, keep.Count - normal);
            size = normal;
            Deity d = Perk(r.perk);
            if (d != null)
                foreach (GameObject go in d.GetStartingMonsters())
                    if (keep.Count < size && go != null && good.Contains(go.name) && !keep.Contains(go.name))
                        keep.Add(go.name);
            foreach (Starter s in all)
                if (keep.Count < size && !keep.Contains(s.p.gameObject.name))
                    keep.Add(s.p.gameObject.name);
            if (withSecret) keep.Add(GoldSecret.StarterId);
            r.starters = keep;
        }

        public static bool Valid(Record r)
        {
            if (r == null || Perk(r.perk) == null) return false;
            int size = Slots(r.tier);
            if (r.starters.Count != size) return false;
            HashSet<string> seen = new HashSet<string>();
            for (int i = 0; i < size; i++)
            {
                string n = r.starters[i];
                if (string.IsNullOrEmpty(n) || !seen.Add(n) || StarterByName(n) == null) return false;
                if (IsSecret(n) && !SecretAllowed(r.tier, i)) return false;  // an unoffered pick (old config rows)
            }
            return true;
        }

        // Any hero any god can start as, plus the secret where the game holds one.
        public static Player StarterByName(string name)
        {
            foreach (Starter s in Starters())
                if (s.p.gameObject.name == name) return s.p;
            return IsSecret(name) ? SecretStarter() : null;
        }

        // Settings screens assign into a copy; commit them back and re-read any
        // god built before the change.
        public static void Store(Record r)
        {
            Fix(r);
            string key = Key(r.pid, r.tier);
            Record live;
            if (s_rec.TryGetValue(key, out live))
            {
                live.perk = r.perk;
                live.starters = new List<string>(r.starters);
                r = live;
            }
            else s_rec[key] = r;
            LoadCfg();
            s_cfg[key + ".Perk"] = r.perk;
            s_cfg[key + ".Starters"] = string.Join(",", r.starters.ToArray());
            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine("# Crawl: Further - each player slot's custom gods (silver and gold idol). Written by the mod.");
                sb.AppendLine("# Perk = the god whose perk applies; Starters = monster prefab names.");
                List<string> keys = new List<string>(s_cfg.Keys);
                keys.Sort(StringComparer.Ordinal);
                foreach (string k in keys) sb.AppendLine(k + " = " + s_cfg[k]);
                System.IO.File.WriteAllText(System.IO.Path.Combine(BepInEx.Paths.ConfigPath, FILE), sb.ToString());
            }
            catch (Exception e) { Plugin.Log.LogWarning("Custom gods: could not write " + FILE + ": " + e.Message); }
            DeityFor(r.pid, r.tier);   // commit to the living game now
        }

        // The whole cfg the mod wrote, read once; a missing file leaves every slot at defaults.
        private static void LoadCfg()
        {
            if (s_cfg != null) return;
            s_cfg = new Dictionary<string, string>();
            try
            {
                string f = System.IO.Path.Combine(BepInEx.Paths.ConfigPath, FILE);
                if (!System.IO.File.Exists(f)) return;
                foreach (string raw in System.IO.File.ReadAllLines(f))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line[0] == '#' || line[0] == '[') continue;
                    int eq = line.IndexOf('=');
                    if (eq > 0) s_cfg[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Custom gods: could not read " + FILE + ": " + e.Message); }
        }

        // The slot's god of that tier, rebuilt from its saved perk god and starters.
        private static readonly string[] CopyFields = new[] {
            "m_modifiers", "m_heroStatModifiers", "m_gold", "m_startingWeapon", "m_startingPowerups",
            "m_soundSelected", "m_winHeroAnimation", "m_winText", "m_useLargeFodder", "m_weaponsForbidden",
            "m_spellsForbidden", "m_artifactsForbidden", "m_potionsForbidden" };
        public static Deity DeityFor(int pid, SlotTier tier)
        {
            Record r = Get(pid, tier);
            Deity perks = r.PerkGod;
            if (r.deity == null)
            {
                r.deity = new Deity();
                s_byDeity[r.deity] = r;
            }
            Deity d = r.deity;
            if (perks != null)
                foreach (string f in CopyFields)
                    R.Set(d, f, R.Get<object>(perks, f));
            R.Set(d, "m_name", tier == SlotTier.Gold ? "Gold Idol" : "Silver Idol");
            R.Set(d, "m_text", "Perk of " + GodName(perks) + ": " + PerkLine(perks));
            R.Set(d, "m_textFlavour", tier == SlotTier.Gold
                ? "A crown of your own\nmaking. It answers you." : "Carved by your hand,\nworshipped by you alone.");
            R.Set(d, "m_neverChooseRandomly", true);
            R.Set(d, "m_isTrial", false);
            exSpriteAnimClip port = SlotArt.Clip(tier == SlotTier.Gold
                ? "DeityGoldIdol" : "DeitySilverIdol", "Idle", true);
            R.Set(d, "m_portrait", SlotGods.Portrait(tier, perks, port) ?? (perks != null ? perks.GetPortraitAnim() : null));
            List<GameObject> st = new List<GameObject>();
            foreach (string s in r.starters)
            {
                Player p = StarterByName(s);
                if (p != null) st.Add(p.gameObject);
            }
            R.Set(d, "m_startingMonsters", st.ToArray());
            return d;
        }

        public static Record Of(Deity d)
        {
            Record r; return d != null && s_byDeity.TryGetValue(d, out r) ? r : null;
        }
        public static bool IsCustom(Deity d) { return Of(d) != null; }

        // The death perk a god's heroes spawn when they die: the mod ("Mod"-prefixed)
        // spawn-on-death object that all of the god's starters share; cached per god.
        private static readonly Dictionary<Deity, GameObject> s_deathPerk = new Dictionary<Deity, GameObject>();
        public static GameObject DeathPerk(Deity god)
        {
            if (god == null) return null;
            GameObject cached;
            if (s_deathPerk.TryGetValue(god, out cached)) return cached;
            GameObject perk = null;
            HashSet<GameObject> common = null;
            foreach (GameObject go in god.GetStartingMonsters())
            {
                Player p = go != null ? go.GetComponent<Player>() : null;
                if (p == null) continue;
                HashSet<GameObject> fx = new HashSet<GameObject>();
                DamageEffectData[] spawn = R.Get<DamageEffectData[]>(p, "m_spawnOnDeath");
                if (spawn != null)
                    foreach (DamageEffectData d in spawn)
                        if (d != null && d.m_object != null && d.m_object.name.StartsWith("Mod"))
                            fx.Add(d.m_object);
                if (common == null) common = fx;
                else common.IntersectWith(fx);
            }
            if (common != null)
                foreach (GameObject go in common) { perk = go; break; }
            s_deathPerk[god] = perk;
            return perk;
        }
        // Every death perk of the gods the mod built (trials excluded), cached.
        private static HashSet<GameObject> s_allDeathPerks;
        public static HashSet<GameObject> AllDeathPerks
        {
            get
            {
                if (s_allDeathPerks != null) return s_allDeathPerks;
                HashSet<GameObject> all = new HashSet<GameObject>();
                foreach (Deity d in SystemDeity.GetDeities())
                    if (d != null && !d.GetIsTrial()
                        && DeityFactory.BuiltNames.Contains(d.GetName()))
                    {
                        GameObject perk = DeathPerk(d);
                        if (perk != null) all.Add(perk);
                    }
                s_allDeathPerks = all;
                return all;
            }
        }

        // Whether the monster's owner holds one of our custom gods whose perk is not this god's,
        // so that god's perk behaviour must stay off for the monster.
        public static bool PerkSwappedAway(Player p, string god)
        {
            if (!s_inUse || p == null) return false;
            PlayerData pd = CustomPerks.Owner(p);
            Record r = pd != null && !pd.IsHero ? Of(pd.GetDeity()) : null;
            return r != null && r.perk != god;
        }

        // Mod self-check for a running game.
        public static void SelfCheck(Action<string> bad)
        {
            HashSet<Deity> before = new HashSet<Deity>(s_byDeity.Keys);
            Dictionary<string, bool> built = new Dictionary<string, bool>();
            foreach (KeyValuePair<string, Record> kv in s_rec) built[kv.Key] = kv.Value.deity != null;
            try { SelfCheckBody(bad); }
            finally
            {
                // the check's gods are throwaways: unregister them and drop deities
                // that were not built before the check
                List<Deity> made = new List<Deity>();
                foreach (Deity d in s_byDeity.Keys) if (!before.Contains(d)) made.Add(d);
                foreach (Deity d in made) s_byDeity.Remove(d);
                foreach (KeyValuePair<string, Record> kv in s_rec)
                {
                    bool was; if (!(built.TryGetValue(kv.Key, out was) && was)) kv.Value.deity = null;
                }
                RefreshInUse();
            }
        }
        private static void SelfCheckBody(Action<string> bad)
        {
            List<Deity> pool = PerkGods();
            if (pool.Count < 2) bad("custom god: only " + pool.Count + " perk gods");
            List<Starter> ss = Starters();
            if (ss.Count < 4) bad("custom god: only " + ss.Count + " starters");
            foreach (Deity d in pool)   // hero gods with no death perk would spawn nothing
                if (DeityFactory.BuiltNames.Contains(d.GetName()) && DeathPerk(d) == null
                    && d.GetName() != "Umbrael" && d.GetName() != "Jinx")
                    // Umbrael and Jinx lend their perk by behaviour instead
                    bad("custom god: no death perk found for " + d.GetName());
            for (int pid = 0; pid < 4; pid++)
                foreach (SlotTier t in new[] { SlotTier.Silver, SlotTier.Gold })
                {
                    Record r = Get(pid, t);
                    if (r.starters.Count != Slots(t)) bad("custom god " + Key(pid, t) + ": " + r.starters.Count + " starters");
                    Deity d = DeityFor(pid, t);
                    if (d.GetStartingMonsters().Length != Slots(t)) bad("custom god " + Key(pid, t) + ": deity has " + d.GetStartingMonsters().Length);
                    if (SystemDeity.GetDeities().Contains(d)) bad("custom god leaked into the god list");
                }
            if (DeityFor(0, SlotTier.Silver) == DeityFor(1, SlotTier.Silver)) bad("custom god: players share a Deity");
            if (ss.Count < 4 || pool.Count == 0) return;
            // The secret: in the last starter slot of the gold idol and nowhere else -
            // and Fix keeps a stored secret only there.
            Player sp = SecretStarter();
            if (sp == null) { bad("custom god: the secret gold starter (" + (GoldSecret.StarterId ?? "null") + ") is not built"); return; }
            string sn = sp.gameObject.name;
            foreach (SlotTier t in new[] { SlotTier.Silver, SlotTier.Gold })
                for (int slot = 0; slot < Slots(t); slot++)
                {
                    List<Starter> of = StartersFor(t, slot);
                    int at = of.FindIndex(x => x.p == sp);
                    bool wantLast = t == SlotTier.Gold && slot == Slots(t) - 1;
                    if (wantLast && at != of.Count - 1) bad("custom god: the secret is not the last entry of the gold idol's last slot");
                    if (!wantLast && at >= 0) bad("custom god: the secret is offered in " + t + " slot " + (slot + 1));
                }
            foreach (Starter s in Starters())
                if (s.p == sp) bad("custom god: the secret is in the normal starter list (bots and other slots would see it)");
            Record g = new Record()
                { pid = -1, tier = SlotTier.Gold, perk = pool.Count > 0 ? pool[0].GetName() : null,
                    starters = new List<string> {
                        ss[0].p.gameObject.name, ss[1].p.gameObject.name, ss[2].p.gameObject.name, sn } };
            Fix(g);
            if (g.starters.Count != 4 || g.starters[3] != sn) bad("custom god: Fix dropped the secret from the gold idol's last slot");
            if (!Valid(g)) bad("custom god: a gold idol with the secret last is not valid");
            Record bad2 = new Record()
                { pid = -1, tier = SlotTier.Gold, perk = g.perk,
                    starters = new List<string> { sn, ss[1].p.gameObject.name, ss[2].p.gameObject.name, ss[3].p.gameObject.name } };
            if (Valid(bad2)) bad("custom god: the secret is valid in slot 1");
            Fix(bad2);
            if (bad2.starters.Contains(sn)) bad("custom god: Fix kept the secret outside the last slot");
            Record silver = new Record()
                { pid = -1, tier = SlotTier.Silver, perk = g.perk,
                    starters = new List<string> { ss[0].p.gameObject.name, ss[1].p.gameObject.name, sn } };
            if (Valid(silver)) bad("custom god: the secret is valid on a silver idol");
            Fix(silver);
            if (silver.starters.Contains(sn)) bad("custom god: Fix kept the secret on a silver idol");
            if (StarterByName(sn) != sp) bad("custom god: StarterByName does not find the secret");
        }
    }

    // The save's shuffled starter index must match the god's starter count; a custom
    // god's count can differ, so the index is rebuilt whenever the lengths disagree.
    [HarmonyPatch(typeof(PlayerGameData), "SetStartingMonsters")]
    static class Patch_StartersShuffle
    {
        static void Postfix(PlayerGameData __instance, GameObject[] monsters)
        {
            try
            {
                if (monsters == null) return;
                ShuffledIndex si = R.Get<ShuffledIndex>(__instance, "m_shuffledMonsterId");
                int[] ids = si != null ? R.Get<int[]>(si, "m_ids") : null;
                if (ids == null || ids.Length != monsters.Length)
                    R.Set(__instance, "m_shuffledMonsterId", new ShuffledIndex(monsters.Length));
            }
            catch (Exception e) { Plugin.Log.LogWarning("Starter shuffle resize: " + e.Message); }
        }
    }

}
