using System.Collections;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene;

/// <summary>
/// Queen Drone's pulse. Each period her stance blurs as a warning, then a ring
/// spreads out from her, and a hero caught on its edge is dazed.
/// </summary>
public class QueenDrone : SylveneBehaviour {
    public const float Period = 2.5f;
    public const float Warn = 0.3f;
    public const float Radius = 50f;
    public const float Roll = 0.42f;
    public const float Start = 8f; // The ring begins past arm's reach.

    /// <summary>Her blurred stance, shown while the ring is about to go out.</summary>
    public static exSpriteAnimClip BlurIdle;
    public static exSpriteAnimClip BlurRun;

    private float m_clock; private bool m_warned;

    protected override void OnEnable() {
        base.OnEnable(); m_clock = 0; m_warned = false;
    }

    private void Update() {
        if (!Alive) { return; }
        m_clock += Time.deltaTime;
        if (!m_warned && m_clock >= Period - Warn) { m_warned = true; SetStance(BlurIdle, BlurRun); }
        if (m_clock < Period) { return; }
        m_clock = 0; m_warned = false; SetStance(null, null);
        StartCoroutine(Ring());
    }

    /// <summary>
    /// The ring grows from Start to Radius over Roll seconds; a hero on its edge
    /// is dazed once.
    /// </summary>
    private IEnumerator Ring() {
        var c = Me;
        if (SylveneFx.DroneRing != null) { SystemPool.Spawn(SylveneFx.DroneRing, (Vector3)c); }
        bool caught = false; float t = 0f;
        while (t < Roll && !caught) {
            t += Time.deltaTime;
            float r = Mathf.Lerp(Start, Radius, t / Roll);
            var hero = Util.ModUtil.Hero();
            if (hero != null) {
                Vector2 d = (Vector2)hero.transform.position - c;
                // Flattened: the arena is wider than it is tall.
                float dist = Mathf.Sqrt(d.x * d.x + 4 * d.y * d.y);
                if (dist > Start && Mathf.Abs(dist - r) < 6f) {
                    caught = true;
                    var player = hero.GetComponent<Player>();
                    if (player != null && ModStatus.Daze != null) { player.AddStatus(ModStatus.Daze, Own, "syldrone"); }
                }
            }
            yield return null;
        }
    }
}
