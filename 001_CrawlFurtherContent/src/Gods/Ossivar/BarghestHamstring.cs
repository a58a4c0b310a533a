/*
 * Polls every tenth of a second whether the monster stands behind the hero, within 60 units,
 * judged by the hero's own facing. It lights or clears the eye flare only when that answer
 * changes. On a bite the same test is run afresh, so the 1.5 damage scale and the slow follow the
 * live position rather than the cached flag. A pounce, started by an animation call, moves the
 * body in a straight line over a fixed air time.
 */
using System.Collections;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // Over Barghest: while it is at the hero's back (the eye flare
    // tells him), a bite cuts deeper and slows him. The hero's own
    // facing is the test.
    public class BarghestHamstring : OssBehaviour
    {
        public const float Past = 20f;
        public const float Reach = 90f;
        public const float Bonus = 1.5f;
        public const float AirTime = 0.24f;

        private bool m_behind;
        private float m_check;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Reset because the component is re-enabled on reuse; a zero timer makes the first
            // Update run the test at once.
            m_behind = false;
            m_check = 0f;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Cleared here so a disabled monster does not keep showing the flare.
            if (OssivarFx.EyeFlare != null) ModInd.Set(gameObject, OssivarFx.EyeFlare, false);
        }

        private bool Behind()
        {
            GameObject hero = Hero;
            PlayerMovement mv = hero != null ? hero.GetComponent<PlayerMovement>() : null;
            if (mv == null) return false;
            Vector2 to = Me - (Vector2)hero.transform.position;
            if (to.sqrMagnitude > 60 * 60) return false;
            Vector2 face = mv.GetFaceDirection();
            // The dot is taken with the vector from hero to monster. Below -0.2 means the monster
            // sits more than about 101 degrees off the hero's facing, at his back. A near-zero
            // facing counts as not behind.
            return face.sqrMagnitude > 0.01f && Vector2.Dot(face.normalized, to.normalized) < -0.2f;
        }

        private void Update()
        {
            m_check -= Time.deltaTime;
            if (m_check > 0f) return;
            m_check = 0.1f;
            bool b = Alive && Behind();
            // Only a change of state touches the flare.
            if (b == m_behind) return;
            m_behind = b;
            if (OssivarFx.EyeFlare != null) ModInd.Set(gameObject, OssivarFx.EyeFlare, b);
        }

        public override float HitHeroScale(DamageInfo d)
        {
            if (!From(d, OssivarFx.BarghestBite) || !Behind()) return 1f;
            return Bonus;
        }

        public override void OnHitHero(DamageInfo d)
        {
            if (!From(d, OssivarFx.BarghestBite) || !Behind()) return;
            Player p = Hero != null ? Hero.GetComponent<Player>() : null;
            if (p != null && ModStatus.Slow != null) p.AddStatus(ModStatus.Slow, Own, "osshamstring");
        }

        public void OssPounce()
        {
            if (Alive) StartCoroutine(Leap());
        }

        private IEnumerator Leap()
        {
            Vector2 start = Me;
            Vector2 to = HeroPos - start;
            // Distance is capped at Reach, so a hero 150 away is aimed at as if he were 90 away.
            if (to.sqrMagnitude > Reach * Reach) to = to.normalized * Reach;
            Vector2 aim = to.sqrMagnitude > 0.01f ? to.normalized : Face;
            // The landing overshoots the hero by Past along the aim: a hero 40 away gives an end
            // 60 out, and a capped one 110 out, before SafePoint adjusts it. If the hero is on top
            // of the monster, it leaps along its own facing.
            Vector2 end = ModUtil.SafePoint(start, start + to + aim * Past, 6f);
            for (float t = 0; t < 1; t += Time.deltaTime / AirTime)
            {
                if (!Alive) yield break;
                ModUtil.Teleport(gameObject, Vector2.Lerp(start, end, t));
                yield return null;
            }
            // The loop stops short of t = 1, so the exact end is set here.
            ModUtil.Teleport(gameObject, end);
            Monster.FaceHero();
        }
    }
}
