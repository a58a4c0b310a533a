using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Weapons
{
public class WeaponRuntime : MonoBehaviour
{
    public int leechHits;             // Leech: beads drifted, every Nth mends
    public int bellSlams;
    public int reapStacks;            // Reaper
    public int guardHits;
    public float guardUntil;          // when the guard breaks
    public float runTime;             // Lance: seconds of running
    public float idleTime;             // Lance: seconds of no meaningful run, so it drops in a beat
    public float grudgeTime;          // Grudgestone: when the wielder last took a hit
    public GameObject grudge;         // Grudgestone target
    public GameObject guardFx;
    GameObject m_grudgeShown;
    public ValueModifierStack guardMod;   // modifier at raise time, for the block
    public readonly List<GameObject> stars = new List<GameObject>();   // Caltrop field: last ≤3 thrown
    PlayerMovement m_move;            // the wielder's move component, cached on first Update
    GameObject m_readyFx;            // present while a charge is banked
    int m_reapShown;                 // Stacks drawn for Reaper (0 = none)

    static StatusOverlayDef[] s_reapInd;
    static StatusOverlayDef s_grudgeInd;

    static void BuildInd()
    {
        if (s_reapInd != null) return;
        s_reapInd = new StatusOverlayDef[WpnReapFx.MaxStacks];
        for (int i = 0; i < s_reapInd.Length; i++) s_reapInd[i] = ModStatus.Indicator(
            "ModIndWpnReap" + (i + 1), "FxWpnReaperStacks", "Stacks" + (i + 1), 0f, OverlayAt.Above, false);
        s_grudgeInd = ModStatus.Indicator(
            "ModIndWpnGrudge", "FxWpnGrudgestone", "Grudge", -6f, OverlayAt.Above, false);
    }

    /// Moves the grudge glyph to `on` (null = off the target that no longer counts).
    void BrandGrudge(GameObject on)
    {
        BuildInd();
        if (m_grudgeShown == on) return;
        if (m_grudgeShown != null) ModInd.Set(m_grudgeShown, s_grudgeInd, false);
        m_grudgeShown = on;
        if (on != null) ModInd.Set(on, s_grudgeInd, true);
    }

    /// The id of the mod weapon this hero is holding, read off the held weapon's
    /// name; null when this is not the hero or the weapon is not one of ours.
    public string HeldId()
    {
        PlayerData pd = SystemPlayers.GetHeroPlayerData();
        if (pd == null || pd.GameObject != gameObject || pd.GameData == null) return null;
        WeaponData wd = pd.GameData.GetWeaponData();
        Weapon w = wd != null ? wd.m_weapon : null;
        string name = w != null ? w.gameObject.name : null;
        if (name == null || !name.StartsWith("ModWeapon", System.StringComparison.Ordinal)) return null;
        return name.Substring(9);
    }

    /// We only exist to augment the hero; never get added to a monster just because
    /// it picked up one of our weapon cards.
    public static void EnsureOnHero(Component c)
    {
        GameObject hero = ModUtil.Hero();
        if (hero == null || c == null || (c.gameObject != hero && !c.transform.IsChildOf(hero.transform))) return;
        if (hero.GetComponent<WeaponRuntime>() == null) hero.AddComponent<WeaponRuntime>();
    }

    /// Reconciles the per-frame indicators against what is held: the reaper stack
    /// readout, the lance charge bloom and the grudge glyph.
    void UpdateIndicators()
    {
        string wpn = HeldId();

        // Reaper's leash readout. 0 = drawn for no other weapon.
        int rs = wpn == "Reaper" ? Mathf.Clamp(reapStacks, 0, WpnReapFx.MaxStacks) : 0;
        if (rs != m_reapShown || rs > 0) { BuildInd(); ModInd.Count(gameObject, s_reapInd, rs); m_reapShown = rs; }

        // Lance bloom: attached while a charge is banked, let go once it is spent.
        bool charged = wpn == "Lance" && runTime >= WpnChargeFx.RunNeeded;
        if (charged && WeaponFx.LanceReady != null && !WpnFollowFx.Follows(m_readyFx, gameObject))
            m_readyFx = WpnFollowFx.Attach(WeaponFx.LanceReady, gameObject, new Vector2(0f, 1f));
        else if (!charged && m_readyFx != null) { WpnFollowFx.Drop(m_readyFx, gameObject); m_readyFx = null; }


        // The glyph names the last thing that hit the wielder. It reads live state, so it
        // must clear when the weapon does - otherwise it outlives the marked target.
        if (m_grudgeShown != null && wpn != "Grudgestone") BrandGrudge(null);

    }

    void Update()
    {
        if (m_move == null) m_move = GetComponent<PlayerMovement>();
        if (m_move != null)
        {
            // A run is held motion: at least 60% of top speed.
            if (m_move.GetVelocity().magnitude >= m_move.GetSpeedMax() * 0.6f) { runTime += Time.deltaTime; idleTime = 0f; }
            else if ((idleTime += Time.deltaTime) > WpnChargeFx.Grace) runTime = 0f;   // hold through a hop or a skid
        }

        if (guardFx != null && (Time.time > guardUntil || !guardFx.activeInHierarchy))
        {
            if (guardFx.activeInHierarchy) SystemPool.Despawn(guardFx);
            guardFx = null;
        }
        if (grudge != null && ((Time.time - grudgeTime > WpnGrudgeFx.Window) || !WpnUtil.Alive(grudge))) ClearGrudge();

        UpdateIndicators();
    }

    // ---------------------------------------------------------------- guard

    public bool GuardUp { get { return Time.time <= guardUntil; } }

    /// Raises the guard for five seconds and shows its ring.
    public void RaiseGuard(ValueModifierStack mod)
    {
        guardUntil = Time.time + WpnGuardFx.Duration;
        guardMod = mod;
        guardFx = WpnFollowFx.Refresh(guardFx, WeaponFx.GuardRing, gameObject, new Vector2(0f, 8f));
    }

    /// Consumes the guard and strikes the attacker back, with the damage scaled by
    /// the modifier the guard was raised with.
    public void Block(GameObject attacker)
    {
        guardUntil = 0f;
        if (guardFx != null && guardFx.activeInHierarchy) SystemPool.Despawn(guardFx);
        guardFx = null;
        WpnUtil.Spawn(WeaponFx.GuardBlock, (Vector2)transform.position + new Vector2(0f, 8f), null, 0f);
        if (attacker == null) return;
        Vector2 back = ((Vector2)attacker.transform.position - (Vector2)transform.position).normalized;
        WpnUtil.Hit(attacker, WpnUtil.Scaled(guardMod, WpnGuardFx.Bash), back, 1.6f, null);
    }

    /// Taking a hit clears the reaper stacks and makes the attacker the grudge target.
    public void OnHurt(GameObject attacker)
    {
        reapStacks = 0;
        if (attacker == null || attacker == gameObject || attacker.GetComponent<Player>() == null) return;
        if (grudge != attacker) { ClearGrudge(); grudge = attacker; }
        // Only the weapon named for it makes the grudge visible; the glyph and
        // the counter read the same pair, so a stale `grudge` cannot draw them.
        if (HeldId() == "Grudgestone") BrandGrudge(attacker);
        grudgeTime = Time.time;
    }

    /// A stale target's glyph has to come off before the target goes - `grudge` is
    /// replaced when another attacker lands, and `BrandGrudge` keeps the OLD one.
    void ClearGrudge() { BrandGrudge(null); grudge = null; }

    /// True when the lance's charge is banked; the charge is spent either way.
    public bool ConsumeCharge()
    {
        bool charged = runTime >= WpnChargeFx.RunNeeded;
        runTime = 0f;
        return charged;
    }

    /// Keeps at most three caltrops down at once, evicting the oldest. Returns the
    /// new caltrop's index in `stars` after removing any dead or collected ones.
    public int AddStar(GameObject star)
    {
        stars.RemoveAll(x => x == null || !x.activeInHierarchy);
        while (stars.Count >= WpnOrbitFx.Max)
        {
            GameObject old = stars[0];
            stars.RemoveAt(0);
            if (old != null && old.activeInHierarchy) SystemPool.Despawn(old);
        }
        stars.Add(star);
        return stars.Count - 1;
    }

    public static WeaponRuntime On(GameObject hero)
    {
        if (hero == null) return null;
        return hero.GetComponent<WeaponRuntime>() ?? hero.AddComponent<WeaponRuntime>();
    }

    /// Runs `a` after `t` seconds; an exception from it is logged.
    public void Later(float t, System.Action a) { StartCoroutine(Run(t, a)); }
    IEnumerator Run(float t, System.Action a) { yield return new WaitForSeconds(t); try { a(); } catch (System.Exception e) { Plugin.Log.LogError("Weapon delayed action: " + e); } }
}
}
