/*
 * Rewrites a hero material's 256x64 colour ramp each time Refresh runs, and the Harmony patches at
 * the bottom trigger Refresh after a deity change, hero init, colour swap application or removal,
 * and removal of a status that carried swaps. Each ramp texture gets one cached Ramp holding its
 * original pixels and the cells the last refresh wrote. The origin's slot table and the weapon's
 * table are merged into a Plan, cached per ramp under the origin key and weapon name. On each
 * refresh, cells the previous plan wrote but the new one leaves out are restored from the
 * originals. Tables is filled through SetColours, and WeaponTables is public and read by weapon
 * object name.
 */
using System.Collections.Generic;
using CrawlFurther.Compat;
using CrawlFurther.Gods;
using CrawlFurther.UI;
using HarmonyLib;
using UnityEngine;

// a hero's colours come from the colour ramp on its hero material. the ramp is rewritten in
// place for the hero's origin, colour slot and weapon, and whatever was changed for an earlier
// look is put back from the ramp's original pixels
namespace CrawlFurther.Heroes
{
    public static class HeroLooks
    {
        private const string RAMP = "_ColorRamp";
        /// <summary>
        /// The only ramp size handled; any other size is skipped in RefreshInner, and every cell
        /// index here is column + 256 * row.
        /// </summary>
        private const int RampW = 256;
        private const int RampH = 64;

        // ramp cells the heroes use themselves, never taken over as neighbours of a swap
        private static readonly ushort[] s_heroSlots = new ushort[]
        {
            1560, 1810, 1811, 1813, 1826, 2104, 2132, 2339, 2360, 2361, 2372, 2374, 2376, 2378, 2405, 2406,
            2595, 2597, 2600, 2601, 2613, 2614, 2617, 2629, 2630, 2632, 2634, 2636, 2852, 2853, 2860, 2869,
            2870, 2871, 2872, 2886, 2887, 2892, 2906, 2920, 3113, 3125, 3126, 3127, 3141, 3142, 3143, 3144,
            3145, 3159, 3190, 3208, 3209, 3225, 3364, 3380, 3381, 3385, 3396, 3398, 3399, 3400, 3404, 3415,
            3416, 3418, 3421, 3432, 3446, 3637, 3640, 3644, 3653, 3654, 3655, 3671, 3672, 3685, 3688, 3914,
            3935, 3945, 4148, 4165, 4167, 4168, 4183, 4217, 4220, 4251, 4270, 4438, 4439, 4440, 4458, 4473,
            4678, 4696, 4697, 4713, 4729, 4730, 4746, 4747, 4749, 4763, 4766, 4951, 4952, 4968, 4985, 5002,
            5003, 5004, 5005, 5020, 5021, 5072, 5170, 5187, 5206, 5240, 5242, 5243, 5257, 5258, 5259, 5274,
            5276, 5277, 5291, 5465, 5480, 5514, 5530, 5531, 5532, 5533, 5600, 5616, 5734, 5757, 5770, 5771,
            5787, 5788, 5803, 5973, 6025, 6027, 6043, 6077, 6129, 6195, 6212, 6264, 6283, 6299, 6316, 6507,
            6520, 6521, 6555, 6642, 6742, 6812, 6862, 6898, 6974, 7068, 7069, 7100, 7101, 7154, 7235, 7267,
            7268, 7287, 7324, 7508, 7561, 7578, 7629, 7646, 7667, 7779, 7780, 7814, 7834, 7835, 7852, 7869,
            8056, 8087, 8125, 8259, 8294, 8325, 8346, 8382, 8436, 8548, 8583, 8636, 8653, 8875, 8892, 9114,
            9131, 9368, 9371, 9422, 9438, 9586, 9590, 9624, 9641, 9642, 9810, 9878, 9896, 9897, 9916, 9966,
            10135, 10136, 10152, 10154, 10206, 10408, 10423, 10424, 10429, 10647, 10667, 10728, 10937, 11193, 11229, 11394,
            11410, 11665, 11684, 11702, 11704, 11707, 11722, 11978, 12025, 12475, 12504, 12507, 12538, 12778, 13004, 13261,
            13273, 13457, 14062, 14333, 15216, 16256, 16288, 16304, 16336, 16358, 16375, 16383
        };

