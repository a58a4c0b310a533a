/*
 * Gives a star-gathering monster its behaviour: Update polls every 0.2 s, claims nearby star
 * effects through Mine, bursts any beyond MaxStars and raises or restores the health's damage
 * resistance by reflection in SetVeil. SilConstellation collects the owned stars' positions,
 * spawning three around the hero when there are too few. It then hands their convex hull to the
 * Draw coroutine, which traces the edges, waits out the warning, scatters starfall, hits the hero
 * if they stand inside and bursts the stars. A Harmony postfix on Player.Awake attaches this and
 * two sibling brains by prefab name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

// The Astrarch: stars drift through and gather under it. At 3 and more the
// veil falls on it and its damage resistance goes up; past 5 the oldest burst.
// SilConstellation traces the stars' hull and drops a starfall inside it.

namespace CrawlFurther.Content.Secrets
{
    public class SilAstral : SilverBrain
    {
        /// <summary>
        /// Update bursts the oldest stars until at most this many remain; seven held stars lose the
        /// two oldest.
        /// </summary>
        public const int MaxStars = 5;
        /// <summary>
        /// Serves as both the minimum delay before the starfall and the upper bound of Lerp3's
        /// first weight.
        /// </summary>
        public const float Warn = 0.8f;
        // multiplier on the health's final damage resistance while the veil is up
        public const float VeilResist = 1.4285715f;

        /// <summary>
        /// Radius of the three spawned stars; the vertical part is scaled by 0.8, giving an ellipse
        /// 32 wide and 25.6 tall in radius.
        /// </summary>
        public const float Ring = 32f;
        /// <summary>
        /// Spacing of the link effects along an edge: a 40-unit edge gets round(40 / 5) = 8 of
        /// them.
        /// </summary>
        public const float Dot = 5f;

        /// <summary>
        /// Records whether the raised resistance is applied, so SetVeil acts only on a change and
        /// never stores the raised value as the base.
        /// </summary>
        private bool m_veil;
        private float m_base = 1f;
        private float m_check;

        void OnEnable()
        {
            m_veil = false;
            m_check = 0f;

            // The arrival effect is skipped in the first half second after a level loads.
            if (SilverFx.Arrival != null && Time.timeSinceLevelLoad > 0.5f)
                SystemPool.Spawn(SilverFx.Arrival, Feet);
        }

        void OnDisable()
        {
            SetVeil(false);
            StopAllCoroutines();
        }

        /// <summary>
        /// The stars this one owns, plus unowned ones within reach (claimed on
        /// the way), oldest first.
        /// </summary>
        List<SilStarFx> Mine()
        {
            List<SilStarFx> mine = new List<SilStarFx>();
            Vector2 me = transform.position;

            foreach (SilStarFx s in SilStarFx.All)
            {
                if (s == null || s.consumed || !s.isActiveAndEnabled)
                    continue;

                GameObject owner = s.Owner;

                if (owner != gameObject)
                {
                    // 48400 is 220 squared, so unowned stars closer than 220 units are taken;
                    // stars held by another object are never taken.
                    if (owner != null || ((Vector2)s.transform.position - me).sqrMagnitude >= 48400f)
                        continue;
                }

                s.Owner = gameObject;   // ours, or unclaimed in reach: ours now
                mine.Add(s);
            }

            // Ascending birth order puts the oldest at index 0, which Update bursts first.
            mine.Sort((a, b) => a.born.CompareTo(b.born));
            return mine;
        }

        void Update()
        {
            m_check -= Time.deltaTime;

            if (m_check > 0f)
                return;

            // Limits the star scan and veil check to once every 0.2 s.
            m_check = 0.2f;

            if (!Alive)
            {
                // A dead body drops the veil, so the resistance goes back to its base.
                SetVeil(false);
                return;
            }

            List<SilStarFx> mine = Mine();

            // past the limit the oldest burst
            while (mine.Count > MaxStars)
            {
                mine[0].Burst();
                mine.RemoveAt(0);
            }

            // With the count capped at five, the veil is up for three to five stars.
            SetVeil(mine.Count >= 3);
        }

        private void SetVeil(bool on)
        {
            if (on == m_veil || m_health == null)
                return;

            if (on)
            {
                m_base = R.Get<float>(m_health, "m_damageResistanceFinal");
                R.Set(m_health, "m_damageResistanceFinal", m_base * VeilResist);
            }
            else
            {
                // Restores only while the field still holds the raised value; e.g. base 0.7 was
                // raised to 1.0, and if another change moved it off 1.0, it is left alone.
                if (Mathf.Abs(R.Get<float>(m_health, "m_damageResistanceFinal")
                    - (m_base * VeilResist)) < 0.001f)
                    R.Set(m_health, "m_damageResistanceFinal", m_base);
            }

            m_veil = on;

            if (SilverFx.Veil != null)
                ModInd.Set(gameObject, SilverFx.Veil, on);
        }

        /// <summary>
        /// Traces the owned stars' hull and drops a starfall in it; with fewer
        /// than 3 stars, three new ones are first placed around the hero.
        /// </summary>
        public void SilConstellation()
        {
            if (!Alive || !gameObject.activeInHierarchy)
                return;

            GameObject hero = ModUtil.Hero();
            List<SilStarFx> stars = Mine();
            List<Vector2> pts = new List<Vector2>();

            foreach (SilStarFx s in stars)
                pts.Add(s.Pos);

            // Too few stars: three are placed 120° apart around the hero, each position passed
            // through ModUtil.SafePoint from the hero's centre.
            if (pts.Count < 3 && hero != null && SilverFx.Star != null)
            {
                Vector2 center = hero.transform.position;
                float seed = UnityEngine.Random.Range(0f, 120f);

                for (int k = 0; k < 3; k++)
                {
                    // A seed of 30 gives angles of 30°, 150° and 270°.
                    float a = (seed + (k * 120f)) * Mathf.Deg2Rad;
                    Vector2 spot = ModUtil.SafePoint(center, center
                        + new Vector2(Mathf.Cos(a), Mathf.Sin(a) * 0.8f) * Ring, 6f);

                    GameObject star = FxFactory.SpawnOwned(SilverFx.Star, spot, Own());
                    SilStarFx comp = star != null ? star.GetComponent<SilStarFx>() : null;

                    if (comp != null)
                    {
                        comp.Owner = gameObject;
                        stars.Add(comp);
                    }

                    // The spot is added even when no SilStarFx came back, so the hull still gets
                    // three points.
                    pts.Add(spot);
                }
            }

            // Still short when there is no hero or no star prefab; nothing is drawn.
            if (pts.Count < 3)
                return;

            // A constellation already in progress is cancelled before the new one starts.
            StopAllCoroutines();
            StartCoroutine(Draw(stars, Hull(pts)));
        }

        private IEnumerator<object> Draw(
            List<SilStarFx> stars, List<Vector2> hull)
        {
            DamageSource src = Own();

            // the hull, traced star to star
            if (SilverFx.Link != null)
            {
                for (int i = 0; i < hull.Count; i++)
                {
                    Vector2 a = hull[i];
                    Vector2 b = hull[(i + 1) % hull.Count];
                    // At least one effect per edge; lerping k / n stops short of b, which begins
                    // the next edge.
                    int n = Mathf.Max(1, Mathf.RoundToInt((b - a).magnitude / Dot));

                    for (int k = 0; k < n; k++)
                        SystemPool.Spawn(SilverFx.Link, Vector2.Lerp(a, b, (float)k / n));

                    yield return new WaitForSeconds(0.04f);
                }
            }

            // wait out the warning, then the starfall inside the hull
            float drawn = 0.04f * hull.Count;

            // For a four-edge hull, drawn is 0.16, so a further 0.64 s passes.
            if (drawn < Warn)
                yield return new WaitForSeconds(Warn - drawn);

            // If the owner died during the warning, there is no starfall and the stars are not
            // burst.
            if (!Alive)
                yield break;

            Vector2 c = Centroid(hull);
            float area = Mathf.Abs(Area(hull));
            // An area of 2000 gives 6 + 4 = 10 starfall points; the result is clamped to 6–14.
            int dots = Mathf.Clamp(6 + Mathf.RoundToInt(area / 500f), 6, 14);

            if (SilverFx.Starfall != null)
                for (int k = 0; k < dots; k++)
                    SystemPool.Spawn(SilverFx.Starfall, Lerp3(hull, c, k));

            yield return new WaitForSeconds(0.18f);

            GameObject hero = ModUtil.Hero();

            // the hit: the hero standing in it, with a little margin
            if (hero != null && Alive && SilverFx.StarHit != null
                && Inside(hull, hero.transform.position, 4f))
                FxFactory.SpawnOwned(
                    SilverFx.StarHit, hero.transform.position, src);

            // spent: the stars burst
            foreach (SilStarFx s in stars)
                if (s != null)
                    s.Burst();
        }

        // convex hull (monotone chain)
        static List<Vector2> Hull(List<Vector2> pts)
        {
            // Works on a copy, so the caller's list stays in its given order for the fallback.
            var p = new List<Vector2>(pts);
            p.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            var h = new List<Vector2>();

            // Pass 0 builds the lower chain left to right and pass 1 the upper chain right to
            // left; popping on Cross <= 0 drops collinear points and leaves the hull
            // counter-clockwise.
            for (int k = 0; k < 2; k++)
            {
                int start = h.Count;

                for (int i = 0; i < p.Count; i++)
                {
                    Vector2 cur = k == 0 ? p[i] : p[p.Count - 1 - i];

                    while (h.Count >= start + 2
                        && Cross(h[h.Count - 2], h[h.Count - 1], cur) <= 0f)
                        h.RemoveAt(h.Count - 1);

                    h.Add(cur);
                }

                // The last point of each chain begins the other chain, so it is dropped.
                h.RemoveAt(h.Count - 1);
            }

            // Collinear or repeated points leave fewer than three corners; the raw points are then
            // returned.
            return h.Count >= 3 ? h : pts;  // degenerate: the points as given
        }

        private static float Cross(Vector2 o, Vector2 a, Vector2 b)
        {
            // Positive when o, a, b turn counter-clockwise.
            return ((a.x - o.x) * (b.y - o.y)) - ((a.y - o.y) * (b.x - o.x));
        }

        /// <summary>
        /// Shoelace formula: positive for a counter-clockwise outline, so Draw takes the absolute
        /// value.
        /// </summary>
        private static float Area(List<Vector2> h)
        {
            float area = 0f;

            for (int i = 0; i < h.Count; i++)
            {
                Vector2 a = h[i];
                Vector2 b = h[(i + 1) % h.Count];
                area += (a.x * b.y) - (b.x * a.y);
            }

            return area * 0.5f;
        }

        /// <summary>
        /// A mean of the corners rather than an area centroid; for a convex hull it still lies
        /// inside.
        /// </summary>
        private static Vector2 Centroid(List<Vector2> h)
        {
            Vector2 sum = Vector2.zero;

            foreach (Vector2 p in h)
                sum += p;

            return sum / h.Count;
        }

        private static bool Inside(List<Vector2> h, Vector2 p, float margin)
        {
            for (int i = 0; i < h.Count; i++)
            {
                Vector2 a = h[i];
                Vector2 b = h[(i + 1) % h.Count];
                Vector2 side = b - a;
                float len = side.magnitude;

                // Zero-length edges would divide by zero and are skipped.
                if (len < 0.01f)
                    continue;

                // signed distance, negative means right of edge a-b: the hull
                // runs counter-clockwise, so past the margin on that side is
                // outside
                if (Cross(a, b, p) / len < -margin)
                    return false;
            }

            return true;
        }

        // a random point in the triangle of the centroid and corners i, i + 1
        private static Vector2 Lerp3(List<Vector2> h, Vector2 c, int i)
        {
            // Corners wrap, so fourteen dots over a four-corner hull cycle through the triangles.
            Vector2 a = h[i % h.Count];
            Vector2 b = h[(i + 1) % h.Count];
            float w1 = UnityEngine.Random.Range(0.15f, Warn);
            // w2 is capped at 1 - w1, so the weights never sum past 1 and the point stays inside
            // the triangle.
            float w2 = UnityEngine.Random.Range(0f, 1f - w1);

            return c + ((a - c) * w1) + ((b - c) * w2);
        }
    }

    // silver uniques get their brains on waking, by prefab name
    [HarmonyPatch(typeof(Player), "Awake")]
    internal static class Patch_SilverAwake
    {
        /// <summary>
        /// Runs after every Player.Awake; each component is added only if absent, so a repeated
        /// Awake adds no duplicates.
        /// </summary>
        private static void Postfix(Player __instance)
        {
            if (__instance == null)
                return;

            GameObject go = __instance.gameObject;

            // Bodies whose prefab name matches none of the cases are left unchanged.
            switch (ModUtil.PrefabName(go))
            {
                case "ModSilverMoonwarden":
                    if (go.GetComponent<SilMoonPhase>() == null)
                        go.AddComponent<SilMoonPhase>();
                    break;

                case "ModSilverCometStag":
                    if (go.GetComponent<SilCometRun>() == null)
                        go.AddComponent<SilCometRun>();
                    break;

                case "ModSilverAstrarch":
                    if (go.GetComponent<SilAstral>() == null)
                        go.AddComponent<SilAstral>();
                    break;
            }
        }
    }
}
