// Stand-in for the game's WeaponData: the weapon a hero holds and its rolled combo.
using System;
using UnityEngine;

[Serializable]
public class WeaponData
{
    public Weapon m_weapon;
    public Combo m_combo;

    public void Init(Weapon weapon)
    {
        m_weapon = weapon;
        m_combo = weapon != null && weapon.m_combos != null && weapon.m_combos.Count > 0 ? weapon.m_combos[0] : null;
    }

    // random: roll a random combo when the named one is not found.
    public void Init(Weapon weapon, string combo, bool random)
    {
        Init(weapon);
        if (weapon != null && weapon.m_combos != null)
        {
            bool found = false;
            foreach (Combo c in weapon.m_combos) if (c != null && c.m_name == combo) { m_combo = c; found = true; }
            if (!found && random && weapon.m_combos.Count > 0) m_combo = weapon.m_combos[UnityEngine.Random.Range(0, weapon.m_combos.Count)];
        }
    }

    public float GetBaseCost()
    {
        if (m_weapon == null) return 0f;
        return m_weapon.m_cost * (m_combo != null ? m_combo.m_costMultiplier : 1f);
    }

    public string GetDisplayName()
    {
        if (m_weapon == null) return string.Empty;
        return m_combo != null && !string.IsNullOrEmpty(m_combo.m_name) ? m_combo.m_name + " " + m_weapon.m_weaponName : m_weapon.m_weaponName;
    }
}
