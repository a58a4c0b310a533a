/*
 * Keeps a static list of enabled instances. Fed heals each living one by Heal, shows the heal
 * indicator and feed flourish, and sends a wisp from 4 units above the feed point toward it.
 * Orchard.PodBurst calls Fed when a pod bursts near the hero.
 */
using System.Collections.Generic;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    public class MotherFeed : SylveneBehaviour
    {
        public const float Heal = 0.5f;
        public static exSpriteAnimClip FeedClip;
        private static readonly List<MotherFeed> s_live = new List<MotherFeed>();

        protected override void OnEnable()
        {
            base.OnEnable();
            // This check keeps an instance from being listed twice.
            if (!s_live.Contains(this))
            {
                s_live.Add(this);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            s_live.Remove(this);
        }

        public static void Fed(Vector2 at)
        {
            // Null or dead entries are skipped rather than removed, and one wisp is spawned for
            // each living instance.
            for (int i = s_live.Count - 1; i >= 0; i--)
            {
                MotherFeed m = s_live[i];
                if (m == null || !m.Alive)
                {
                    continue;
                }
                m.Monster.Heal(Heal);
                ModInd.Heal(m.gameObject);
                m.Flourish(FeedClip);
                GameObject w = SylveneFx.Wisp != null ? SystemPool.Spawn(SylveneFx.Wisp, at + new Vector2(0f, 4f)) : null;
                WispFx ws = w != null ? w.GetComponent<WispFx>() : null;
                if (ws != null)
                {
                    ws.Seek(m.transform);
                }
            }
        }
    }
}