        // keyed "origin#slot"
        public static readonly Dictionary<string, ColorSwap[]> Tables = new Dictionary<string, ColorSwap[]>();
        // keyed by the weapon's object name
        public static readonly Dictionary<string, ColorSwap[]> WeaponTables = new Dictionary<string, ColorSwap[]>();

        /// <summary>
        /// Filled from s_heroSlots in the static constructor, so GetPlan can test any neighbour
        /// cell by index.
        /// </summary>
        private static readonly bool[] s_isHeroSlot = new bool[RampW * RampH];
        /// <summary>
        /// One Ramp per texture, never removed; a ramp that failed to read stays cached as broken,
        /// so it is not retried.
        /// </summary>
        private static readonly Dictionary<Texture2D, Ramp> s_ramps = new Dictionary<Texture2D, Ramp>();
        /// <summary>
        /// Signatures already logged, so each player, origin and weapon combination normally logs
        /// once.
        /// </summary>
        private static readonly HashSet<int> s_logged = new HashSet<int>();
        private static bool s_errorLogged;
        private static bool s_sizeLogged;
        private static readonly int[] s_none = new int[0];
        /// <summary>
        /// Read in pairs, NX[n] with NY[n]: the two horizontal neighbours, the four diagonals, then
        /// the two vertical ones.
        /// </summary>
        private static readonly int[] NX = new int[] { -1, 1, -1, 1, -1, 1, 0, 0 };
        private static readonly int[] NY = new int[] { 0, 0, 1, 1, -1, -1, 1, -1 };

        static HeroLooks()
        {
            // Listed indices outside the 16384-cell ramp are ignored.
            foreach (ushort s in s_heroSlots)
                if (s < s_isHeroSlot.Length) s_isHeroSlot[s] = true;
        }

        // pairs of 0xRRGGBB colours, from and to
        public static void SetColours(string originId, int playerSlot, params int[] fromTo)
        {
            // Values are taken in pairs, so an odd trailing value is dropped: 5 values give 2
            // swaps. A later call for the same origin and slot replaces the earlier table.
            var swaps = new ColorSwap[fromTo.Length / 2];
            for (int i = 0; i < swaps.Length; i++)
                swaps[i] = new ColorSwap { m_from = Rgb(fromTo[2 * i]), m_to = Rgb(fromTo[2 * i + 1]) };
            Tables[originId + "#" + playerSlot] = swaps;
        }

        private static Color Rgb(int v)
        {
            // Uses the low 24 bits, and alpha is always opaque: 0x336699 gives r 0x33, g 0x66, b
            // 0x99.
            return new Color32((byte)(v >> 16), (byte)(v >> 8), (byte)v, 255);
        }

        // the ramp cell a colour looks up: red and green pick the column, blue the row
        public static int Slot(Color c)
        {
            // Red 0.5 gives 8 and green 0.25 gives 4, so the column is 8 + 4 * 16 = 72. Blue 0.5
            // gives row 32, and the slot is 72 + 256 * 32 = 8264. Min(15) keeps a channel of 1.0
            // from reaching 16.
            int column = Mathf.Min(15, Mathf.FloorToInt(c.r * 16f)) + Mathf.Min(15, Mathf.FloorToInt(c.g * 16f)) * 16;
            int row = Mathf.Min(63, Mathf.FloorToInt(c.b * 64f));
            // The clamps keep negative channels at 0.
            return Mathf.Clamp(column, 0, 255) + RampW * Mathf.Clamp(row, 0, 63);
        }

