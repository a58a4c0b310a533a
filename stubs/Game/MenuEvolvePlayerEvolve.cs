// Stand-in for the game's MenuEvolvePlayerEvolve: the evolve page of a player's evolve screen: the
// current monster in the middle and its two evolutions in the left and right hands, with their costs.
using UnityEngine;

public class MenuEvolvePlayerEvolve : MonoBehaviour
{
    // One hand: the evolution's sprite and its cost.
    private class Hand
    {
        public exSprite m_monster;
        public exSpriteAnimation m_monsterAnim;
        public TextMesh m_textCost;
        public GameObject m_evolveTo;
    }

    private Hand m_handLeft = new Hand();
    private Hand m_handRight = new Hand();
    private exSprite m_monsterCurr;
    private exSpriteAnimation m_monsterCurrAnim;
    private int m_selectedItem;
    private GameObject m_containerWrath;
    private TextMesh m_textWrath;
    private GameObject m_textBack;
    private GUIText m_text;
    private GUIText m_textFlavour;
    private PlayerData m_playerData;
    private PlayerMonsterData m_monsterDataCurr;
    private int m_shownFrame;

    public void OnShow(PlayerData playerData, PlayerMonsterData monsterData)
    {
        m_playerData = playerData;
        m_monsterDataCurr = monsterData;
        m_selectedItem = 0;
        m_shownFrame = Time.frameCount;
        GameObject prefab = monsterData != null ? monsterData.GetPrefab() : null;
        Player monster = prefab != null ? prefab.GetComponent<Player>() : null;
        if (m_monsterCurr != null) SetMonsterSprite(m_monsterCurr, m_monsterCurrAnim, monster);
        Player[] to = monster != null ? monster.GetEvolveTo() : new Player[0];
        for (int hand = 0; hand < 2; hand++)
            if (hand < to.Length) SetHand(hand, to[hand], monsterData.GetEvolveCost(hand));
            else SetHand(hand, null, 0f);
        if (m_text != null) m_text.SetText(prefab != null ? prefab.name : string.Empty);
        if (m_containerWrath != null) m_containerWrath.SetActive(false);
        if (m_textBack != null) m_textBack.SetActive(true);
    }

    // Shows the evolution in a hand (none: the hand is hidden) with its cost.
    public void SetHand(int hand, Player evolveTo, float cost)
    {
        Hand h = hand == 0 ? m_handLeft : m_handRight;
        h.m_evolveTo = evolveTo != null ? evolveTo.gameObject : null;
        if (h.m_monster != null)
        {
            h.m_monster.gameObject.SetActive(evolveTo != null);
            if (evolveTo != null) SetMonsterSprite(h.m_monster, h.m_monsterAnim, evolveTo);
        }
        if (h.m_textCost != null) h.m_textCost.text = evolveTo != null ? cost.ToString() : string.Empty;
    }

    // Copies the monster's picture onto a menu sprite, playing its idle clip when the menu sprite animates.
    private void SetMonsterSprite(exSprite menuSprite, exSpriteAnimation menuAnim, Player monster)
    {
        exSprite src = monster != null ? monster.GetComponent<exSprite>() : null;
        if (menuSprite == null || src == null) return;
        menuSprite.atlas = src.atlas;
        menuSprite.index = src.index;
        exSpriteAnimation srcAnim = monster.GetComponent<exSpriteAnimation>();
        exSpriteAnimClip idle = srcAnim != null ? srcAnim.defaultAnimation : null;
        if (menuAnim != null && idle != null)
        {
            if (menuAnim.GetAnimation(idle.name) == null) menuAnim.AddAnimation(idle);
            menuAnim.Play(idle.name);
        }
    }

    public int GetSelectedItem()
    {
        return m_selectedItem;
    }

    // Left and right pick a hand; Accept (not the press that opened the page) evolves into it when the
    // player can pay, and the page shows the evolved monster.
    private void Update()
    {
        if (m_playerData == null) return;
        if (SystemInput.InputDown(eInput.Left, m_playerData.Id)) m_selectedItem = 0;
        else if (SystemInput.InputDown(eInput.Right, m_playerData.Id)) m_selectedItem = 1;
        else if (SystemInput.InputDown(eInput.Accept, m_playerData.Id) && Time.frameCount != m_shownFrame
            && m_monsterDataCurr != null && m_monsterDataCurr.Evolve(m_selectedItem))
            OnShow(m_playerData, m_monsterDataCurr);
    }

    // The evolve page: the current monster, a hand each side with its cost, the wrath box and texts.
    public static MenuEvolvePlayerEvolve Build(Transform parent)
    {
        GameObject root = SystemMenu.NewObject(parent, "Evolve");
        MenuEvolvePlayerEvolve page = root.AddComponent<MenuEvolvePlayerEvolve>();
        page.m_monsterCurr = SystemMenu.NewSprite(root.transform, "MonsterCurr", "AtlasMenuMain", 0, Vector3.zero);
        page.m_monsterCurrAnim = page.m_monsterCurr.gameObject.AddComponent<exSpriteAnimation>();
        foreach (int side in new[] { 0, 1 })
        {
            Hand h = side == 0 ? page.m_handLeft : page.m_handRight;
            string n = side == 0 ? "HandLeft" : "HandRight";
            GameObject hand = SystemMenu.NewObject(root.transform, n);
            hand.transform.localPosition = new Vector3(side == 0 ? -15f : 15f, -20f, 0f);
            h.m_monster = SystemMenu.NewSprite(hand.transform, "Monster", "AtlasMenuMain", 0, Vector3.zero);
            h.m_monsterAnim = h.m_monster.gameObject.AddComponent<exSpriteAnimation>();
            h.m_textCost = SystemMenu.NewTextMesh(hand.transform, "TextCost", null, "CrawlSmall", new Vector3(0f, -10f, 0f));
        }
        page.m_containerWrath = SystemMenu.NewObject(root.transform, "Wrath");
        page.m_textWrath = SystemMenu.NewTextMesh(page.m_containerWrath.transform, "Text", null, "CrawlSmall", Vector3.zero);
        page.m_textBack = SystemMenu.NewTextMesh(root.transform, "TextBack", "BACK", "CrawlSmall", new Vector3(0f, -40f, 0f)).gameObject;
        page.m_text = SystemMenu.NewText(root.transform, "Text", null, "CrawlMedium", new Vector3(0f, 30f, 0f));
        page.m_textFlavour = SystemMenu.NewText(root.transform, "TextFlavour", null, "CrawlTextBodyThin", new Vector3(0f, 22f, 0f));
        return page;
    }
}
