using System.Collections;
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// The Spire's relay and its answer.
    ///
    /// Short: a bolt from the post nearest the hero, or from the spire's crown if there is none.
    /// Long: after a spell the spire holds its rooted stance and answers three times: the posts
    /// nearest the hero light up and each fires one answering bolt a beat later.
    ///
    /// The posts come from a short search around the hero rather than a list.
    /// </summary>
    public class SpireRemote : KaurnBehaviour
    {
        public const float Reach = 100f;
        public const float Warn = 0.3f;
        public const float AnswerTime = 3f;
        public const float Crown = 34f;
        public const int MaxAnswer = 4;
        public const int Answers = 3;

        public static exSpriteAnimClip RootedClip;

        private KrnNode m_from;

        private Vector2 CrownPos { get { return Me + new Vector2(0f, Crown); } }

        private static bool Post(KrnNode n)
        {
            return n.kind == KrnNode.Kind.Rod
                || n.kind == KrnNode.Kind.Stud || n.kind == KrnNode.Kind.Wisp;
        }

        private List<KrnNode> RodsNearHero(int max)
        {
            Vector2 hc = HeroPos + new Vector2(0f, 8f);
            var near = new List<KrnNode>();
            foreach (var n in Registered<KrnNode>.Snapshot())
            {
                if (n == null || !n.gameObject.activeInHierarchy || !Post(n)) continue;
                if ((n.Top - hc).sqrMagnitude > Reach * Reach) continue;
                if (!ModUtil.Clear(n.Top, hc)) continue;
                near.Add(n);
            }
            near.Sort((x, y) => (x.Top - hc).sqrMagnitude.CompareTo((y.Top - hc).sqrMagnitude));
            if (near.Count > max) near.RemoveRange(max, near.Count - max);
            return near;
        }

        private void Glow(KrnNode n)
        {
            if (KaurnFx.RodGlow == null) return;
            if (n != null) SystemPool.Spawn(KaurnFx.RodGlow, n.transform.position);
            else if (KaurnFx.RelayFlash != null) SystemPool.Spawn(KaurnFx.RelayFlash, (Vector3)CrownPos);
        }

        private void Fire(KrnNode n, GameObject bolt)
        {
            if (bolt == null) return;
            Vector2 from = n != null && n.gameObject.activeInHierarchy ? n.Top : CrownPos;
            if (KaurnFx.RelayFlash != null) SystemPool.Spawn(KaurnFx.RelayFlash, (Vector3)from);
            FxFactory.SpawnOwned(bolt, from, Own, KaurnFx.Angle(from, HeroPos + new Vector2(0f, 8f)));
        }

        // ---------------------------------------------------------------- signals

        public void KrnRemoteAim()
        {
            var near = RodsNearHero(1);
            m_from = near.Count > 0 ? near[0] : null;
            Glow(m_from);
        }

        public void KrnRemoteFire() { Fire(m_from, KaurnFx.Relay); m_from = null; }

        /// <summary>The three-second attention after a spell.</summary>
        public void KrnAnswer()
        {
            StopAllCoroutines();
            StartCoroutine(Answer());
        }

        private IEnumerator Answer()
        {
            Hold(RootedClip, AnswerTime);
            for (int k = 0; k < Answers && Alive; k++)
            {
                var near = RodsNearHero(MaxAnswer);
                if (near.Count == 0) Glow(null);
                else foreach (var n in near) Glow(n);
                yield return new WaitForSeconds(Warn);
                if (!Alive) yield break;
                if (near.Count == 0) Fire(null, KaurnFx.RelayAnswer);
                else foreach (var n in near) Fire(n, KaurnFx.RelayAnswer);
                yield return new WaitForSeconds(0.7f);
            }
        }
    }
}
