/*
 * Draws a second charge meter for the second spell, along with the game's own bar, and shows both
 * spell names in the level-up stats and the shop card. After each GUIPlayer.Update, the game's
 * special bar is found and a clone of it is found again by name under the same parent, or made
 * once. Both bars are then filled from ChaosSpells.Ratio. When there is no second spell, the clone
 * is hidden rather than destroyed and is reused later.
 */
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Game
{
    /// <summary>
    /// The second spell's meter, and its name in the level-up screens. The meter is a copy of the
    /// game's own, dropped into the same bar tree a few bar-heights lower.
    /// </summary>
    internal static class ChaosSpellHud
    {
        private static readonly Color Blue = new Color(0.3372549f, 0.5411765f, 0.8f, 1f);
        private const string BarName = "ModChaosSpell2Bar";

        internal static void AfterUpdate(GUIPlayer gui)
        {
            GUIBar bar1 = R.Get<GUIBar>(gui, "m_barSpecial");
            if (bar1 == null) return;
            Transform parent = bar1.transform.parent;
            Transform t = parent != null ? parent.Find(BarName) : null;
            GUIBar bar2 = t != null ? t.GetComponent<GUIBar>() : null;

            PlayerData pd = null;
            try { pd = SystemPlayers.GetPlayer(R.Get<int>(gui, "m_playerId")); }
            catch { }
            bool show = pd != null && ChaosSpells.Active && pd.IsHero && pd.IsAlive
                        && bar1.gameObject.activeSelf && ChaosSpells.Second(pd) != null;
            if (!show)
            {
                if (bar2 != null && bar2.gameObject.activeSelf) bar2.gameObject.SetActive(false);
                return;
            }
            if (bar2 == null) bar2 = Make(bar1);
            if (bar2 == null) return;            // cannot do it this time, try again next frame
            if (!bar2.gameObject.activeSelf) bar2.gameObject.SetActive(true);

            // The game's bar is overwritten too, because while the second spell is being cast the
            // game's meter belongs to it rather than to the first button.
            bar1.SetValue(ChaosSpells.Ratio(pd, false));
            bar2.SetValue(ChaosSpells.Ratio(pd, true));
            Vector3 pos = bar1.transform.localPosition;
            // The position is set every frame, so the clone follows the game's bar wherever that
            // moves.
            bar2.transform.localPosition = new Vector3(pos.x, pos.y - Height(bar1), pos.z);
        }

        private static GUIBar Make(GUIBar bar1)
        {
            GameObject go = Object.Instantiate(bar1.gameObject);
            go.name = BarName;
            // With worldPositionStays false the clone keeps its local placement under the same
            // parent. Scale and rotation are then copied to match the original exactly.
            go.transform.SetParent(bar1.transform.parent, false);
            go.transform.localScale = bar1.transform.localScale;
            go.transform.localRotation = bar1.transform.localRotation;
            GUIBar b = go.GetComponent<GUIBar>();
            if (b == null)
            {
                // A copy without a GUIBar is thrown away, and AfterUpdate tries again on a later
                // frame.
                Object.Destroy(go);
                return null;
            }
            b.SetFrontColor(Blue);
            FurtherCore.Log.LogInfo("Chaos: second spell bar added to " + bar1.transform.root.name);
            return b;
        }

        // The NGUI bar is meshed around one unit, so the drop is sized off what it actually draws;
        // the gap is left in the parent's units, which are the same ones the bar has moved in.
        private static float Height(GUIBar bar)
        {
            float top = 0f;
            foreach (Renderer r in bar.GetComponentsInChildren<Renderer>(true))
                if (r.enabled) top = Mathf.Max(top, r.bounds.size.y);
            Transform parent = bar.transform.parent;
            float scale = parent != null ? Mathf.Abs(parent.lossyScale.y) : 1f;
            if (scale < 0.0001f) scale = 1f;
            top = top > 0f ? top / scale : 3f;
            // For example, a tallest renderer 0.02 units high under a parent scaled 0.005 gives 4,
            // and 4 + 1 = 5. With nothing drawn the drop is 3 + 1 = 4, and any drop stays between
            // 2 and 13.
            return Mathf.Clamp(top, 1f, 12f) + 1f;
        }

        /// <summary>The second spell's name in the level-up screen, next to the first.</summary>
        internal static void AfterStatsText(GUIHeroStats stats)
        {
            if (!ChaosSpells.Active) return;
            PlayerGameData gd = R.Get<PlayerGameData>(stats, "m_player");
            if (gd == null) return;
            PlayerData pd = null;
            try { pd = SystemPlayers.GetPlayer(R.Get<int>(gd, "m_ownerPlayerId")); }
            catch { }
            Powerup second = pd != null ? ChaosSpells.Second(pd) : null;
            TextMesh tm = R.Get<TextMesh>(stats, "m_spell");
            if (second == null || tm == null) return;
            // The text is replaced only when a second spell exists. Otherwise the game's single
            // name stays.
            tm.text = ChaosSpells.Name(ChaosSpells.First(pd)) + ", " + ChaosSpells.Name(second);
        }
    }

    /// <summary>
    /// The text of the spell in the shop's card. The game's "Replaces" line names only the spell in
    /// the hand, so with chaos spells that part is replaced. A card for anything but a spell is left alone.
    /// </summary>
    [HarmonyPatch(typeof(GUIGame), "ShowStore")]
    internal static class Patch_ChaosSpellShopText
    {
        private const string Replaces = "\n\nReplaces ";

        static void Prefix(ref string description)
        {
            try
            {
                if (description == null || !ChaosSpells.Active
                    || description.IndexOf(Replaces, System.StringComparison.Ordinal) < 0) return;
                PlayerData pd = SystemLevel.GetHeroPlayerData();
                if (pd == null) return;
                // For example, with the hand instance named B, the text "A\n\nReplaces B" keeps
                // everything after "B" and swaps the rest for the new line.
                int at = description.IndexOf(Replaces, System.StringComparison.Ordinal);
                Powerup first = ChaosSpells.First(pd), second = ChaosSpells.Second(pd);
                if (first == null || !ChaosSpells.IsSpell(first)) return;   // a powerup, or a shortcut
                string names = second == null
                    ? "\n\nA second spell, cast with the ghost button (" + Ghosts.GhostControls.Name(pd) + ")"
                    : Replaces + ChaosSpells.Name(first) + " or " + ChaosSpells.Name(second) + " (you pick)";
                // When the text after the marker is not the hand spell's name, i becomes the
                // length, and everything from the marker to the end is replaced.
                Powerup swap = pd.GameData.GetPowerupSwappable();
                string was = Replaces + (swap != null ? swap.GetDisplayName() : "");
                int i = description.StartsWith(was, at) ? at + was.Length : description.Length;
                description = description.Substring(0, at) + names + description.Substring(i);
            }
            catch (System.Exception e) { FurtherCore.Log.LogWarning("Chaos spell shop text: " + e.Message); }
        }
    }

    internal static class StringAt
    {
        internal static bool StartsWith(this string s, string part, int at)
        { return at >= 0 && at + part.Length <= s.Length && string.CompareOrdinal(s, at, part, 0, part.Length) == 0; }
    }

    [HarmonyPatch(typeof(GUIPlayer), "Update")]
    internal static class Patch_ChaosSpellHud
    {
        static void Postfix(GUIPlayer __instance)
        { try { ChaosSpellHud.AfterUpdate(__instance); } catch (System.Exception e) { FurtherCore.Log.LogWarning("Chaos spell bar: " + e.Message); } }
    }

    [HarmonyPatch(typeof(GUIHeroStats), "UpdateText")]
    internal static class Patch_ChaosSpellStats
    {
        static void Postfix(GUIHeroStats __instance)
        { try { ChaosSpellHud.AfterStatsText(__instance); } catch (System.Exception e) { FurtherCore.Log.LogWarning("Chaos spell names: " + e.Message); } }
    }
}
