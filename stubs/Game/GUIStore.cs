// Stand-in for the game's GUIStore: the shop popup: the item's picture, name, description and cost.
using UnityEngine;

public class GUIStore : MonoBehaviour
{
    private exSpriteAnimation m_portrait;
    private GUIText m_textName;
    private GUIText m_textDescription;
    private TextMesh m_textCost;
    private IPurchasable m_purchasable;

    public void Show(IPurchasable purchasable)
    {
        m_purchasable = purchasable;
        gameObject.SetActive(true);
        if (purchasable == null) return;
        exSpriteAnimClip clip = purchasable.GetPurchasableAnim();
        if (m_portrait != null && clip != null)
        {
            if (m_portrait.GetAnimation(clip.name) == null) m_portrait.AddAnimation(clip);
            m_portrait.Play(clip.name);
        }
        if (m_textName != null) m_textName.SetText(purchasable.GetDisplayName());
        if (m_textDescription != null) m_textDescription.SetText(purchasable.GetDescription());
        if (m_textCost != null) m_textCost.text = purchasable.GetCost().ToString();
    }

    public void Hide()
    {
        m_purchasable = null;
        gameObject.SetActive(false);
    }

    public IPurchasable GetPurchasable()
    {
        return m_purchasable;
    }

    public static GUIStore Build(Transform parent)
    {
        GameObject root = SystemMenu.NewObject(parent, "Store");
        GUIStore store = root.AddComponent<GUIStore>();
        store.m_portrait = SystemMenu.NewSprite(root.transform, "Portrait", "AtlasMenuMain", 0, Vector3.zero).gameObject.AddComponent<exSpriteAnimation>();
        store.m_textName = SystemMenu.NewText(root.transform, "TextName", null, "CrawlMedium", new Vector3(0f, 14f, 0f));
        store.m_textCost = SystemMenu.NewTextMesh(root.transform, "TextCost", null, "CrawlSmall", new Vector3(0f, -10f, 0f));
        return store;
    }
}
