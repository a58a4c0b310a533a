/*
 * Makes this creature gather larvae into a ball held in front of it and throw the ball at the
 * knight. While it holds a ball and is not attacking, Update despawns each living larva within
 * PickUp of the ball point, up to MaxBrood, and restages its clips to show the brood count.
 * ModZhkRelease throws the ball prefab matching the brood, then sets m_ballAt Regrow seconds ahead
 * and switches to the empty clips. When that time arrives, Update restores the staged clips.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    /// <summary>Gathers nearby larvae into a ball in front of it and heaves the ball at the
    /// knight; a new ball is ready after a pause.</summary>
    public class SunScarabFossil : ZhkBehaviour
    {
        public static exSpriteAnimClip[] Idles;
        public static exSpriteAnimClip[] Runs;
        public static exSpriteAnimClip IdleEmpty;
        public static exSpriteAnimClip RunEmpty;
        public const int MaxBrood = 3;
        /// <summary>Seconds before a new ball is ready after a throw.</summary>
        public const float Regrow = 3f;
        public const float PickUp = 8f;
        public const float BallAhead = 25f;
        public const float BallY = 8f;

        private int m_brood;
        /// <summary>
        /// Time.time when the next ball is ready; 0 means the ball is already held and its clips
        /// restored.
        /// </summary>
        private float m_ballAt;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_brood = 0;
            m_ballAt = 0f;
            Stage(Idles, Runs, 0);
        }

        private bool HasBall { get { return Time.time >= m_ballAt; } }

        private Vector2 Ball { get { return Me + new Vector2(BallAhead * Side, BallY); } }

        private void Update()
        {
            if (!Alive)
            {
                return;
            }
            if (!HasBall)
            {
                return;
            }
            // A value above 0 means a regrow has just finished: a throw at 10 s sets 13, and at 13
            // s this resets it to 0 and restores the brood stage clips once.
            if (m_ballAt > 0f)
            {
                m_ballAt = 0f;
                Stage(Idles, Runs, m_brood);
            }
            if (m_brood >= MaxBrood || InAttack)
            {
                return;
            }
            foreach (ZhkBrain b in Registered<ZhkBrain>.Snapshot())
            {
                if (b == null || !b.Alive || !b.IsLarva)
                {
                    continue;
                }
                // Larvae are picked up only within 8 units of the ball point, which is 25 toward
                // the facing side and 8 up.
                if ((b.Pos - Ball).sqrMagnitude > PickUp * PickUp)
                {
                    continue;
                }
                b.gameObject.SendMessage("MsgDespawn", SendMessageOptions.DontRequireReceiver);
                m_brood++;
                Stage(Idles, Runs, m_brood);
                // The loop stops once the brood reaches 3, so any further larvae in range are left
                // alone.
                if (m_brood >= MaxBrood)
                {
                    break;
                }
            }
        }

        /// <summary>Throws the ball toward the knight and starts regrowing it.</summary>
        public void ModZhkRelease()
        {
            if (!Alive || !HasBall)
            {
                return;
            }
            int n = Mathf.Clamp(m_brood, 0, MaxBrood);
            // FossilBall is indexed by the brood count, 0 to 3, so an empty ball has its own
            // prefab at index 0.
            GameObject bomb = ZhekraFx.FossilBall[n];
            if (bomb != null)
            {
                // The ball is aimed from the ball point to 8 above the knight, the same height it
                // is held at.
                FxFactory.SpawnOwned(bomb, Ball, Own, AngleTo(Ball, HeroPos + new Vector2(0f, BallY)));
            }
            m_brood = 0;
            m_ballAt = Time.time + Regrow;
            SetStance(IdleEmpty, RunEmpty);
        }
    }
}
