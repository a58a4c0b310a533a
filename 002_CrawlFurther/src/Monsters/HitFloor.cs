/*
 * Grows the box colliders of the player's modded strikes to per-tier minimum sizes. Apply walks
 * the player's damage effects and keeps those whose names start with "Mod" and that IsStrike
 * accepts. It boxes each one once and, from tier 2 up, calls Raise. Raise remembers each strike's
 * first measured size and the largest size it has applied, so strikes never shrink across calls
 * and the art cap is always based on the original size.
 */
using System.Collections.Generic;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    // Size floor for the player's modded strikes: at tier 2 and up each strike's box
    // collider is raised to a per-tier minimum, capped by its art when the strike is visible.
    public static class HitFloor
    {
        /// <summary>
        /// Minimum world sizes indexed by tiers 0 to 3; tiers 0 and 1 are zero, so they never raise
        /// anything. Body applies to layer 13 and Ground to layer 19.
        /// </summary>
        public static readonly Vector2[] Body = { Vector2.zero, Vector2.zero, new Vector2(24f, 18f), new Vector2(30f, 22f) };
        /// <summary>
        /// Replaces the Body height for long, thin strikes that are at least twice as wide as they
        /// are tall.
        /// </summary>
        public static readonly float[] Thrust = { 0f, 0f, 14f, 16f };
        public static readonly Vector2[] Ground = { Vector2.zero, Vector2.zero, new Vector2(44f, 18f), new Vector2(56f, 24f) };

        /// <summary>
        /// A visible strike may grow at most 15 percent past its authored size, so a 20 by 10 box
        /// caps at 23 by 11.5.
        /// </summary>
        public const float ArtGrowth = 1.15f;

        private const int LayerDamage = 13;
        private const int LayerDamageBase = 19;

        /// <summary>
        /// The largest size applied to each strike, so a lower tier later can never shrink it.
        /// </summary>
        private static readonly Dictionary<GameObject, Vector2> s_done = new Dictionary<GameObject, Vector2>();
        private static readonly HashSet<GameObject> s_boxed = new HashSet<GameObject>();

        /// <summary>
        /// Each strike's world size as first measured, before any raise.
        /// </summary>
        private static readonly Dictionary<GameObject, Vector2> s_authored = new Dictionary<GameObject, Vector2>();

        public static void Apply(Player p, int tier)
        {
            List<DamageEffectData> hits = Kit.Effects(p);
            if (hits == null) return;
            int n = 0;
            foreach (DamageEffectData e in hits)
            {
                GameObject t = e == null ? null : e.m_object;
                if (t == null || !t.name.StartsWith("Mod") || !IsStrike(t)) continue;
                if (s_boxed.Add(t)) Strike.Boxify(t);
                if (tier >= 2 && Raise(t, tier)) n++;
            }
            if (n > 0)
                FurtherCore.Log.LogInfo(
                    p.gameObject.name + ": " + n + " strikes raised to the tier " + tier + " size");
        }

        public static bool IsStrike(GameObject t)
        {
            DamageEffect de = t.GetComponent<DamageEffect>();
            // Strikes are one-shot and stationary, so a positive damage rate or any enabled mover
            // rules an object out.
            if (de == null || R.Get<float>(de, "m_damageRate") > 0f) return false;
            foreach (ParticleMotion pm in t.GetComponents<ParticleMotion>())
                if (pm.enabled) return false;
            return t.layer == LayerDamage || t.layer == LayerDamageBase;
        }

        private static bool Visible(GameObject t)
        {
            foreach (Renderer r in t.GetComponentsInChildren<Renderer>(true))
            {
                if (!r.enabled) continue;
                exSprite es = r.GetComponent<exSprite>();
                if (es == null || es.enabled) return true;
            }
            return false;
        }

        private static bool Raise(GameObject t, int tier)
        {
            BoxCollider[] bs = t.GetComponents<BoxCollider>();
            // Only strikes with exactly one box are raised.
            if (bs.Length != 1) return false;
            BoxCollider b = bs[0];
            Vector3 ls = t.transform.localScale;
            // World size is the local box size times the absolute scale, with the scale floored at
            // 0.01 so the divisions below never divide by zero.
            float wx = Mathf.Max(0.01f, Mathf.Abs(ls.x)), wy = Mathf.Max(0.01f, Mathf.Abs(ls.y));
            float curW = b.size.x * wx, curH = b.size.y * wy;
            Vector2 authored;
            if (!s_authored.TryGetValue(t, out authored)) { authored = new Vector2(curW, curH); s_authored[t] = authored; }
            bool ground = t.layer == LayerDamageBase;
            Vector2 band = ground ? Ground[Mathf.Clamp(tier, 0, 3)] : Body[Mathf.Clamp(tier, 0, 3)];
            if (!ground && authored.x >= authored.y * 2f) band.y = Thrust[Mathf.Clamp(tier, 0, 3)];
            if (Visible(t)) band = Vector2.Min(band, authored * ArtGrowth);
            Vector2 prev;
            if (s_done.TryGetValue(t, out prev)) band = Vector2.Max(band, prev);
            // For example, a visible Body strike at tier 2 authored at 10 by 8 has its band (24,
            // 18) capped to (11.5, 9.2), which becomes its new size.
            float nw = Mathf.Max(curW, band.x), nh = Mathf.Max(curH, band.y);
            s_done[t] = new Vector2(nw, nh);
            if (nw <= curW + 0.01f && nh <= curH + 0.01f) return false;
            // ground strikes grow in place; others shift forward by a quarter of the added width
            float fwd = ground ? 0f : (nw - curW) * 0.25f / wx;
            // fwd is divided by wx to convert back to local units. Depth is raised to at least 230
            // local units.
            b.size = new Vector3(nw / wx, nh / wy, Mathf.Max(b.size.z, Strike.BoxDepth));
            b.center = new Vector3(b.center.x + fwd, b.center.y, b.center.z);
            return true;
        }
    }
}
