// Stand-in for the game's MenuItemImage: a menu item shown as a picture (its animation clip).
using UnityEngine;

public class MenuItemImage : MenuTextMenuItem
{
    private exSpriteAnimation m_image;
    private AudioCue m_soundOnSelect;
    private AudioCue m_soundOnAction;
    private exSpriteAnimClip m_anim;

    public void SetAnim(exSpriteAnimClip anim)
    {
        m_anim = anim;
        if (m_image == null) m_image = GetComponentInChildren<exSpriteAnimation>(true);
        if (m_image == null || anim == null) return;
        if (m_image.GetAnimation(anim.name) == null) m_image.AddAnimation(anim);
        m_image.Play(anim.name);
    }

    public exSpriteAnimClip GetAnim()
    {
        return m_anim;
    }

    public override void SetSelected(bool selected)
    {
        if (selected && !m_selected && m_soundOnSelect != null) m_soundOnSelect.Play();
        base.SetSelected(selected);
    }

    public override void OnAction()
    {
        if (m_enabled && m_soundOnAction != null) m_soundOnAction.Play();
        base.OnAction();
    }

    // An image item prefab: its picture animates.
    public static MenuItemImage BuildPrefab(Transform parent, string name)
    {
        MenuItemImage item = SystemMenu.NewObject(parent, name).AddComponent<MenuItemImage>();
        item.m_image = SystemMenu.NewSprite(item.transform, "Image", "AtlasMenuMain", 0, Vector3.zero).gameObject.AddComponent<exSpriteAnimation>();
        return item;
    }
}
