using System.Collections;
using System.Collections.Generic;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    /// <summary>The hook hauler: a hooked bone pile comes in along the rope, hurting the hero on the way, and is consumed.</summary>
    public class SpinehookReel : OssBehaviour
    {
        public const float ReelSpeed = 200f;
        public const float HitDamage = 1.2f;
        public const float HitRange = 8f;

        private readonly List<GameObject> m_rope = new List<GameObject>();
        private BonePileFx m_pile;

        protected override void OnDisable()
        {
            base.OnDisable();
            Release();
        }

        private void Release()
        {
            OssFloor.Clear(m_rope, 0);

            if (m_pile != null) m_pile.Locked = false;

            m_pile = null;
        }

        private Vector2 Hand
        {
            get { return Me + new Vector2(Side * 16f, 16f); }
        }

        /// <summary>Reel the hooked pile in.</summary>
        public void Reel(BonePileFx pile)
        {
            if (!Alive || pile == null || m_pile != null) return;

            m_pile = pile;
            pile.Locked = true; // others leave it be while it's hooked

            StartCoroutine(Haul());
        }

        private IEnumerator Haul()
        {
            bool hit = false;
            float t = 0f;

            while (m_pile != null && m_pile.isActiveAndEnabled && Alive && t < 2f)
            {
                t += Time.deltaTime;

                Vector2 pivot = m_pile.Pos;
                Vector2 to = Me - pivot;
                float d = to.magnitude;

                if (d < 10f) // home: the pile is consumed
                {
                    BonePileFx keep = m_pile;
                    m_pile = null;
                    OssFloor.Clear(m_rope, 0); // the reel lets go before the pile is eaten
                    keep.Consume();

                    Monster.AddPlate(Mathf.Max(1, Monster.Traits.maxPlates)); // plates worth the traits' full count

                    yield break;
                }

                Vector2 next = pivot + to / d * Mathf.Min(d, ReelSpeed * Time.deltaTime);

                m_pile.transform.position = new Vector3(next.x, next.y, m_pile.transform.position.z);

                OssFloor.Line(m_rope, OssivarFx.RopeSeg, Hand, next + new Vector2(0f, 2f), 10);

                if (!hit && Hero != null && ((Vector2) Hero.transform.position - next).sqrMagnitude < HitRange * HitRange)
                {
                    hit = true;

                    HurtHero(HitDamage, 0.8f, null);
                }

                yield return null;
            }

            Release(); // cut off: the pile's still there on the ground
        }
    }
}
