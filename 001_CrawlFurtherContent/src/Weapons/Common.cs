/*
 * Helpers that weapon effects share, plus a component that slides a victim to a point. WpnUtil
 * reads and writes private game fields by reflection, tests whether things are alive, finds the
 * nearest live monster, spawns owned effects and deals damage credited to the hero. The hero
 * DamageSource built here is what Hit uses, so every hit through it counts as the hero's.
 * WpnDragged eases its object toward a target each frame, then runs a callback once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Weapons
{
/// Shared helpers the weapon effects build on.
public static class WpnUtil {
    /// <summary>
    /// AccessTools returns null when a field is not found, and the setters then do nothing.
    /// </summary>
    static readonly System.Reflection.FieldInfo s_damage = AccessTools.Field(typeof(DamageEffect), "m_damage");
    static readonly System.Reflection.FieldInfo s_knock = AccessTools.Field(typeof(DamageEffect), "m_knockbackMultiplier");
    public static void SetDamage(DamageEffect d, float v) { if (d == null || s_damage == null) return; s_damage.SetValue(d, v); }
    public static void SetKnock(DamageEffect d, float v) { if (d == null || s_knock == null) return; s_knock.SetValue(d, v); }

    /// <summary>
    /// Returns false for a null or inactive object, or one without a Health component.
    /// </summary>
    public static bool Alive(GameObject go) {
        if (go == null || !go.activeInHierarchy) return false;
        Health h = go.GetComponent<Health>();
        return h != null && h.IsAlive();
    }

    /// Degrees for a vector.
    public static float Angle(Vector2 d) { return Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg; }

    static readonly System.Reflection.FieldInfo s_ghost =
        AccessTools.Field(typeof(Player), "m_isGhost");
    static readonly System.Reflection.FieldInfo s_isHero =
        AccessTools.Field(typeof(Player), "m_isHero");

    /// Modifier of whatever projectile we are running inside.
    public static ValueModifierStack Mod(GameObject fx) {
        // Goes through the source FxFactory tracks for this effect; null when there is no effect
        // or no source.
        DamageSource src = fx != null ? FxFactory.SourceOf(fx) : null;
        return src != null ? src.m_damageMod : null;
    }

    /// Applies a modifier stack to `v`; returns `v` unchanged when there is none.
    public static float Scaled(ValueModifierStack mod, float v) {
        return mod != null ? mod.Modify(v) : v; }

    /// Forward of an effect: its original rotation when it is an Effect, otherwise
    /// its rotation flipped by the sign of localScale.x.
    public static Vector2 Facing(Transform t) {
        Effect e = t.GetComponent<Effect>();
        // A localScale.x of exactly zero counts as flipped, so it faces left.
        return e != null ? (Vector2)(e.GetOriginalRotation() * Vector3.right) : (Vector2)(t.rotation * (t.localScale.x > 0f ? Vector3.right : Vector3.left));
    }

    /// <summary>
    /// Builds a new source each call, owned by the hero's player object; null when there is no hero
    /// data or its object is gone.
    /// </summary>
    public static DamageSource HeroSource(GameObject source = null) {
        PlayerData pd = SystemPlayers.GetHeroPlayerData();
        if (pd == null || pd.GameObject == null) return null;
        return new DamageSource(source, pd.GameObject, pd, -1, -1, null, false);
    }

    public static GameObject Nearest(Vector2 from, float range, ICollection<GameObject> exclude) {
        GameObject hero = ModUtil.Hero();
        GameObject best = null;
        // bd starts as the range squared, and a candidate must be strictly closer than the best so
        // far. For example, range 10 gives 100; a monster at distance 6 (36) becomes best, then
        // one at 8 (64) is skipped. A range of 0 finds nothing.
        float bd = range * range;
        // Scans every Player in the scene on each call.
        Player[] ps = UnityEngine.Object.FindObjectsOfType<Player>();
        for (int i = 0; i < ps.Length; i++) {
            Player pl = ps[i];
            if (!LiveMonster(pl, hero)) continue;
            GameObject go = pl.gameObject;
            if (exclude != null && exclude.Contains(go)) continue;
            Vector2 d = (Vector2)go.transform.position - from;
            if (d.sqrMagnitude >= bd) continue;
            bd = d.sqrMagnitude;
            best = go;
        }
        return best;
    }

    public static GameObject Spawn(GameObject tmpl, Vector2 pos, DamageSource src = null, float angle = 0f) {
        return tmpl == null ? null : FxFactory.SpawnOwned(tmpl, pos, src, angle);
    }

    /// A box fx between two points: scale its x by the gap, keep its height.
    public static void Span(GameObject tmpl, Vector2 a, Vector2 b, float artLength) {
        // Spawned with no source, then rotated toward b. The x scale is the gap over artLength, at
        // least 0.1; a gap of 30 with artLength 10 gives scale 3.
        GameObject go = Spawn(tmpl, a, null, 0f);
        if (go == null) return;
        Vector2 d = b - a;
        go.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
        go.transform.localScale = new Vector3(Mathf.Max(0.1f, d.magnitude / artLength), 1f, 1f);
    }

    public static bool LiveMonster(Player p, GameObject hero) {
        if (p == null || !p.gameObject.activeInHierarchy || p.gameObject == hero) return false;
        // If either private field was not found, that check is skipped.
        if (s_isHero != null && (bool)s_isHero.GetValue(p)) return false;
        if (s_ghost != null && (bool)s_ghost.GetValue(p)) return false;
        Health h = p.GetComponent<Health>();
        return h != null && h.IsAlive();
    }

    /// <summary>
    /// Fails for a non-positive amount, no Health, no hero, a dead victim, or a victim CanDamage
    /// refuses; otherwise returns Health.Damage's result.
    /// </summary>
    public static bool Hit(GameObject victim, float amount, Vector2 dir, float knock, Status status = null) {
        if (victim == null || amount <= 0f) return false;
        Health h = victim.GetComponent<Health>();
        DamageSource src = HeroSource(null);
        if (h == null || src == null || !h.IsAlive() || !h.CanDamage(src, false)) return false;
        DamageInfo info = new DamageInfo(amount, knock, 0f, dir, src);
        info.m_victim = victim;
        info.m_status = status;
        return h.Damage(info, false);
    }
}

/// Glides a victim to a point with an ease-out, then runs an optional callback.
public class WpnDragged : MonoBehaviour {
    Vector2 m_from; Vector2 m_to;
    float m_t, m_dur;
    System.Action m_done;
    /// <summary>
    /// Starts over from the current position, so a second call mid-drag replaces the target and
    /// drops the old callback unrun. The duration is at least 0.05 s.
    /// </summary>
    public void Begin(Vector2 to, float dur, System.Action done = null) {
        m_from = transform.position; m_to = to;
        m_t = 0f; m_dur = Mathf.Max(0.05f, dur); m_done = done;
        enabled = true;
    }
    void Update() {
        m_t += Time.deltaTime;
        float s = Mathf.Clamp01(m_t / m_dur);
        // Ease-out 1-(1-s)², so halfway in time is 75% of the way.
        s = 1f - (1f - s) * (1f - s);
        ModUtil.Teleport(gameObject, Vector2.Lerp(m_from, m_to, s));
        if (m_t >= m_dur) {
            // The callback is cleared and the component disabled before the call, so a callback
            // that calls Begin again stays armed. Its exceptions are logged, not thrown.
            System.Action a = m_done; m_done = null;
            enabled = false;
            if (a != null) { try { a(); } catch (Exception e) { Plugin.Log.LogError("Drag done: " + e); } }
        }
    }
    /// <summary>
    /// A victim that is deactivated mid-drag never runs its callback.
    /// </summary>
    void OnDisable() { m_done = null; enabled = false; }
    public static void Drag(GameObject victim, Vector2 to, float dur, System.Action done = null) {
        if (victim == null) return;
        (victim.GetComponent<WpnDragged>() ?? victim.AddComponent<WpnDragged>()).Begin(to, dur, done);
    }
}
} // namespace CrawlFurther.Content.Weapons
