/*
 * Doubles the knockback the hero deals through KnockScale, and bounces the monster back toward the
 * hero when it rolls fast into a wall. Update requires the monster to be alive, not already
 * bouncing, past its cooldown, in the ROLL state, moving at 30 or more, and blocked just ahead.
 * Rebound then cancels knockback, plays the squash clip and puffs spores at the wall. After 0.16 s
 * it pushes the monster toward the hero at BounceSpeed for BounceTime, carrying a PuffWall hit
 * object along with it.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    public class PuffballRebound : SylveneBehaviour
    {
        public const float Knock = 2f;
        public const float BounceSpeed = 260f;
        public const float BounceTime = 0.25f;
        public const float Cooldown = 1f;
        public static exSpriteAnimClip SquashClip;
        private float m_ready;
        private bool m_bouncing;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_ready = 0f;
            m_bouncing = false;
        }

        public override float KnockScale(DamageInfo d) { return Knock; }

        private void Update()
        {
            if (!Alive || m_bouncing || Time.time < m_ready || Body == null
                || Body.GetState() != Player.ePlayerState.ROLL)
            {
                return;
            }
            Vector2 vel = Move != null ? Move.GetVelocity() : Vector2.zero;
            // Speeds below 30 are ignored, compared squared against 900.
            if (vel.sqrMagnitude < 30f * 30f)
            {
                return;
            }
            // flush against the wall, or it would bounce every roll she meets in empty air
            if (ModUtil.Clear(Me + new Vector2(0f, 6f), Me + new Vector2(0f, 6f) + vel.normalized * 9f))
            {
                // The probe runs 9 units along the velocity from 6 units above Me, and a clear
                // path means there is no wall to bounce from.
                return;
            }
            StartCoroutine(Rebound(vel.normalized));
        }

        private System.Collections.IEnumerator Rebound(Vector2 into)
        {
            m_bouncing = true;
            // The cooldown is counted from the bounce's start, so the next bounce can begin 1 s
            // later, after this one's 0.16 s wind-up and 0.25 s push.
            m_ready = Time.time + Cooldown;
            if (Move != null)
            {
                Move.AnimCancelKnockback();
            }
            if (SquashClip != null && Anim != null)
            {
                Ensure(SquashClip);
                Anim.Play(SquashClip.name);
            }
            if (SylveneFx.SporePuff != null)
            {
                FxFactory.SpawnOwned(SylveneFx.SporePuff, Me + into * 6f + new Vector2(0f, 6f), Own, AngleTo(Me, Me - into));
            }
            yield return new WaitForSeconds(0.16f);
            // Dying during the wind-up drops the bounce but still clears m_bouncing so the state
            // is not left stuck.
            if (!Alive)
            {
                m_bouncing = false;
                yield break;
            }
            // If the hero is within 1 unit, the bounce goes straight back out from the wall
            // instead.
            Vector2 dir = (HeroPos - Me).sqrMagnitude > 1f ? (HeroPos - Me).normalized : -into;
            GameObject hit = SylveneFx.PuffWall != null ? FxFactory.SpawnOwned(SylveneFx.PuffWall, Me, Own, 0f) : null;
            float t = 0f;
            while (t < BounceTime && Alive)
            {
                Push(dir * BounceSpeed, 0.06f);
                if (hit != null && hit.activeInHierarchy)
                {
                    // The hit object follows the monster each frame and keeps its own z.
                    hit.transform.position = new Vector3(Me.x, Me.y, hit.transform.position.z);
                }
                t += Time.deltaTime;
                yield return null;
            }
            m_bouncing = false;
        }
    }
}
