// Stand-in for the game's Deity: a god a monster player worships: its texts, portrait, starting
// monsters, modifiers, hero stat points and loadout.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Deity
{
    private string m_name;
    private string m_text;
    private string m_textFlavour;
    private string m_winText;
    private exSpriteAnimClip m_portrait;
    private GameObject[] m_startingMonsters = new GameObject[0];
    private bool m_isTrial;
    private bool m_neverChooseRandomly;
    private PlayerModifier[] m_modifiers = new PlayerModifier[0];
    private List<HeroStatModifier> m_heroStatModifiers = new List<HeroStatModifier>();
    private int m_gold;
    private Weapon m_startingWeapon;
    private Powerup[] m_startingPowerups = new Powerup[0];
    private AudioCue m_soundSelected;
    private exSpriteAnimClip m_winHeroAnimation;
    private bool m_useLargeFodder;
    private bool m_weaponsForbidden;
    private bool m_spellsForbidden;
    private bool m_artifactsForbidden;
    private bool m_potionsForbidden;

    public Deity()
    {
    }

    public Deity(string name, string text, string textFlavour, GameObject[] startingMonsters)
    {
        m_name = name;
        m_text = text;
        m_textFlavour = textFlavour;
        m_startingMonsters = startingMonsters ?? new GameObject[0];
    }

    public string GetName() { return m_name; }
    public string GetText() { return m_text; }
    public string GetTextFlavour() { return m_textFlavour; }
    public string GetWinText() { return m_winText; }
    public exSpriteAnimClip GetPortraitAnim() { return m_portrait; }
    public GameObject[] GetStartingMonsters() { return m_startingMonsters; }
    public bool GetIsTrial() { return m_isTrial; }
    public bool GetNeverChooseRandomly() { return m_neverChooseRandomly; }
    public PlayerModifier[] GetModifiers() { return m_modifiers; }
    public List<HeroStatModifier> GetHeroStatModifiers() { return m_heroStatModifiers; }
    public int GetGold() { return m_gold; }
    public Weapon GetStartingWeapon() { return m_startingWeapon; }
    public Powerup[] GetStartingPowerups() { return m_startingPowerups; }
    public AudioCue GetSoundSelected() { return m_soundSelected; }
    public exSpriteAnimClip GetWinHeroAnimation() { return m_winHeroAnimation; }
    public bool GetUseLargeFodder() { return m_useLargeFodder; }
    public bool GetWeaponsForbidden() { return m_weaponsForbidden; }
    public bool GetSpellsForbidden() { return m_spellsForbidden; }
    public bool GetArtifactsForbidden() { return m_artifactsForbidden; }
    public bool GetPotionsForbidden() { return m_potionsForbidden; }
}