        public static void Refresh(PlayerData pd)
        {
            // Bumped before any work, so it increments even when RefreshInner returns early or
            // throws.
            HeroGear.Version++;
            try { RefreshInner(pd); }
            catch (System.Exception e)
            {
                // Only the first failure is logged; later ones are swallowed.
                if (s_errorLogged) return;
                s_errorLogged = true;
                FurtherCore.Log.LogError("HeroLooks: refresh failed (further errors muted): " + e);
            }
        }

        private static void RefreshInner(PlayerData pd)
        {
            if (pd == null) return;
            PlayerSetup setup = pd.Setup;
            Material mat = setup != null ? setup.m_heroMaterial : null;
            if (mat == null || !mat.HasProperty(RAMP)) return;
            Texture2D tex = mat.GetTexture(RAMP) as Texture2D;
            if (tex == null) return;
            if (tex.width != RampW || tex.height != RampH)
            {
                if (!s_sizeLogged)
                {
                    s_sizeLogged = true;
                    FurtherCore.Log.LogWarning("HeroLooks: unexpected ramp size " + tex.width + "x" + tex.height
                                               + " on " + tex.name);
                }
                return;
            }
            // Null when the ramp's pixels could not be read, now or on an earlier call.
            Ramp ramp = GetRamp(tex);
            if (ramp == null) return;

            OriginDef def = HeroClasses.For(pd);
            string id = def != null ? def.id : null;
            string wkey = WeaponKey(pd);
            string key;
            // key is set to the table key that was actually used, and stays null when no origin
            // table applies.
            ColorSwap[] swaps = OriginSwaps(pd, def, out key);
            Plan plan = GetPlan(ramp, key, swaps, wkey);

            int written = 0;
            // Each refresh gets a new generation, so stamps left by older calls never match and
            // the stamp array never needs clearing. For example, a cell stamped at gen 4 is
            // treated as not in the plan once gen is 5.
            ramp.gen++;
            // cells the new plan writes are stamped, the rest of what the last one wrote goes back
            if (plan != null)
                for (int i = 0; i < plan.idx.Length; i++) ramp.stamp[plan.idx[i]] = ramp.gen;
            // Cells in the new plan are skipped here, so a cell shared by the old and new plans is
            // written only once, with its new colour.
            for (int i = 0; i < ramp.touched.Length; i++)
            {
                int s = ramp.touched[i];
                if (ramp.stamp[s] != ramp.gen) written += Put(tex, s, ramp.orig[s]);
            }
            if (plan != null)
                for (int i = 0; i < plan.idx.Length; i++) written += Put(tex, plan.idx[i], plan.col[i]);
            // The new plan's cells become what the next refresh restores; with no plan, nothing is
            // left to restore.
            ramp.touched = plan != null ? plan.idx : s_none;
            if (written > 0)
            {
                // Runs only when some pixel actually changed, because SetPixel changes do not
                // reach the GPU until Apply.
                tex.Apply();
                CompatOnline.TextureChanged(tex, 0f);
            }

            // Mixes the player id, the origin's index (-1 when there is no origin), 12 bits of the
            // key's hash and 16 bits of the weapon's hash.
            int sig = (pd.Id * 1000 + HeroClasses.All.IndexOf(def)) * 31
                      + ((key ?? "").GetHashCode() & 4095)
                      + (wkey != null ? wkey.GetHashCode() & 65535 : 0);
            if (s_logged.Add(sig))
                FurtherCore.Log.LogInfo("HeroLooks: player " + pd.Id + " origin " + (key ?? id ?? "?")
                                        + (wkey != null ? " weapon " + wkey : "") + " -> "
                                        + (plan != null ? plan.idx.Length : 0) + " ramp slots on " + tex.name
                                        + " (" + written + " written)");
        }

