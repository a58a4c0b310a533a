// Stand-in for the game's MenuBoss: the boss intro scene: the boss's portrait and name, then the fight.
using System;
using UnityEngine;

public class MenuBoss : MonoBehaviour
{
    private exSpriteAnimation m_bossAnim;
    private GUIText m_textName;
    private float m_duration = 3f;
    private float m_time;

    private void Start()
    {
        m_time = 0f;
    }

    public void SetBoss(string name, exSpriteAnimClip clip)
    {
        if (m_textName != null) m_textName.SetText(name);
        if (m_bossAnim != null && clip != null)
        {
            if (m_bossAnim.GetAnimation(clip.name) == null) m_bossAnim.AddAnimation(clip);
            m_bossAnim.Play(clip.name);
        }
    }

    public bool GetFinished()
    {
        return m_time >= m_duration;
    }

    private void Update()
    {
        m_time += Time.unscaledDeltaTime;
        if (m_time >= m_duration) gameObject.SetActive(false);
    }

    // A boss fight's intro: a new scene of its own with the boss's picture and name, gone once played.
    // The scene is the game's own boss's of that scene name, its picture drawn from that boss's atlas. It takes
    // the place of an intro still showing from the last fight, as a scene loaded takes the last one's place.
    public static MenuBoss Show(Transform parent, Boss boss)
    {
        foreach (MenuBoss shown in FindObjectsOfType<MenuBoss>()) Destroy(shown.gameObject);
        MenuBoss intro = Build(parent);
        Boss own = (Singleton<Constants>.HasInstance() ? Array.Find(Constants.Get.m_bosses, b => b != null && b.GetSceneName() == boss.GetSceneName()) : null) ?? boss;
        exSprite picture = own.GetComponent<exSprite>();
        if (picture != null) intro.m_bossAnim.GetComponent<exSprite>().SetSprite(picture.atlas, picture.index, false);
        exSpriteAnimation anim = own.GetComponent<exSpriteAnimation>();
        intro.SetBoss(boss.GetDisplayName(), anim != null ? anim.defaultAnimation : null);
        if (own.GetSceneName() == "BossHydra") MenuBossHydraParts.Build(intro.transform, own); // the Hydra's scene has its heads
        intro.gameObject.SetActive(true);
        Destroy(intro.gameObject, intro.m_duration);
        return intro;
    }

    // The boss intro: the boss's animated picture and name.
    public static MenuBoss Build(Transform parent)
    {
        GameObject root = SystemMenu.NewObject(parent, "MenuBoss", false);
        MenuBoss boss = root.AddComponent<MenuBoss>();
        boss.m_bossAnim = SystemMenu.NewSprite(root.transform, "Boss", "AtlasMenuMain", 0, Vector3.zero).gameObject.AddComponent<exSpriteAnimation>();
        boss.m_textName = SystemMenu.NewText(root.transform, "TextName", null, "CrawlMedium", new Vector3(0f, -40f, 0f));
        return boss;
    }
}
