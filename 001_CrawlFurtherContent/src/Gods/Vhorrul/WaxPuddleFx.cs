using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Vhorrul;

/// A pool of molten wax. Monster wax heals the monsters near it; a puddle that is
/// part of a drawn line carries a burn along that line once it is ignited.
public class WaxPuddleFx : Registered<WaxPuddleFx>
{
    /// How fast the burn runs along a drawn line.
    public const float LineSpeed = 200f;

    public float radius = 11;
    /// Set by whoever spawned it. The hero's own wax must not heal monsters.
    public bool heroOwned;
    /// True when this puddle belongs to a drawn line.
    public bool line;
    /// Which drawn line this belongs to. -1 until it is stamped.
    int m_lineId = -1;
    /// Seconds until the burn reaches this one; -1 while nothing is on its way.
    float m_igniteIn = -1;
    bool m_ignited;
    UnityEngine.GameObject m_owner;
    DamageSource m_igniteBy;
    static readonly Dictionary<GameObject, int> s_lineOf = new();

    protected override void OnEnable()
    {
        base.OnEnable();
        m_ignited = false; heroOwned = false; m_owner = null; m_lineId = -1; m_igniteIn = -1; m_igniteBy = null;
    }
    static readonly Predicate<WaxPuddleFx> s_monsterWax = w => !w.heroOwned;
    /// Is there monster wax close to this point?
    public static bool HealsAt(Vector2 p) => Nearest(p, 10, s_monsterWax) != null;

    /// A new line has begun for this owner.
    public static void NewLine(GameObject owner)
    {
        int n;
        s_lineOf.TryGetValue(owner, out n);
        s_lineOf[owner] = n + 1;
    }

    void Update()
    {
        if (line && m_lineId < 0)
        {
            // Owner and line are read from the source that spawned this puddle.
            var src = FxFactory.SourceOf(gameObject);
            m_owner = src?.m_sourceOwner;
            int id = 0;
            if (m_owner != null) s_lineOf.TryGetValue(m_owner, out id);
            m_lineId = id;
        }
        if (m_igniteIn < 0) return;
        m_igniteIn -= Time.deltaTime;
        if (m_igniteIn <= 0) { m_igniteIn = -1; Ignite(m_igniteBy); }
    }

    public void Ignite(DamageSource by)
    {
        if (m_ignited || VhorrulFx.BurningPool == null) return;
        m_ignited = true;
        var src = FxFactory.SourceOf(gameObject) ?? by;
        if (line && m_lineId >= 0)
        {
            // Hand the burn to every puddle of the same line, timed by its distance.
            foreach (var w in All)
            {
                if (w == null || w == this || !w.line || w.m_ignited || w.m_owner != m_owner || w.m_lineId != m_lineId) continue;
                float t = (w.Pos - Pos).magnitude / LineSpeed;
                if (w.m_igniteIn < 0 || t < w.m_igniteIn) { w.m_igniteIn = t; w.m_igniteBy = src; }
            }
            FxFactory.SpawnOwned(VhorrulFx.LineFlare ?? VhorrulFx.BurningPool, Pos, src);
        }
        else FxFactory.SpawnOwned(VhorrulFx.BurningPool, Pos, src);
        All.Remove(this);
        SystemPool.Despawn(gameObject);
    }
}