        // writes one cell, 1 if it changed
        private static int Put(Texture2D tex, int s, Color32 c)
        {
            // Turns the index back into x and y: 8264 gives x 72, y 32.
            int x = s % RampW, y = s / RampW;
            Color cur = tex.GetPixel(x, y);
            // Compares in 0-255 units with a half-step tolerance and ignores alpha, so unchanged
            // cells do not count toward the Apply decision.
            if (Mathf.Abs(cur.r * 255f - c.r) < 0.5f && Mathf.Abs(cur.g * 255f - c.g) < 0.5f
                && Mathf.Abs(cur.b * 255f - c.b) < 0.5f) return 0;
            tex.SetPixel(x, y, c);
            return 1;
        }

        private static Ramp GetRamp(Texture2D tex)
        {
            Ramp ramp;
            if (s_ramps.TryGetValue(tex, out ramp)) return ramp.broken ? null : ramp;
            ramp = new Ramp { tex = tex };
            // The ramp is cached before its pixels are read, so a failure is remembered through
            // the broken flag.
            s_ramps[tex] = ramp;
            try
            {
                ramp.orig = tex.GetPixels32();
                ramp.stamp = new int[RampW * RampH];
                // Any exception here, including a pixel count other than 16384, marks the ramp
                // broken.
                if (ramp.orig == null || ramp.orig.Length != RampW * RampH)
                    throw new System.Exception("ramp has " + (ramp.orig == null ? 0 : ramp.orig.Length) + " pixels");
            }
            catch (System.Exception e)
            {
                ramp.broken = true;
                FurtherCore.Log.LogWarning("HeroLooks: can't read hero ramp " + tex.name
                                           + ", origin colours disabled for it: " + e.Message);
                return null;
            }
            return ramp;
        }

        private static bool IsPink(Color32 c)
        {
            // Only exact 255,0,255 counts; GetPlan spreads swapped colours only into such cells.
            return c.r == 255 && c.g == 0 && c.b == 255;
        }

        // the weapon's name when there is a table for it
        private static string WeaponKey(PlayerData pd)
        {
            PlayerGameData game = pd.GameData;
            WeaponData data = game != null ? game.GetWeaponData() : null;
            Weapon weapon = data != null ? data.m_weapon : null;
            if (weapon == null) return null;
            string name = weapon.gameObject.name;
            // Gives null unless WeaponTables has an entry for this name, so weapons without a
            // table do not split the plan cache.
            return WeaponTables.ContainsKey(name) ? name : null;
        }

        // blue, red, green or yellow from the ramp's name, -1 when it names none
        private static int ColourSlot(string name)
        {
            // The first match wins, checked case-insensitively in the order Blue, Red, Green,
            // Yellow; a name holding both Red and Blue gives 0.
            if (name.IndexOf("Blue", System.StringComparison.OrdinalIgnoreCase) >= 0) return 0;
            if (name.IndexOf("Red", System.StringComparison.OrdinalIgnoreCase) >= 0) return 1;
            if (name.IndexOf("Green", System.StringComparison.OrdinalIgnoreCase) >= 0) return 2;
            if (name.IndexOf("Yellow", System.StringComparison.OrdinalIgnoreCase) >= 0) return 3;
            return -1;
        }

        /// <summary>
        /// Prefers the slot named by the ramp texture; if none is named, or reading it throws, it
        /// falls back to SlotOfId.
        /// </summary>
        public static int SlotOf(PlayerData pd)
        {
            if (pd == null) return 0;
            try
            {
                PlayerSetup setup = pd.Setup;
                Material mat = setup != null ? setup.m_heroMaterial : null;
                Texture tex = mat != null && mat.HasProperty(RAMP) ? mat.GetTexture(RAMP) : null;
                int slot = ColourSlot(tex != null ? (tex.name ?? "") : "");
                if (slot >= 0) return slot;
            }
            catch
            {
            }
            return SlotOfId(pd.Id);
        }

        public static bool HasSlotTable(string id, int slot)
        {
            return Tables.ContainsKey(id + "#" + slot);
        }

