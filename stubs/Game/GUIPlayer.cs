// Stand-in for the game's GUIPlayer: one player's HUD panel: name, portrait, gold and the special bar.
using UnityEngine;

public class GUIPlayer : MonoBehaviour
{
    private int m_playerId;
    private TextMesh m_name;
    private exSprite m_portrait;
    private GameObject m_goldIcon;
    private TextMesh m_gold;
    private GUIBar m_barSpecial;
    private bool m_flashGold;

    public void Initialise(int playerId)
    {
        m_playerId = playerId;
    }

    public int GetPlayerId()
    {
        return m_playerId;
    }

    private void Update()
    {
        PlayerData pd = SystemPlayers.GetPlayer(m_playerId);
        if (pd == null) return;
        // a player not in the game shows an empty panel
        if (m_name != null) m_name.text = pd.IsActive ? "P" + (m_playerId + 1) : string.Empty;
        if (m_gold != null) m_gold.text = pd.IsActive ? pd.Gold.ToString() : string.Empty;
        if (m_goldIcon != null) m_goldIcon.SetActive(pd.IsHero && (!m_flashGold || (int)(Time.time * 4f) % 2 == 0));
    }

    public void SetFlashGold(bool on)
    {
        m_flashGold = on;
    }

    public bool GetFlashGold()
    {
        return m_flashGold;
    }

    public static GUIPlayer Build(Transform parent, int playerId)
    {
        GameObject root = SystemMenu.NewObject(parent, "GUIPlayer" + (playerId + 1));
        root.transform.localPosition = new Vector3(-75f + 50f * playerId, 60f, 0f);
        GUIPlayer gui = root.AddComponent<GUIPlayer>();
        gui.m_playerId = playerId;
        gui.m_name = SystemMenu.NewTextMesh(root.transform, "Name", null, "CrawlSmall", Vector3.zero);
        gui.m_portrait = SystemMenu.NewSprite(root.transform, "Portrait", "AtlasMenuMain", 0, new Vector3(-10f, 0f, 0f));
        gui.m_goldIcon = SystemMenu.NewSprite(root.transform, "GoldIcon", "AtlasMenuMain", 0, new Vector3(10f, 0f, 0f)).gameObject;
        gui.m_gold = SystemMenu.NewTextMesh(root.transform, "Gold", null, "CrawlSmall", new Vector3(14f, 0f, 0f));
        gui.m_barSpecial = GUIBar.Build(root.transform, "BarSpecial", new Vector3(0f, -6f, 0f));
        return gui;
    }
}
