/*
 * Three weapon-effect components that react to the MsgSetSpawner and MsgOnAttackContact methods.
 * WpnDiceFx rolls when spawned, rescales the effect's damage and spawns the die and jackpot
 * effects. WpnWaveFx drags light living Players along a direction it fixes once. It slams those
 * stopped by a wall after the drag ends. WpnLeechFx counts hits on the hero's WeaponRuntime and
 * sends a bead back, healing on every fifth hit.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Weapons
{
/// Rolls a die per swing: a 1 weakens the hit, a 6 doubles it and adds a jackpot
/// strike. The roll is shown above the wielder.
public class WpnDiceFx : MonoBehaviour
{
    public int roll;
    public float baseDamage = 1f;

    void MsgSetSpawner(DamageSource s)
    {
        // The integer Range excludes its upper bound, so this rolls 1 to 6.
        roll = UnityEngine.Random.Range(1, 7);
        // With baseDamage 1 the damage is 0.4 on a 1, 2 on a 6 and 1 otherwise.
        float mult = roll == 1 ? 0.4f : roll == 6 ? 2f : 1f;
        WpnUtil.SetDamage(GetComponent<DamageEffect>(), baseDamage * mult);
        GameObject owner = s != null ? s.m_sourceOwnerPlayer : null;
        Vector2 at = owner != null ? (Vector2)owner.transform.position : (Vector2)transform.position;
        // Indexes by roll-1, so WeaponFx.Dice needs six entries. Shown 24 units above the owner,
        // or above the effect when there is no owner.
        WpnUtil.Spawn(WeaponFx.Dice[roll - 1], at + new Vector2(0f, 24f), null, 0f);
        if (roll == 6 && WeaponFx.Jackpot != null)
            WpnUtil.Spawn(WeaponFx.Jackpot, (Vector2)transform.position + (Vector2)(transform.rotation * Vector3.right) * 10f, s, 0f);
        RollReadout r = GetComponent<RollReadout>() ?? gameObject.AddComponent<RollReadout>();
        r.roll = roll;
        r.max = 6;
        r.fromSource = false;
        r.besideHit = false;
    }
}

/// Carries light victims along the wave's facing; one that is stopped short by a
/// wall takes a slam and is dazed, once per wave.
public class WpnWaveFx : MonoBehaviour
{
    public const float Carry = 24f;
    public const float SlamDamage = 0.9f;

    Vector2 m_dir;
    bool m_init;
    DamageSource m_src;
    /// <summary>
    /// Victims already slammed by this wave; cleared on reuse so a pooled wave can slam again.
    /// </summary>
    readonly HashSet<GameObject> m_slammed = new HashSet<GameObject>();

    public void Reset()
    {
        m_slammed.Clear();
        m_init = false;
        m_src = null;
    }

    void MsgSetSpawner(DamageSource s)
    {
        Reset();
        m_src = s;
    }

    void Update()
    {
        // The direction is fixed at the first Update or contact; later rotation is ignored.
        if (!m_init) { m_dir = WpnUtil.Facing(transform).normalized; m_init = true; }
    }

    void MsgOnAttackContact(DamageInfo d)
    {
        if (d == null || d.m_victim == null) return;
        if (!m_init) { m_dir = WpnUtil.Facing(transform).normalized; m_init = true; }
        GameObject v = d.m_victim;
        Health h = v.GetComponent<Health>();
        // Only living Players with max health of 30 or less are carried.
        if (h == null || !h.IsAlive() || v.GetComponent<Player>() == null || h.GetHealthMax() > 30f) return;
        Vector2 from = v.transform.position;
        Vector2 want = from + m_dir * Carry;
        Vector2 to = ModUtil.SafePoint(from, want, 5f);
        // A wall counts when SafePoint stops more than 2 units short. For example, wanting 24
        // ahead but getting 20 gives 16 > 4.
        bool wall = (want - to).sqrMagnitude > 4f;
        Vector2 dir = m_dir;
        // The modifier is read now, so the slam scales with the spawn's modifier even after the
        // drag.
        ValueModifierStack mod = m_src != null ? m_src.m_damageMod : null;
        // The slam runs after the 0.25 s drag, at most once per victim per wave.
        WpnDragged.Drag(v, to, 0.25f, () =>
        {
            if (!wall || m_slammed.Contains(v)) return;
            m_slammed.Add(v);
            float amount = WpnUtil.Scaled(mod, SlamDamage);
            WpnUtil.Spawn(WeaponFx.Splash, (Vector2)v.transform.position + dir * 4f, null, 0f);
            WpnUtil.Hit(v, amount, dir, 0.3f, FxFactory.GetStatus("StatusDizzy"));
        });
    }
}

/// Each hit drifts a bead from the victim back to the wielder; every fifth one mends.
public class WpnLeechFx : MonoBehaviour
{
    public const int Every = 5;
    public const float Heal = 0.25f;

    void MsgOnAttackContact(DamageInfo d)
    {
        if (d == null || d.m_victim == null || d.m_source == null) return;
        GameObject hero = d.m_source.m_sourceOwnerPlayer;
        // On adds the component when it is missing, so this is null only without a hero.
        WeaponRuntime rt = WeaponRuntime.On(hero);
        if (rt == null) return;
        // Pre-increment, so counts 5, 10, 15 heal. The count lives on the hero, so it carries
        // across swings.
        bool heals = ++rt.leechHits % Every == 0;
        GameObject bead = WpnUtil.Spawn(WeaponFx.Bead, (Vector2)d.m_victim.transform.position + new Vector2(0f, 6f), null, 0f);
        WpnBeadFx b = bead != null ? bead.GetComponent<WpnBeadFx>() : null;
        // With a bead, the heal waits for it to arrive; without one, it happens at once.
        if (b != null)
        {
            b.target = hero.transform;
            b.heals = heals;
            return;
        }
        if (heals) WpnBeadFx.Mend(hero);
    }
}
} // namespace CrawlFurther.Content.Weapons