        public static int SlotOfId(int playerId)
        {
            PlayerData pd = playerId >= 0 ? SystemPlayers.GetPlayer(playerId) : null;
            if (pd != null && pd.Setup != null && pd.Setup.m_heroMaterial != null)
            {
                Material mat = pd.Setup.m_heroMaterial;
                Texture tex = mat.HasProperty(RAMP) ? mat.GetTexture(RAMP) : null;
                if (tex != null && !string.IsNullOrEmpty(tex.name))
                {
                    int slot = ColourSlot(tex.name);
                    if (slot >= 0) return slot;
                }
            }
            // Keeps the result in 0-3 for any id: 6 gives 2, and -1 gives (-1 + 4) % 4 = 3. A
            // negative id skips the player lookup.
            return (playerId % 4 + 4) % 4;
        }

        private static ColorSwap[] OriginSwaps(PlayerData pd, OriginDef def, out string key)
        {
            key = null;
            if (def == null) return null;
            // For a non-default tier, the custom heroes' BodySwaps supplies both the swaps and the
            // key. There are no swaps when CustomHeroes is not set.
            if (def.tier != default(SlotTier))
            {
                if (HeroClasses.CustomHeroes == null) return null;
                return HeroClasses.CustomHeroes.BodySwaps(pd, def.tier, out key);
            }
            ColorSwap[] swaps;
            // Same "origin#slot" form that SetColours writes: slot 2 of origin x looks up "x#2".
            string slotKey = def.id + "#" + SlotOf(pd);
            if (Tables.TryGetValue(slotKey, out swaps))
            {
                key = slotKey;
                return swaps;
            }
            return null;
        }

        private static Plan GetPlan(Ramp r, string id, ColorSwap[] originSwaps, string wkey)
        {
            ColorSwap[] weaponSwaps = null;
            if (wkey != null) WeaponTables.TryGetValue(wkey, out weaponSwaps);
            if ((originSwaps == null || originSwaps.Length == 0) && (weaponSwaps == null || weaponSwaps.Length == 0)) return null;
            // A null part adds nothing, so a missing id with no weapon gives "|". A plan is built
            // once per key per ramp, so later changes to Tables or WeaponTables for that key do
            // not reach it.
            string planKey = id + "|" + wkey;
            Plan plan;
            if (r.plans.TryGetValue(planKey, out plan)) return plan;

            var swaps = new List<ColorSwap>();
            if (weaponSwaps != null) swaps.AddRange(weaponSwaps);
            if (originSwaps != null) swaps.AddRange(originSwaps);

            var at = new Dictionary<int, int>();
            var idx = new List<int>();
            var col = new List<Color32>();
            // the origin's swaps come last and win over the weapon's on the same cell
            foreach (ColorSwap sw in swaps)
            {
                if (sw == null) continue;
                int s = Slot(sw.m_from);
                Color32 to = sw.m_to;
                int i;
                // A repeated source cell keeps its first position but takes the later colour. If
                // the weapon maps a cell to blue and the origin maps it to red, the plan writes
                // red once.
                if (at.TryGetValue(s, out i)) col[i] = to;
                else
                {
                    at[s] = idx.Count;
                    idx.Add(s);
                    col.Add(to);
                }
            }
            // pink cells around a swapped one that no hero uses take its colour too
            foreach (ColorSwap sw in swaps)
            {
                if (sw == null) continue;
                int s = Slot(sw.m_from);
                int x = s % RampW, y = s / RampW;
                // A neighbour takes the final colour of its source cell, not this swap's own
                // target.
                Color32 to = col[at[s]];
                for (int n = 0; n < 8; n++)
                {
                    int nx = x + NX[n], ny = y + NY[n];
                    // Neighbours past the ramp's edges are skipped, so rows never wrap.
                    if (nx < 0 || ny < 0 || nx >= RampW || ny >= RampH) continue;
                    int ns = nx + RampW * ny;
                    // Tested against the original pixels rather than the current ones. A neighbour
                    // is added once, so the first swap to reach it sets its colour.
                    if (!at.ContainsKey(ns) && !s_isHeroSlot[ns] && IsPink(r.orig[ns]))
                    {
                        at[ns] = idx.Count;
                        idx.Add(ns);
                        col.Add(to);
                    }
                }
            }
            // These arrays are later shared as ramp.touched, which only reads them.
            plan = new Plan { idx = idx.ToArray(), col = col.ToArray() };
            r.plans[planKey] = plan;
            return plan;
        }

