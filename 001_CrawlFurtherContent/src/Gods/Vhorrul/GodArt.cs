/*
 * Turns cloned effects into this boss's art. Swipe reskins an existing swipe object in place with
 * a one-shot clip whose first two frames turn damage on and off. HitSplat builds a new splat from
 * the generic blood splash and picks between two clips at random when the sheet has a second.
 * UseHitSplat points a player's blood-splash spawns at that splat.
 */
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Reskins borrowed effects for this boss: swipes and hit splats.</summary>
    public static class GodArt
    {
        public static void Swipe(GameObject go, string sheet, string anim, int gx, int gy)
        {
            if (go == null) return;
            var sheetRef = SpriteSheets.Get(sheet);
            // When the sheet or the clip is absent, the object is left untouched apart from the
            // warning.
            if (sheetRef == null || !sheetRef.Has(anim))
            { Plugin.Log.LogWarning("GodArt.Swipe " + go.name + ": missing " + sheet + "/" + anim); return; }
            FxFactory.StripChildren(go);
            var clip = new ClipBuilder(sheetRef, anim, go.name + "Clip").Once().Ev(0, "AnimDamageOn")
                       .Ev(1, "AnimDamageOff").Build();
            FxFactory.Reskin(go, clip, sheetRef);
            go.transform.localScale = Vector3.one;
            foreach (var s in go.GetComponentsInChildren<exSprite>(true)) s.color = Color.white;
            FxKit.NoTint(go);
            Strike.ArtAt(go, sheet, gx, gy);
        }

        public static GameObject HitSplat(string name, string sheet, int gx, int gy)
        {
            var sheetRef = SpriteSheets.Get(sheet);
            var go = FxFactory.Clone("BloodSplashGenericRandom", name);
            if (go == null) return null;
            // The clone is destroyed rather than returned half-built, so callers get either a
            // finished splat or null.
            if (sheetRef == null || !sheetRef.Has("Play")) { UnityEngine.Object.Destroy(go); return null; }
            FxFactory.StripChildren(go);
            var clipA = new ClipBuilder(sheetRef, "Play", name + "A").Once().Build();
            var clipB = sheetRef.Has("Play2") ? new ClipBuilder(sheetRef, "Play2", name + "B").Once().Build() : null;
            FxFactory.Reskin(go, clipA, sheetRef);
            FxFactory.SetEffect(go, true, 0f, 0f, 0f, null, null, null, null, false);
            var ea = go.GetComponent<exSpriteAnimation>();
            var fx = go.GetComponent<Effect>();
            // With only Play, the single reskinned clip stands; with Play2 too, both clips go into
            // the list and m_randomAnimation is set with no default, so each spawn picks one.
            if (ea != null && clipB != null && fx != null)
            {
                ea.animations = new List<exSpriteAnimClip> { clipA, clipB };
                R.Set(fx, "m_randomAnimation", true);
                R.Set(fx, "m_animationDefault", null);
            }
            FxKit.NoTint(go);
            foreach (var s in go.GetComponentsInChildren<exSprite>(true)) s.color = Color.white;
            Strike.ArtAt(go, sheet, gx, gy);
            return go;
        }

        public static void UseHitSplat(Player p, GameObject splat)
        {
            if (p == null || splat == null) return;
            var spawn = R.Get<DamageEffectData[]>(p, "m_spawnOnHit");
            if (spawn == null) return;
            foreach (var d in spawn)
                if (d != null && d.m_object != null && d.m_object.name.StartsWith("BloodSplash")) d.m_object = splat;
        }
    }
}
