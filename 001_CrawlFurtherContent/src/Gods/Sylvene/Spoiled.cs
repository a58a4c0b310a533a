using System;
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene;

/// <summary>
/// Spoiled, put on the hero by a blooming pod. While it is on, the active time of
/// every poison status on the hero is wound back in whole tick steps, banked at
/// half the rate time passes, so poison keeps ticking for longer.
/// </summary>
public class Spoiled : MonoBehaviour {
    private const float Grace = 0.15f;
    private float m_until;
    private readonly Dictionary<ActiveStatus, float> m_banked = new Dictionary<ActiveStatus, float>();
    private Player m_player;

    public static void Mark(GameObject hero) {
        if (hero == null) { return; }
        var s = hero.GetComponent<Spoiled>() ?? hero.AddComponent<Spoiled>();
        // The badge stays lit from the first tick of the exposure to the last.
        if (s.m_until < Time.time && SylveneFx.SpoiledInd != null) {
            ModInd.Set(hero, SylveneFx.SpoiledInd, true, 0.3f);
        }
        // Refreshed each tick the hero stands in the pod, so it lapses a beat after
        // the last one.
        s.m_until = Time.time + Grace;
        s.enabled = true;
    }

    private void Awake() { m_player = GetComponent<Player>(); }

    private void Update() {
        if (Time.time > m_until) {
            m_banked.Clear();
            enabled = false;
            return;
        }
        if (SylveneFx.SpoiledInd != null) {
            ModInd.Set(gameObject, SylveneFx.SpoiledInd, true, 0.3f);
        }

        PlayerStatusManager statuses = m_player != null ? m_player.GetStatusManager() : null;
        var all = statuses != null ? R.Get<List<ActiveStatus>>(statuses, "m_statuses") : null;
        if (all == null) { return; }
        foreach (var s in all) {
            if (s == null || s.m_data == null || s.m_data.name.IndexOf("Poison", StringComparison.Ordinal) < 0) { continue; }
            float rate = s.m_data.m_damageRate > 0.05f ? s.m_data.m_damageRate : 0.5f;
            // Banks whole tick steps and keeps the remainder, so the amount wound
            // back is the same at every tick rate.
            float bank;
            m_banked.TryGetValue(s, out bank);
            bank += Time.deltaTime * 0.5f;
            while (bank >= rate) {
                s.m_timeActive -= rate;
                bank -= rate;
            }

            m_banked[s] = bank;
        }
    }
}
