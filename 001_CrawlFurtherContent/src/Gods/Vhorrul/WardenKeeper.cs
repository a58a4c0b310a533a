using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Vhorrul;

/// The Warden-Keeper: the boss fight.
///
/// While it lives it keeps the ground around it, and it can stoke: it picks the
/// floor fire within its range that lies nearest the hero and rings over it.
/// Where there is no such fire, it lights a new one in front of itself.
public class WardenKeeper : VhorrulBehaviour
{
    public const float KeepRange = 60;
    /// How far from the boss a floor fire may be and still be stoked.
    public const float StokeRange = 60;
    /// Seconds between the rings.
    public const float RingEvery = 0.5f;

    static readonly List<WardenKeeper> s_live = new();
    protected override void OnEnable() { base.OnEnable(); if (!s_live.Contains(this)) s_live.Add(this); }
    protected override void OnDisable() { s_live.Remove(this); base.OnDisable(); }

    /// Is this point within the keeping range of a living Warden-Keeper?
    public static bool Keeps(Vector2 p)
    {
        foreach (var b in s_live)
            if (b != null && b.Alive && ((Vector2)b.transform.position - p).sqrMagnitude <= KeepRange * KeepRange) return true;
        return false;
    }

    /// A fire that is bound to the floor: a burning pool, a pyre, a line flare or a coil flame.
    static bool IsFloorFire(IgniterFx f)
    {
        var n = f.gameObject.name;
        return n.StartsWith("ModBurningPool") || n.StartsWith("ModVhPyre")
            || n.StartsWith("ModVhLineFlare") || n.StartsWith("ModVhCoilFlame");
    }

    /// The Stoke. Picks the lit floor fire within range that is nearest the hero,
    /// lights a pyre ahead of itself if there is none, and rings over the spot.
    public void VhStoke()
    {
        if (!Alive) return;
        var hero = HeroPos;
        var me = Me;
        IgniterFx best = null; var bd = float.MaxValue;
        foreach (var f in Registered<IgniterFx>.All)
            if (f != null && f.isActiveAndEnabled && IsFloorFire(f)
                && (f.Pos - me).sqrMagnitude <= StokeRange * StokeRange
                && (f.Pos - hero).sqrMagnitude < bd) { bd = (f.Pos - hero).sqrMagnitude; best = f; }
        var at = best != null ? best.Pos : me + Face * 10f;
        if (best == null && VhorrulFx.Pyre != null) FxFactory.SpawnOwned(VhorrulFx.Pyre, at, Own);
        StartCoroutine(Rings(at));
    }

    IEnumerator Rings(Vector2 at)
    {
        var src = Own;
        foreach (var g in VhorrulFx.StokeRing)
        {
            if (g != null) FxFactory.SpawnOwned(g, at, src);
            yield return new WaitForSeconds(RingEvery);
        }
    }
}