        /// <summary>
        /// Parallel arrays: idx[i] is a ramp cell and col[i] is the colour written to it.
        /// </summary>
        private sealed class Plan
        {
            public int[] idx;
            public Color32[] col;
        }

        private sealed class Ramp
        {
            public Texture2D tex;
            public Color32[] orig;
            /// <summary>
            /// For each cell, the generation of the latest plan that included it.
            /// </summary>
            public int[] stamp;
            public int gen;
            public bool broken;
            /// <summary>
            /// Cells written by the last refresh, which the next refresh restores unless its plan
            /// writes them.
            /// </summary>
            public int[] touched = new int[0];
            public readonly Dictionary<string, Plan> plans = new Dictionary<string, Plan>();
        }
    }

    [HarmonyPatch(typeof(PlayerData), "SetDeity", new System.Type[] { typeof(Deity) })]
    internal static class Patch_HeroLooksSetDeity
    {
        private static void Postfix(PlayerData __instance)
        {
            HeroLooks.Refresh(__instance);
        }
    }

    // the one that puts it on
    [HarmonyPatch(typeof(Player), "InitAsPlayer")]
    internal static class Patch_HeroLooksInitAsPlayer
    {
        /// <summary>
        /// Harmony injects the private m_isHero field, so only heroes are recoloured.
        /// </summary>
        private static void Postfix(PlayerData playerData, bool ___m_isHero)
        {
            if (___m_isHero && playerData != null) HeroLooks.Refresh(playerData);
        }
    }

    [HarmonyPatch(typeof(Player), "ApplyColorSwap")]
    internal static class Patch_HeroLooksApplyColorSwap
    {
        /// <summary>
        /// Refreshes both before and after the game's own swap, so the ramp matches the hero's look
        /// going into the call and again after it.
        /// </summary>
        private static void Prefix(PlayerData ___m_playerData, bool ___m_isHero)
        {
            if (___m_isHero && ___m_playerData != null) HeroLooks.Refresh(___m_playerData);
        }
        private static void Postfix(PlayerData ___m_playerData, bool ___m_isHero)
        {
            if (___m_isHero && ___m_playerData != null) HeroLooks.Refresh(___m_playerData);
        }
    }

    [HarmonyPatch(typeof(Player), "RemoveColorSwaps")]
    internal static class Patch_HeroLooksRemoveColorSwaps
    {
        private static void Postfix(PlayerData ___m_playerData, bool ___m_isHero)
        {
            if (___m_isHero && ___m_playerData != null) HeroLooks.Refresh(___m_playerData);
        }
    }

    // a status that carried colour swaps gives the hero's colours back when it goes
    [HarmonyPatch(typeof(PlayerStatusManager), "RemoveStatus", new System.Type[] { typeof(ActiveStatus) })]
    internal static class Patch_HeroLooksRemoveStatus
    {
        private static void Postfix(ActiveStatus activeStatus, PlayerData ___m_playerData)
        {
            // Refreshes only for a hero whose removed status carried a non-empty colour swap list.
            if (activeStatus == null || activeStatus.m_data == null || ___m_playerData == null
                || !___m_playerData.IsHero) return;
            var sw = activeStatus.m_data.m_colorSwap;
            if (sw != null && sw.Length > 0) HeroLooks.Refresh(___m_playerData);
        }
    }
}
