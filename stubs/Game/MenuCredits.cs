// Stand-in for the game's MenuCredits: the credits, scrolling up from the bottom; Back leaves.
using UnityEngine;

public class MenuCredits : MonoBehaviour
{
    private GameObject m_scrollContainer;
    private float m_scrollSpeed = 4f;
    private Vector3 m_start;

    private void OnEnable()
    {
        if (m_scrollContainer == null) return;
        m_start = m_scrollContainer.transform.localPosition;
    }

    private void OnDisable()
    {
        if (m_scrollContainer != null) m_scrollContainer.transform.localPosition = m_start;
    }

    private void Update()
    {
        if (m_scrollContainer != null) m_scrollContainer.transform.localPosition += new Vector3(0f, m_scrollSpeed * Time.unscaledDeltaTime, 0f);
        if (SystemInput.InputDown(eInput.Back) && Singleton<SystemMenu>.HasInstance()) SystemMenu.Instance.OpenMenu("MenuMain");
    }

    // The credits: lines and the game's logo sprites in a scrolling container.
    public static MenuCredits Build(Transform parent)
    {
        GameObject root = SystemMenu.NewObject(parent, "MenuCredits", false);
        MenuCredits credits = root.AddComponent<MenuCredits>();
        credits.m_scrollContainer = SystemMenu.NewObject(root.transform, "Scroll");
        SystemMenu.NewText(credits.m_scrollContainer.transform, "Text", "CREDITS", "CrawlMedium", Vector3.zero);
        SystemMenu.NewSprite(credits.m_scrollContainer.transform, "Logo", "AtlasMenuMain", 347, new Vector3(0f, -20f, 0f));
        return credits;
    }
}
