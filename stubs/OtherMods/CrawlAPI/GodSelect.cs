// Stand-in for another mod: the deity API mod's Custom entry on each god-select panel, after the entries the game
// and other mods put there, and its list of the gods other mods gave it (DeityAPI.customDeities). Confirming Custom
// opens that list in place of the panel's; the god highlighted there shows on the panel, and confirming it picks it
// through the panel's own pick (OnSelect): there, with Custom selected, the player takes the god chosen in the list
// and the join panel hears that the god is selected. Back in the list returns to the panel's.
using HarmonyLib;
using UnityEngine;

namespace CrawlAPI
{
    [HarmonyPatch(typeof(MenuDeitySelectPlayer), "Start")]
    [HarmonyPriority(Priority.Last)]
    internal static class GodSelectEntry
    {
        private static void Postfix(MenuDeitySelectPlayer __instance, MenuTextMenu ___m_menu, MenuItemImage ___m_prefabMenuItem)
        {
            if (___m_menu == null || __instance.GetComponent<ModDeityList>() != null)
                return;
            ___m_menu.AddItem(new MenuTextMenuItemData { m_text = "Custom", m_message = "MsgOnSelectModDeities", m_prefabMenuItem = ___m_prefabMenuItem });
            __instance.gameObject.AddComponent<ModDeityList>().m_panel = __instance;
        }
    }

    // The panel's pick, last of all (another mod's prefix may put it off: then it does nothing): with Custom selected
    // and a god chosen in the list, the player takes that god in place of the strip's.
    [HarmonyPatch(typeof(MenuDeitySelectPlayer), "OnSelect")]
    [HarmonyPriority(Priority.Last)]
    internal static class GodSelectPick
    {
        private static bool Prefix(MenuDeitySelectPlayer __instance, bool trials, MenuTextMenu ___m_menu, bool __runOriginal)
        {
            ModDeityList list = __instance.GetComponent<ModDeityList>();
            if (!__runOriginal || trials || list == null || list.m_chosen == null || ___m_menu == null)
                return __runOriginal;
            MenuTextMenuItem item = ___m_menu.GetSelectedItem();
            if (item == null || item.GetMessage() != "MsgOnSelectModDeities")
                return true;
            PlayerData player = SystemPlayers.GetPlayer(__instance.GetPlayerId());
            if (player != null)
                player.SetDeity(list.m_chosen);
            __instance.SendMessageUpwards("MsgQueueState", "DeitySelected", SendMessageOptions.DontRequireReceiver);
            return false;
        }
    }

    /// <summary>On a god-select panel: the list of the gods other mods gave the deity API.</summary>
    public class ModDeityList : MonoBehaviour
    {
        internal MenuDeitySelectPlayer m_panel;
        /// <summary>The god last confirmed in the list.</summary>
        internal Deity m_chosen;
        private MenuTextMenu m_list;
        private int m_shown = -2;
        private int m_openedAt;

        private MenuTextMenu PanelMenu { get { return Traverse.Create(m_panel).Field("m_menu").GetValue<MenuTextMenu>(); } }

        // The Custom entry was confirmed: the list shows the gods given so far.
        private void MsgOnSelectModDeities()
        {
            if (m_list == null)
            {
                GameObject go = new GameObject("MenuModDeities");
                go.transform.SetParent(m_panel.transform, false);
                go.transform.localPosition = PanelMenu.transform.localPosition;
                m_list = go.AddComponent<MenuTextMenu>();
                m_list.SetOwner(gameObject);
                m_list.SetPlayerId(m_panel.GetPlayerId());
            }
            m_list.Clear();
            foreach (Deity d in DeityAPI.customDeities)
                m_list.AddItem(new MenuTextMenuItemData { m_text = d.GetName(), m_message = "MsgSelectModDeity" });
            m_list.SetSelectedItem(0);
            m_shown = -2;
            m_openedAt = Time.frameCount;
            PanelMenu.gameObject.SetActive(false);
            m_list.gameObject.SetActive(true);
        }

        private void Update()
        {
            if (m_list == null || !m_list.gameObject.activeSelf)
                return;
            m_list.SetActive(Time.frameCount > m_openedAt);     // the press that opened the list picks nothing
            if (m_list.GetActive() && SystemInput.InputDown(eInput.Back, m_panel.GetPlayerId()))
            {
                Close();                                        // Back returns to the god select
                return;
            }
            int sel = m_list.GetSelectedId();
            if (sel == m_shown || sel < 0 || sel >= DeityAPI.customDeities.Count)
                return;
            m_shown = sel;
            AccessTools.Method(typeof(MenuDeitySelectPlayer), "SetDeity").Invoke(m_panel, new object[] { DeityAPI.customDeities[sel], true });
        }

        // A god of the list was confirmed: the panel picks the god it shows.
        private void MsgSelectModDeity()
        {
            m_chosen = DeityAPI.customDeities[m_list.GetSelectedId()];
            Close();
            m_panel.SendMessage("MsgSelect");
        }

        private void OnDisable()
        {
            Close();
        }

        private void Close()
        {
            if (m_list == null || !m_list.gameObject.activeSelf)
                return;
            m_list.gameObject.SetActive(false);
            PanelMenu.gameObject.SetActive(true);
        }
    }
}
