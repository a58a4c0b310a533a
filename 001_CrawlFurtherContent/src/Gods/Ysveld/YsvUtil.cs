/*
 * Helpers shared by the Ysveld effects. They find an effect's owner and the live hero, test
 * liveness, lay rime pips, deal damage with a push, play sprite clips and place floor marks at
 * floor depth. All but Source return early or return null or false when their inputs or needed
 * components are missing.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    internal static class YsvUtil
    {
        public static GameObject Owner(GameObject fx)
        {
            var src = FxFactory.SourceOf(fx);
            return src != null ? src.m_sourceOwner : null;
        }

        public static bool Alive(GameObject go)
        {
            // An inactive object counts as dead, and an active one without Health counts as alive.
            if (go == null || !go.activeInHierarchy) return false;
            var health = go.GetComponent<Health>();
            return health == null || health.IsAlive();
        }

        /// <summary>
        ///  Lay pips on the hero, if it carries the rime. No-op otherwise.
        /// </summary>
        public static void Rime(GameObject hero, DamageSource src, int pips = 1, bool ignoreGap = false)
        {
            var rime = YsvRime.Of(hero);
            if (rime != null) rime.Add(src, pips, ignoreGap);
        }

        /// <summary>The source a summoned monster hurts with.</summary>
        public static DamageSource Source(GameObject monster)
        {
            return ModUtil.MonsterSource(monster);
        }

        /// <summary>Hurt the victim in place, with an optional push.</summary>
        public static void Hurt(GameObject victim, float amount, Vector2 dir, DamageSource src, float push = 0)
        {
            var health = victim != null ? victim.GetComponent<Health>() : null;
            if (health == null || !health.IsAlive() || src == null) return;

            // A direction with squared length under 0.01, so shorter than 0.1, falls back to
            // Vector2.right. Damage and push therefore always get a unit direction.
            var d = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector2.right;
            health.Damage(new DamageInfo(amount, 0f, 0f, d, src), false);
            if (push <= 0) return;

            var move = victim.GetComponent<PlayerMovement>();
            // Only victims with PlayerMovement are pushed. The impulse is the unit direction times
            // push, so push 160 gives an impulse of length 160.
            if (move != null) move.AddImpulse(d * push);
        }

        public static GameObject LiveHero()
        {
            var hero = ModUtil.Hero();
            var health = hero != null ? hero.GetComponent<Health>() : null;
            return health != null && health.IsAlive() ? hero : null;
        }

        /// <summary>Any exSpriteAnimation on the prefab, animating to the given clip.</summary>
        public static void Play(GameObject fx, exSpriteAnimClip clip)
        {
            var anim = fx != null ? fx.GetComponent<exSpriteAnimation>() : null;
            if (anim == null || clip == null) return;
            // The clip is added only when no animation of that name exists, so repeated calls
            // don't add it twice.
            if (anim.GetAnimation(clip.name) == null) anim.AddAnimation(clip);
            anim.Play(clip.name);
        }

        /// <summary>A floor mark at the given point, placed at floor depth.</summary>
        public static GameObject Floor(GameObject tmpl, Vector2 at)
        {
            if (tmpl == null) return null;
            var mark = SystemPool.Spawn(tmpl, at);
            // The mark is spawned at the point, then its z is reset to the depth YsvFloor gives
            // for that point.
            if (mark != null) mark.transform.position = new Vector3(at.x, at.y, YsvFloor.FloorDepth(at));
            return mark;
        }
    }
}
