/*
 * When the stare beat fires, checks that the hero aims at Jinx and stands inside a lane along her
 * facing. A coroutine then greys his sprite, roots him after 0.7 seconds and restores his colour
 * at 1.2 seconds. Disabling Jinx clears a grey tint left on him.
 */
using System.Collections;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Jinx
{
    // Channel — Stare: when the stare fires, a hero who is looking at Jinx
    // (within 30 degrees) and stands in the lane in front of her is turned
    // grey, rooted, and then given his colour back.
    public class GorgonGaze : JinxBehaviour
    {
        public const float BeamLength = 62f;
        public const float BeamHalfWidth = 9f;
        public const float LookDegrees = 30f;
        public const float StoneTime = 1.2f;

        public void ModJinxStareFires()
        {
            GameObject hero = ModUtil.Hero();
            if (!Alive || hero == null || !HeroAimsAtMe(LookDegrees, 82f)) return;

            Vector2 rel = (Vector2)hero.transform.position - Me;
            Vector2 fwd = Face;
            float ahead = Vector2.Dot(rel, fwd);
            // The absolute 2D cross product of the offset with Face is the sideways distance from
            // her facing line when Face has length one.
            float cross = Mathf.Abs(rel.x * fwd.y - rel.y * fwd.x);
            // The lane runs from 4u behind Jinx to 68u ahead (BeamLength + 6), at most 9u to
            // either side.
            if (ahead < -4f || ahead > BeamLength + 6f || cross > BeamHalfWidth) return;

            StartCoroutine(Stone(hero));
        }

        private IEnumerator Stone(GameObject hero)
        {
            exSprite spr = hero.GetComponent<exSprite>();
            Player heroPlayer = hero.GetComponent<Player>();
            Color was = spr != null ? spr.color : Color.white;
            if (spr != null) spr.color = new Color(0.62f, 0.64f, 0.6f, was.a);

            yield return new WaitForSeconds(StoneTime - 0.5f);
            if (heroPlayer != null && hero.activeInHierarchy && ModStatus.Root != null)
                heroPlayer.AddStatus(ModStatus.Root, Own, "jinxstone");

            yield return new WaitForSeconds(0.5f);
            if (spr != null) spr.color = new Color(was.r, was.g, was.b, spr.color.a);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            GameObject hero = ModUtil.Hero();
            exSprite spr = hero != null ? hero.GetComponent<exSprite>() : null;
            // Red and green both under 0.7 matches the stone grey, so a Stone cut short by
            // disabling does not leave the hero grey; alpha is kept.
            if (spr != null && spr.color.r < 0.7f && spr.color.g < 0.7f)
                spr.color = new Color(1f, 1f, 1f, spr.color.a);
        }
    }
}
