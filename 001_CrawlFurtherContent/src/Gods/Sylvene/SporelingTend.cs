using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene;

/// <summary>
/// The Sower's tender: every pulse it speeds up the growth of each unripe seed
/// in range, so the hero has to deal with it before the pods ripen.
/// </summary>
public class SporelingTend : SylveneBehaviour {
    /// <summary>How far from the tender a seed is tended.</summary>
    public const float Range = 20f;

    /// <summary>Seconds between passes over the seed registry.</summary>
    public const float Pulse = 0.4f;

    private float m_next;

    protected override void OnEnable() { base.OnEnable(); m_next = 0f; }

    private void Update() {
        if (!Alive || Time.time < m_next) { return; }
        m_next = Time.time + Pulse;
        foreach (var seed in Registered<SeedFx>.All) {
            if (seed == null || seed.Ripe || !Near(seed.Pos, Me, Range)) { continue; }
            // Every pulse, which keeps the seed tended for a little past the last
            // pass and lets it lapse soon after the tender stops.
            seed.Tend(0.5f);
            if (SylveneFx.TendMote != null) { SystemPool.Spawn(SylveneFx.TendMote, (Vector3)seed.Pos); }
        }
    }
}
