/*
 * Lets this creature feed nearby larvae and turn each one into a grubling spawner. After a rest,
 * Update picks the nearest living larva within Radius and starts the Feed coroutine, which makes
 * the larva glow and streams beads toward it for FeedTime seconds. If the feed completes, the
 * larva is despawned and the spawner and a resin pop appear in its place. Done ends every feed,
 * early or not, resetting the flag and the rest timer. A static list of enabled instances lets
 * Near answer whether any living mother is close to a point.
 */
using System.Collections;
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public class MotherJelly : ZhkBehaviour
    {
        public const float Radius = 100f;
        public const float FeedTime = 3f;
        public const float Rest = 2.5f;

        /// <summary>
        /// Shared by all instances: added on enable, removed on disable, and read by Near.
        /// </summary>
        private static readonly List<MotherJelly> s_all = new List<MotherJelly>();
        private float m_next;
        private bool m_feeding;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_next = Time.time + Rest;
            m_feeding = false;
            // The Contains check stops a double enable from registering the same instance twice.
            if (!s_all.Contains(this))
            {
                s_all.Add(this);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            s_all.Remove(this);
            m_feeding = false;
        }

        /// <summary>Whether a living mother waits within <paramref name="r"/> of a point.</summary>
        public static bool Near(UnityEngine.Vector2 at, float r)
        {
            for (int i = 0; i < s_all.Count; i++)
            {
                MotherJelly m = s_all[i];
                if (m != null && m.Alive && ((UnityEngine.Vector2)m.transform.position - at).sqrMagnitude <= r * r)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The bead stream's start point: 14 units toward the Side the creature faces, times Side,
        /// and 26 up.
        /// </summary>
        private Vector2 Mouth { get { return Me + new Vector2(14f * Side, 26f); } }

        private void Update()
        {
            if (!Alive || m_feeding || Time.time < m_next)
            {
                return;
            }
            ZhkBrain best = null;
            // Starting the best distance at Radius squared (10000) means only larvae closer than
            // 100 are considered.
            float bestSq = Radius * Radius;
            foreach (ZhkBrain b in Registered<ZhkBrain>.Snapshot())
            {
                if (b == null || !b.Alive || !b.IsLarva)
                {
                    continue;
                }
                float d = (b.Pos - Me).sqrMagnitude;
                if (d < bestSq)
                {
                    bestSq = d;
                    best = b;
                }
            }
            if (best == null)
            {
                // With no larva in reach, the search is retried after 0.5 s rather than after the
                // full Rest.
                m_next = Time.time + 0.5f;
                return;
            }
            StartCoroutine(Feed(best));
        }

        private IEnumerator Feed(ZhkBrain larva)
        {
            m_feeding = true;
            ModInd.Set(larva.gameObject, ZhekraFx.JellyGlow, true, FeedTime);
            float beads = 0f;
            for (float t = 0f; t < FeedTime; t += Time.deltaTime)
            {
                // The feed is abandoned if the mother dies or the larva is gone, dead, or more
                // than about 122 away (15000 squared).
                if (!Alive || larva == null || !larva.Alive || (larva.Pos - Me).sqrMagnitude > 15000f)
                {
                    Done(larva);
                    yield break;
                }
                beads -= Time.deltaTime;
                if (beads <= 0f && ZhekraFx.JellyBead != null)
                {
                    // One bead every 0.07 s; (t * 3) % 1 sweeps the spawn point from mouth to
                    // larva three times a second, so at t = 0.5 it sits halfway.
                    beads = 0.07f;
                    SystemPool.Spawn(ZhekraFx.JellyBead, (Vector3)Vector2.Lerp(Mouth, larva.Pos + new Vector2(0f, 3f), (t * 3f) % 1f));
                }
                yield return null;
            }
            if (larva == null || !larva.Alive)
            {
                Done(larva);
                yield break;
            }
            // The position is saved before despawning, because the spawner and resin pop must
            // appear where the larva was.
            Vector2 at = larva.Pos;
            Done(larva);
            larva.SendMessage("MsgDespawn", SendMessageOptions.DontRequireReceiver);
            if (ZhekraFx.GrublingSpawner != null)
            {
                FxFactory.SpawnOwned(ZhekraFx.GrublingSpawner, at, Own);
            }
            if (ZhekraFx.ResinPop != null)
            {
                SystemPool.Spawn(ZhekraFx.ResinPop, (Vector3)at);
            }
        }

        private void Done(ZhkBrain larva)
        {
            m_feeding = false;
            m_next = Time.time + Rest;
            if (larva != null)
            {
                ModInd.Set(larva.gameObject, ZhekraFx.JellyGlow, false, 0f);
            }
        }
    }
}
