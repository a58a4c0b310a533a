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

    public void OnShow(PlayerData playerData, PlayerMonsterData monsterData)
    {
        m_playerData = playerData;
        m_monsterDataCurr = monsterData;
        m_selectedItem = 0;
        GameObject prefab = monsterData != null ? monsterData.GetPrefab() : null;
        Player monster = prefab != null ? prefab.GetComponent<Player>() : null;
        if (m_monsterCurr != null) SetMonsterSprite(m_monsterCurr, m_monsterCurrAnim, monster);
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

    private void Update()
    {
        if (m_playerData == null) return;
        if (SystemInput.InputDown(eInput.Left, m_playerData.Id)) m_selectedItem = 0;
        else if (SystemInput.InputDown(eInput.Right, m_playerData.Id)) m_selectedItem = 1;
    }
}
