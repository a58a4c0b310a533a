// Stand-in for the game's GUIGame: the in-game HUD. Sources hide it (Hide) and show it again (Show);
// it shows during a run while no source hides it. It holds the hero stats panel and the shop card.
using System.Collections.Generic;
using UnityEngine;

public class GUIGame : MonoBehaviour
{
    private GUIHeroStats m_heroStats;
    private GUIStore m_store;
    private GUIText m_storeDescription;
    private readonly HashSet<string> m_hiddenBy = new HashSet<string>();

    public void Show(string source)
    {
        m_hiddenBy.Remove(source);
        Apply(false);
    }

    public void Hide(string source, bool hideHeroStats)
    {
        m_hiddenBy.Add(source);
        Apply(hideHeroStats);
    }

    public bool IsHidden()
    {
        return m_hiddenBy.Count > 0;
    }

    // The HUD shows during a run only: while no level holds it (the menus) it is hidden, hero stats too.
    private void Update()
    {
        bool inRun = SystemLevel.GetGUI() == this;
        if (inRun != m_hiddenBy.Contains(NoRun)) return;
        if (inRun) Show(NoRun);
        else Hide(NoRun, true);
    }

    private const string NoRun = "NoRun";

    private void Apply(bool heroStatsToo)
    {
        bool shown = m_hiddenBy.Count == 0;
        foreach (Transform child in transform)
        {
            bool stats = m_heroStats != null && child == m_heroStats.transform;
            bool store = m_store != null && child == m_store.transform;
            if (store) continue;
            if (!stats) child.gameObject.SetActive(shown);
            else if (!shown && heroStatsToo) child.gameObject.SetActive(false);
        }
    }

    // A player's gold flashes (something asks for their gold) until stopped.
    public void FlashGoldStart(int playerId)
    {
        GUIPlayer p = Panel(playerId);
        if (p != null) p.SetFlashGold(true);
    }

    public void FlashGoldStop(int playerId)
    {
        GUIPlayer p = Panel(playerId);
        if (p != null) p.SetFlashGold(false);
    }

    private GUIPlayer Panel(int playerId)
    {
        foreach (GUIPlayer p in GetComponentsInChildren<GUIPlayer>(true)) if (p.GetPlayerId() == playerId) return p;
        return null;
    }

    public void HideHeroStats()
    {
        if (m_heroStats != null) m_heroStats.gameObject.SetActive(false);
    }

    public void ShowHeroStats(PlayerGameData player)
    {
        if (m_heroStats == null) return;
        m_heroStats.gameObject.SetActive(true);
        m_heroStats.SetPlayer(player);
    }

    // The shop card for an item, with its description.
    public void ShowStore(IPurchasable purchasable, string description)
    {
        if (m_store != null) m_store.Show(purchasable);
        if (m_storeDescription != null) m_storeDescription.SetText(description);
    }

    public void HideStore()
    {
        if (m_store != null) m_store.Hide();
    }

    // The HUD's parts are made when a bare GUIGame wakes: a panel a player (name, portrait, gold,
    // special bar), the hero stats and the shop card.
    private void Awake()
    {
        if (m_heroStats != null) return;
        for (int i = 0; i < 4; i++) GUIPlayer.Build(transform, i);
        m_heroStats = GUIHeroStats.Build(transform);
        m_heroStats.gameObject.SetActive(false);
        m_store = GUIStore.Build(transform);
        m_storeDescription = SystemMenu.NewText(m_store.transform, "TextDescription", null, "CrawlTextBodyThin", new Vector3(0f, -20f, 0f));
        m_store.gameObject.SetActive(false);
    }

    public static GUIGame Build(Transform parent)
    {
        return SystemMenu.NewObject(parent, "GUIGame").AddComponent<GUIGame>();
    }
}
