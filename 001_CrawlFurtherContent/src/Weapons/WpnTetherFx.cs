using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Weapons
{
// The big swing hauls a small thing directly TOWARD the wielder - a yank, not a
// tether. A short-lived link shows the chain; the drag moves the victim.
public class WpnTetherFx : MonoBehaviour
{
    public const float StopDistance = 13f;
    public const float MaxPull = 110f;

    void MsgOnAttackContact(DamageInfo d)
    {
        if (d == null || d.m_victim == null || d.m_source == null) return;
        GameObject hero = d.m_source.m_sourceOwnerPlayer;
        GameObject v = d.m_victim;
        Health h = v.GetComponent<Health>();
        if (hero == null || h == null || !h.IsAlive() || v.GetComponent<Player>() == null) return;
        if (h.GetHealthMax() > 30f) return;                // light things only
        Vector2 h0 = hero.transform.position, t0 = v.transform.position;
        Vector2 delta = t0 - h0; float dist = delta.magnitude;
        if (dist <= StopDistance + 2f || dist > 150f) return;
        Vector2 dest = h0 + delta / dist * StopDistance;
        dest = ModUtil.SafePoint(t0, dest, 4f);
        WpnDragged.Drag(v, dest, 0.22f, null);
        int n = Mathf.Clamp(Mathf.RoundToInt(dist / 9f), 2, 12);
        for (int i = 1; i < n; i++) WpnUtil.Spawn(WeaponFx.ChainLink, Vector2.Lerp(h0 + new Vector2(0f, 8f), t0 + new Vector2(0f, 6f), i / (float)n), null, 0f);
    }
}
}
