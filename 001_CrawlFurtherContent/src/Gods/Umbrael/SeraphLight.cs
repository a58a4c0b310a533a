/*
 * Keeps a static list of enabled lights. Nearest picks the closest one in range that passes a
 * filter. Thread draws a light strand from above the seraph to a site.
 */
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael
{
    public class SeraphLight : UmbraelBehaviour
    {
        private static readonly List<SeraphLight> s_all = new List<SeraphLight>();
        protected override void OnEnable()
        {
            base.OnEnable();
            // The Contains check keeps a re-enabled light from being listed twice.
            if (!s_all.Contains(this)) s_all.Add(this);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            s_all.Remove(this);
        }

        public static SeraphLight Nearest(Vector2 p, float range, System.Predicate<SeraphLight> ok)
        {
            SeraphLight found = null;
            // Starting at range squared admits only lights strictly inside range. If none qualify,
            // null is returned.
            float best = range * range;
            foreach (SeraphLight s in s_all)
            {
                if (s == null || !ok(s)) continue;
                float d = ((Vector2)s.transform.position - p).sqrMagnitude;
                if (d < best) { best = d; found = s; }
            }
            return found;
        }

        public void Thread(Vector2 site)
        {
            if (UmbraelFx.LightThread == null) return;
            // The strand runs from 20 above the seraph to 6 above the site.
            UmbraelFx.Span(SystemPool.Spawn(UmbraelFx.LightThread, Me), Me + new Vector2(0f, 20f), site + new Vector2(0f, 6f));
        }
    }
}
