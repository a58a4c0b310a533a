using System;
using CrawlFurther.Compat;
using HarmonyLib;

namespace CrawlFurther.Gods
{
   // When mod art is involved, puts a sprite's atlas material on its renderer. A sprite that sits
   // under a clip plane gets its material in place before the plane is updated, so the clip
   // matches the material that will render.
   public static class ClipSync
   {
      static bool IsMod(UnityEngine.Texture t)
      {
         return OnlineNames.IsModTexture(t);
      }

      static bool Involved(exSprite s, UnityEngine.Material m)
      {
         return (s.atlas != null && IsMod(s.atlas.texture)) ||
                (m != null && IsMod(m.mainTexture));
      }

      public static void Sync(exSprite s)
      {
         if (s == null || s.atlas == null || s.atlas.material == null)
            return;

         UnityEngine.Renderer r = s.GetComponent<UnityEngine.Renderer>();
         if (r == null)
            return;

         UnityEngine.Texture2D art = s.atlas.texture;
         UnityEngine.Material now = r.sharedMaterial;
         if (art == null || !Involved(s, now))
            return;

         exClipping clip = s.clippingPlane;
         if (clip == null || !clip.HasPlaneInfo(s))
         {
            if (now == null || now.mainTexture != art)
            {
               r.sharedMaterial = s.atlas.material;
               Retint(s);
            }
            return;
         }

         // The renderer already draws this art. If its material is a clipping material, the clip
         // is made to know it and it stays in place.
         if (now != null && now.mainTexture == art)
         {
            if (clip.clipMaterialList.Contains(now))
               return;
            if (now.shader != null && now.shader.name.Contains("Clipping"))
            {
               if (!clip.textureToClipMaterialTable.ContainsKey(art))
                  clip.AddClipMaterial(art, now);
               else
                  clip.clipMaterialList.Add(now);
               return;
            }
         }

         r.sharedMaterial = s.atlas.material;
         clip.UpdatePlane(s);
         Retint(s);
      }

      // Assigning the material replaces colour state the tinter owns; let it reapply.
      static void Retint(exSprite s)
      {
         ColorTinterBase tint = s.GetComponent<ColorTinterBase>();
         if (tint != null)
            tint.ReapplyTint();
      }
   }

   [HarmonyPatch(typeof(exClipping), "AddPlane")]
   static class Patch_ClipAddPlane
   {
      static void Prefix(exPlane _plane)
      {
         try { ClipSync.Sync(_plane as exSprite); }
         catch (Exception e) { FurtherCore.Log.LogWarning("Clip sync: " + e.Message); }
      }
   }

   // Portrait setups are synced once they have run.
   [HarmonyPatch(typeof(Player), "SetupPortrait")]
   static class Patch_ClipSetupPortrait
   {
      static void Postfix(exSprite portraitSprite)
      {
         try { ClipSync.Sync(portraitSprite); }
         catch (Exception e) { FurtherCore.Log.LogWarning("Clip sync: " + e.Message); }
      }
   }

   [HarmonyPatch(typeof(Player), "SetupPortraitAnimRun")]
   static class Patch_ClipSetupPortraitRun
   {
      static void Postfix(exSprite portraitSprite)
      {
         try { ClipSync.Sync(portraitSprite); }
         catch (Exception e) { FurtherCore.Log.LogWarning("Clip sync: " + e.Message); }
      }
   }

   [HarmonyPatch(typeof(MenuLevelResultsMonster), "Update")]
   static class Patch_ClipLevelResultsMonster
   {
      static void Postfix(exSprite ___m_tintedSprite)
      {
         try { ClipSync.Sync(___m_tintedSprite); }
         catch { }
      }
   }
}
