/*
 * Gives a player's evolve menu a fourth monster button when the player has at least four starters,
 * and adds slot-god brackets and a header. The menu's m_items list keeps monster buttons every
 * third slot from index 1, with the ready button at 10 in its 11-item form; AddFourth rebuilds it
 * into 14 items, with the fourth monster at 10 and ready at 13. Prefixes on OnMenuInitialised and
 * InitMonsterButtons both call AddFourth, which returns early once the list is rebuilt. The
 * InitMonsterButtons postfix binds the new button to starter 3, and the OnUpdateState prefix takes
 * over the Menu state so that back reaches index 13.
 */
using System.Collections.Generic;
using System.Reflection;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Gods
{
    /// <summary>
    /// The evolve screen of a player: a fourth monster button when the player has four starters, and the slot god's brackets and header.
    /// </summary>
    public static class EvolveScreen
    {
        /// <summary>
        /// The ready button's index after the rebuild: 11 items, minus the removed ready button,
        /// plus 4 added, gives 14, with ready last at 13.
        /// </summary>
        public const int ReadyFour = 13;
        /// <summary>
        /// Index 10 holds the ready button in the 11-item list and the fourth monster button after
        /// the rebuild.
        /// </summary>
        public const int Button4 = 10;
        public const float FourScale = 0.9375f;
        public const float ReadyY = -47.94f;

        public static PlayerData Data(MenuEvolvePlayer p)
        {
            return s_pd(p);
        }

        /// <summary>
        /// Any count of four or more passes, so five starters still get only one extra button.
        /// </summary>
        public static bool Four(MenuEvolvePlayer p)
        {
            PlayerData pd = s_pd(p);
            return pd != null && pd.GameData != null && pd.GameData.GetMonsterData() != null && pd.GameData.GetMonsterData().Length >= 4;
        }

        /// <summary>
        /// Missing player data counts as Normal, which makes Decorate do nothing.
        /// </summary>
        public static SlotTier SlotTierOf(MenuEvolvePlayer p)
        {
            PlayerData pd = s_pd(p);
            if (pd == null)
            {
                return SlotTier.Normal;
            }
            return SlotGods.Tier(pd.GetDeity());
        }

        /// Copies the third monster button into a fourth, moves the ready button behind it and fits the four rows into the menu.
        public static void AddFourth(MenuEvolvePlayer p)
        {
            MenuButtonMenu menu = s_menu(p);
            List<MenuButton> items = R.Get<List<MenuButton>>(menu, "m_items");
            // An already rebuilt list (14 items with ButtonMonster4 at 10) returns quietly, so a
            // repeated call adds nothing.
            if (items != null && items.Count == 14 && items[Button4] != null && items[Button4].name == "ButtonMonster4")
            {
                return;
            }
            // The expected shape is 11 items, with a monster button at 7 and a non-monster button
            // at 10; anything else is logged and left unchanged.
            if (items == null || items.Count != 11 || items[7] == null || items[Button4] == null || items[7].GetComponent<MenuButtonEvolveMonster>() == null || items[Button4].GetComponent<MenuButtonEvolveMonster>() != null)
            {
                FurtherCore.Log.LogWarning("Evolve: no fourth button, unexpected button menu (" + (items == null ? "null" : items.Count + " items") + ")");
                return;
            }
            MenuButton third = items[7];
            MenuButton ready = items[Button4];
            // The copy starts at the third button's local transform under the same parent; the row
            // loop below then moves it.
            GameObject copy = UnityEngine.Object.Instantiate(third.gameObject);
            copy.name = "ButtonMonster4";
            copy.transform.SetParent(third.transform.parent, false);
            copy.transform.localPosition = third.transform.localPosition;
            copy.transform.localRotation = third.transform.localRotation;
            copy.transform.localScale = third.transform.localScale;
            BoxView.ResetCopiedClips(copy);
            copy.AddComponent<ClipMaterialOwner>();
            MenuButton fourth = copy.GetComponent<MenuButton>();
            fourth.Initialise(R.Get<GameObject>(menu, "m_owner"));
            // Trace: removing index 10 leaves indices 0–9; the fourth button goes to 10, two nulls
            // fill 11 and 12, and ready goes to 13. This keeps the stride of three that row and
            // button loops rely on.
            items.RemoveAt(Button4);
            items.Add(fourth);
            items.Add(null);
            items.Add(null);
            items.Add(ready);
            R.Get<List<MenuButton>>(menu, "m_itemsAll").Add(fourth);
            // Rows 1, 4, 7 and 10 get the FourY heights in order; only y changes.
            for (int i = 0; i < 4; i++)
            {
                Component row = items[1 + i * 3];
                Vector3 pos = row.transform.localPosition;
                row.transform.localPosition = new Vector3(pos.x, FourY[i], pos.z);
            }
            Vector3 readyPos = ready.transform.localPosition;
            ready.transform.localPosition = new Vector3(readyPos.x, ReadyY, readyPos.z);
            // An existing KeepLocalScale is reused, so repeated calls do not add a second one.
            KeepLocalScale keep = menu.gameObject.GetComponent<KeepLocalScale>() ?? menu.gameObject.AddComponent<KeepLocalScale>();
            keep.scale = new Vector3(FourScale, FourScale, 1f);
            menu.transform.localScale = keep.scale;
            FurtherCore.Log.LogInfo("Evolve: fourth monster button for player " + (Data(p) != null ? Data(p).Id : -1));
        }

        /// Brackets on the monster buttons and a header over the name, for a player whose god is a slot god.
        public static void Decorate(MenuEvolvePlayer p)
        {
            SlotTier tier = SlotTierOf(p);
            if (tier == SlotTier.Normal)
            {
                return;
            }
            // Logs once per MenuEvolvePlayer instance; the set keeps every instance it has logged.
            if (!s_logged.Contains(p))
            {
                s_logged.Add(p);
                PlayerData pd = s_pd(p);
                FurtherCore.Log.LogInfo("Evolve: player " + (pd != null ? pd.Id : -1) + " has the " + tier + " slot god, " + (pd != null && pd.GameData != null ? pd.GameData.GetMonsterData().Length : 0) + " starters");
            }
            string anim = SlotArt.Anim(tier);
            // Art returns null when art is missing, and brackets and header are then skipped
            // independently.
            exSpriteAnimClip bracket = Art("EvoBracket", anim);
            exSpriteAnimClip header = Art("EvoHeader", anim);
            List<MenuButton> items = R.Get<List<MenuButton>>(s_menu(p), "m_items");
            if (items != null && bracket != null)
            {
                // Stepping by 3 from 1 visits 1, 4, 7 and 10. In an unrebuilt list, 10 is the
                // ready button, which the MenuButtonEvolveMonster check skips.
                for (int i = 1; i < items.Count; i += 3)
                {
                    MenuButton button = items[i];
                    // The existing "ModIdolBracketL" child stops a second decoration, since
                    // Decorate runs from both the Initialise and InitMonsterButtons patches.
                    if (button == null || button.GetComponent<MenuButtonEvolveMonster>() == null || button.transform.Find("ModIdolBracketL") != null)
                    {
                        continue;
                    }
                    SlotArt.Sprite("ModIdolBracketL", button.transform, new Vector3(-22.5f, 0f, -0.5f), bracket, exPlane.Anchor.MidCenter);
                    // The right bracket reuses the left art, mirrored by an x scale of -1.
                    SlotArt.Sprite("ModIdolBracketR", button.transform, new Vector3(22.5f, 0f, -0.5f), bracket, exPlane.Anchor.MidCenter).scale = new Vector2(-1f, 1f);
                }
            }
            OverlayText name = R.Get<OverlayText>(p, "m_name");
            if (name != null && header != null && p.transform.Find("ModIdolHeader") == null)
            {
                // The name's world position is converted into the player's local space, and the
                // header sits 0.4 further along z.
                Vector3 at = p.transform.InverseTransformPoint(name.transform.position);
                SlotArt.Sprite("ModIdolHeader", p.transform, new Vector3(at.x, at.y, at.z + 0.4f), header, exPlane.Anchor.MidCenter).gameObject.AddComponent<FollowActive>().target = name.gameObject;
            }
        }

        static exSpriteAnimClip Art(string sheet, string anim)
        {
            exSpriteAnimClip clip = SlotArt.Clip(sheet, anim, true);
            if (SlotArt.Alive(clip))
            {
                return clip;
            }
            // HashSet.Add returns false for a key already present, so each sheet/anim pair warns
            // only once.
            if (s_missing.Add(sheet + "/" + anim))
            {
                FurtherCore.Log.LogWarning("Evolve: no " + sheet + " " + anim + " art, the slot god frame is left out");
            }
            return null;
        }

        static readonly AccessTools.FieldRef<MenuEvolvePlayer, PlayerData> s_pd = AccessTools.FieldRefAccess<MenuEvolvePlayer, PlayerData>("m_playerData");
        static readonly AccessTools.FieldRef<MenuEvolvePlayer, MenuButtonMenu> s_menu = AccessTools.FieldRefAccess<MenuEvolvePlayer, MenuButtonMenu>("m_menu");

        /// The heights of the four monster rows.
        public static readonly float[] FourY = new float[] { 24.06f, 5.66f, -12.74f, -31.14f };

        static readonly HashSet<MenuEvolvePlayer> s_logged = new HashSet<MenuEvolvePlayer>();
        static readonly HashSet<string> s_missing = new HashSet<string>();
    }

    [HarmonyPatch(typeof(MenuEvolvePlayer), "Initialise")]
    static class Patch_EvolveIdolHeader
    {
        static void Postfix(MenuEvolvePlayer __instance)
        {
            try
            {
                EvolveScreen.Decorate(__instance);
            }
            catch (System.Exception e)
            {
                FurtherCore.Log.LogWarning("Evolve slot god frame: " + e.Message);
            }
        }
    }

    [HarmonyPatch(typeof(MenuEvolvePlayer), "OnMenuInitialised")]
    static class Patch_EvolveFourthButton
    {
        static void Prefix(MenuEvolvePlayer __instance)
        {
            try
            {
                if (EvolveScreen.Four(__instance))
                {
                    EvolveScreen.AddFourth(__instance);
                }
            }
            catch (System.Exception e)
            {
                FurtherCore.Log.LogError("Evolve fourth monster button: " + e);
            }
        }
    }

    [HarmonyPatch(typeof(MenuEvolvePlayer), "InitMonsterButtons")]
    static class Patch_EvolveFourthInit
    {
        static void Prefix(MenuEvolvePlayer __instance)
        {
            try
            {
                if (EvolveScreen.Four(__instance))
                {
                    EvolveScreen.AddFourth(__instance);
                }
            }
            catch (System.Exception e)
            {
                FurtherCore.Log.LogError("Evolve fourth monster button: " + e);
            }
        }

        /// <summary>
        /// The ___m_menu parameter is filled by Harmony with the private m_menu field.
        /// </summary>
        static void Postfix(MenuEvolvePlayer __instance, MenuButtonMenu ___m_menu)
        {
            try
            {
                if (EvolveScreen.Four(__instance))
                {
                    // If AddFourth bailed out, index 10 is the ready button, which has no
                    // MenuButtonEvolveMonster, so nothing is bound.
                    MenuButton button = ___m_menu.GetButton(EvolveScreen.Button4);
                    MenuButtonEvolveMonster monster = button != null ? button.GetComponent<MenuButtonEvolveMonster>() : null;
                    if (monster != null)
                    {
                        // Starter index 3 is the fourth starter.
                        monster.SetMonsterData(EvolveScreen.Data(__instance), 3);
                    }
                }
                EvolveScreen.Decorate(__instance);
            }
            catch (System.Exception e)
            {
                FurtherCore.Log.LogWarning("Evolve fourth monster init: " + e.Message);
            }
        }
    }

    /// With four monsters the ready button moves, so back selects or presses it at its new place.
    [HarmonyPatch(typeof(MenuEvolvePlayer), "OnUpdateState")]
    static class Patch_EvolveFourthBack
    {
        static MethodInfo s_desc;

        /// <summary>
        /// Returning false skips the original OnUpdateState; only the Menu state with a rebuilt
        /// four-row list is taken over, and every other case returns true.
        /// </summary>
        static bool Prefix(MenuEvolvePlayer __instance, string state, MenuButtonMenu ___m_menu)
        {
            if (state != "Menu")
            {
                return true;
            }
            try
            {
                if (!EvolveScreen.Four(__instance))
                {
                    return true;
                }
                List<MenuButton> items = R.Get<List<MenuButton>>(___m_menu, "m_items");
                // Fewer than 14 items means the rebuild did not happen, so the original logic
                // still fits.
                if (items == null || items.Count < 14)
                {
                    return true;
                }
                if (s_desc == null)
                {
                    s_desc = AccessTools.Method(typeof(MenuEvolvePlayer), "UpdateMenuDescriptionText");
                }
                // The description update is done here by reflection because the original method,
                // which is skipped, would have done it.
                s_desc.Invoke(__instance, null);
                PlayerData pd = EvolveScreen.Data(__instance);
                // Back on the keyboard is left alone, and nothing happens while the menu is
                // already actioning.
                if (pd != null && pd.GetInputDownBack() && pd.ControllerId != eController.Keyboard && !___m_menu.GetActioning())
                {
                    // The first back press selects ready at 13; a second press while it is
                    // selected activates it.
                    if (___m_menu.GetSelectedId() == EvolveScreen.ReadyFour)
                    {
                        ___m_menu.ActionSelected();
                    }
                    else
                    {
                        ___m_menu.SetSelectedItem(EvolveScreen.ReadyFour, true);
                    }
                }
                return false;
            }
            catch (System.Exception e)
            {
                FurtherCore.Log.LogWarning("Evolve fourth back: " + e.Message);
                // On an exception the original method runs instead.
                return true;
            }
        }
    }

    /// Shows its renderer only while the target is active and, for a sprite, while its art is loaded.
    public class FollowActive : MonoBehaviour
    {
        /// <summary>
        /// The object whose active state drives this renderer; a null target keeps it hidden.
        /// </summary>
        public GameObject target;

        Renderer m_r;
        exSprite m_s;

        void Awake()
        {
            m_r = GetComponent<Renderer>();
            m_s = GetComponent<exSprite>();
        }

        void LateUpdate()
        {
            if (m_r == null)
            {
                return;
            }
            bool on = target != null && target.activeInHierarchy && Drawable();
            // The renderer is written only when the wanted state differs.
            if (m_r.enabled != on)
            {
                m_r.enabled = on;
            }
        }

        bool Drawable()
        {
            // Objects without an exSprite count as always drawable.
            if (m_s == null)
            {
                return true;
            }
            Material mat = m_r.sharedMaterial;
            return m_s.atlas != null && m_s.atlas.texture != null && mat != null && mat.mainTexture != null;
        }
    }
}
