/*
 * Runs a timed glide: the enemy becomes invincible under the Source key, takes its puddle stance
 * and speed, and steers at the hero each frame. The glide ends after two seconds, when a fire
 * effect comes within 8 units, or under IsBot when the hero is nearer than RiseUnder. Afterwards
 * it restores steering, speed and stance, takes BurnOut self-damage if popped, drops invincibility
 * and holds the rise or pop clip.
 */
using System.Collections;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Puddles and glides after the hero for up to two seconds, invincible throughout; fire nearby pops it out burning.</summary>
    public class GrubGlide : VhorrulBehaviour
    {
        public const float GlideTime = 2f;
        public const float BurnOut = 0.5f;
        public const float Speed = 1.35f;
        public const float RiseUnder = 7f;    // rise short of the player
        public static exSpriteAnimClip Puddle, Glide, Rise, Pop;
        private const string Source = "VhGlide";   // key for Start/StopInvincibility
        private bool m_gliding;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_gliding = false;
        }

        protected override void OnDisable() { End(); base.OnDisable(); }

        public void VhGlide()
        {
            if (!Alive) return;
            StopAllCoroutines();
            StartCoroutine(GlideFor());
        }

        private IEnumerator GlideFor()
        {
            m_gliding = true;
            if (Hp != null) Hp.StartInvincibility(Source);
            SetStance(Puddle, Glide);
            SpeedScale(Speed);
            SendMessage("AnimStopInvincibility", SendMessageOptions.DontRequireReceiver);

            float t = 0f;
            bool popped = false;
            while (t < GlideTime && Alive)
            {
                t += Time.deltaTime;
                Steer(HeroPos);
                // Fire ends the glide early and marks it popped, which later picks Pop, its 0.4 s
                // hold and the self-damage.
                if (FireNear(8f) != null) { popped = true; break; }
                if (IsBot && HeroDist < RiseUnder) break;
                yield return null;
            }
            Steer(null);
            SpeedScale(1f);
            SetStance(null, null);
            m_gliding = false;
            if (popped) HurtSelf(BurnOut);
            if (Hp != null) Hp.StopInvincibility(Source);
            Hold(popped ? Pop : Rise, popped ? 0.4f : 0.76f);
        }

        /// <summary>
        /// Disabling stops the coroutine before its cleanup runs, so End releases invincibility
        /// here; m_gliding keeps that to one release.
        /// </summary>
        private void End()
        {
            if (!m_gliding) return;
            m_gliding = false;
            if (Hp != null) Hp.StopInvincibility(Source);
            SendMessage("AnimCollideOn", SendMessageOptions.DontRequireReceiver);
        }
    }
}
