using System;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Monsters
{
    public static class AimedMelee
    {
        // an attack effect that aims itself: it keeps its own rotation and may flip
        public static GameObject Rotating(GameObject go)
        {
            if (go == null) return null;
            var e = go.GetComponent<Effect>();
            if (e != null) { R.Set(e, "m_freeRotate", true); R.Set(e, "m_canFlip", true); }
            return go;
        }

        // a swing that aims itself over-and-under: one variant played at the matching angle,
        // with half a cone of slack. the sheet names the pair Up and Down; only the
        // variants the sheet carries are added.
        public static void Angles(AttackData attack, Art.SpriteSheet sh, string anim,
                                  Func<string, exSpriteAnimClip> build, float half = 40f)
        {
            if (attack == null || sh == null || build == null) return;
            if (attack.m_animAngles == null) attack.m_animAngles = new List<AttackDataAnimAngle>();
            if (sh.Has(anim + "Up"))
            {
                var up = build(anim + "Up");
                if (up != null) attack.m_animAngles.Add(new AttackDataAnimAngle {
                    m_animation = up, m_angleRange = new MinMaxRange(90 - half, 90 + half) });
            }
            if (sh.Has(anim + "Down"))
            {
                var dn = build(anim + "Down");
                if (dn != null) attack.m_animAngles.Add(new AttackDataAnimAngle {
                    m_animation = dn, m_angleRange = new MinMaxRange(-90 - half, -90 + half) });
            }
        }
    }
}
