using System;
using System.Reflection;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.UI;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Gods
{
   // Fits a monster's art into the evolve screen's hands: scales in whole sixteenths, offsets that
   // keep the visible columns on screen and clear of the other hand, and a capped drop below the
   // top limit.
   public static class EvolveHands
   {
      public const float Centre = 0.45f, PanelHalf = 27.5f, Edge = 0.5f, Gap = 1.5f;
      public const float TopLimit = 30f, MaxDrop = 6f, Cross = 4f, KMin = 0.6f;
      public const float MonsterZ = -30f;   // depth of the unselected hand's monster
      public const int Step = 16;           // scales are whole sixteenths

      public static float ArtHeight(exSprite s)
      {
         if (s == null || s.atlas == null) return 0f;
         SpriteSheet sheet = SpriteSheets.ByAtlas(s.atlas);
         if (sheet != null)
         {
            int x, y, w, h;
            return MonsterFactory.Bounds(sheet, s.index, out x, out y, out w, out h) ? h : 0f;
         }
         if (s.atlas.elements == null || s.index < 0 || s.index >= s.atlas.elements.Length)
            return 0f;
         return s.atlas.elements[s.index].trimRect.height;
      }

      // Scales and offsets a hand's sprite to fit its panel, and caps its later stretch.
      public static void Place(exSprite s, float currentHeight)
      {
         if (s == null || s.transform.parent == null) return;
         SpriteSheet sheet = SpriteSheets.ByAtlas(s.atlas);
         int bx, by, bw, bh;
         EvolveStretchLimit clamp = s.GetComponent<EvolveStretchLimit>() ??
                                    s.gameObject.AddComponent<EvolveStretchLimit>();
         if (sheet == null || !MonsterFactory.Bounds(sheet, s.index, out bx, out by, out bw, out bh))
         {
            s.scale = Vector2.one;
            clamp.maxX = float.MaxValue;
            return;
         }
         float hx = s.transform.parent.localPosition.x + s.transform.localPosition.x;

         Vector2 off;
         float k, over;
         Fit(sheet.manifest.cellW, bx, by, bw, bh, hx, currentHeight, out k, out off, out over);
         s.scale = new Vector2(k, k);
         s.offset = off;

         int cellW = sheet.manifest.cellW;
         float col0 = cellW / 2 + 0.5f, o = off.x + (col0 - cellW * 0.5f) * k;
         float left = (bx - col0) * k + o, right = (bx + bw - col0) * k + o;
         float lx = -27f - hx, rx = 27f - hx, scaleCap = float.MaxValue;
         if (right > 0f) scaleCap = Mathf.Min(scaleCap, rx / right);
         if (left < 0f) scaleCap = Mathf.Min(scaleCap, lx / left);
         clamp.maxX = Mathf.Max(1f, scaleCap);
      }

      static bool TryFit(int cellW, int bx, int by, int bw, int bh, float hx, float k,
                         float cross, out Vector2 off, out float over)
      {
         // The art's columns are measured from its middle column; the offset moves them so the
         // visible ones stay on the screen and clear of the other hand.
         bool rightSide = hx < Centre;
         float half = cellW / 2 + 0.5f;
         float left = (bx - half) * k, right = (bx + bw - half) * k;
         float bottom = (by + bh - 1) * k;
         float lx = -27f - hx, rx = 27f - hx;  // art spans must stay on the screen
         if (rightSide) rx = Mathf.Min(rx, Centre - Gap - hx);   // and clear the other hand's span
         else lx = Mathf.Max(lx, Centre + Gap - hx);

         float cx = 0f;                     // visible art columns stay on the screen...
         bool fits;
         if (rightSide)
         {
            if (right > rx) cx = Mathf.Floor(rx - right);
            if (left + cx < lx) cx = Mathf.Ceil(lx - left);
            over = Mathf.Max(0f, right + cx - rx);
            fits = left + cx >= lx - 0.001f && over <= cross + 0.001f;
         }
         else
         {
            if (left < lx) cx = Mathf.Ceil(lx - left);
            if (right + cx > rx) cx = Mathf.Floor(rx - right);
            over = Mathf.Max(0f, lx - (left + cx));
            fits = right + cx <= rx + 0.001f && over <= cross + 0.001f;
         }
         float drop = Mathf.Max(0f, Mathf.Ceil(bottom - TopLimit));
         fits = fits && drop <= MaxDrop;

         off = new Vector2(cx - (half - cellW * 0.5f) * k, -k - drop);
         return fits;
      }

      public static bool Fit(int cellW, int bx, int by, int bw, int bh, float hx,
                             float currentHeight, out float k, out Vector2 off, out float over)
      {
         // The current art's height, in sixteenths, is the floor for the first three passes.
         float cur = currentHeight >= bh ? 1f
             : Mathf.Ceil(currentHeight / bh * Step) / Step;  // currentHeight 0: floor level
         float floorStep = Mathf.Max(Mathf.Ceil(Step * KMin) / Step, cur);

         // Passes in priority order: no overhang, a small overhang, any overhang at the floor
         // scale; then no overhang and a small overhang down to the minimum scale.
         float[] crossOf = { 0f, 4f, 55f, 0f, 4f };
         float[] kBase = { floorStep, floorStep, floorStep, KMin, KMin };
         for (int b = 0; b < crossOf.Length; b++)
            for (int s = Step; s / 16f >= kBase[b] - 0.0001f; s--)
            {
               k = crossOf[b] > 4f ? kBase[b] : s / 16f;
               if (TryFit(cellW, bx, by, bw, bh, hx, k, crossOf[b], out off, out over))
                  return true;
               if (crossOf[b] > 4f)
                  break;
            }
         int lo = Mathf.CeilToInt(Step * KMin);
         k = lo / 16f;
         TryFit(cellW, bx, by, bw, bh, hx, k, 55f, out off, out over);
         return false;
      }
   }

   // Caps the sprite's horizontal scale relative to its grandparent at maxX, so a later stretch
   // never widens the art past its fit. No-op when there is no cap.
   public class EvolveStretchLimit : MonoBehaviour
   {
      public float maxX = float.MaxValue;
      void LateUpdate()
      {
         if (maxX >= float.MaxValue) return;
         Transform t = transform;
         Transform par = t.parent != null ? t.parent.parent : null;
         if (par == null || Mathf.Abs(par.lossyScale.x) < 0.00001f) return;
         Vector3 s = t.localScale;
         float ratio = t.lossyScale.x / par.lossyScale.x;
         if (ratio > maxX + 0.001f && Mathf.Abs(ratio) > 0.00001f)
            t.localScale = new Vector3(s.x * maxX / ratio, s.y, s.z);
      }
   }

   // Brings the selected hand's monster half a unit in front of the other one.
   [HarmonyPatch(typeof(MenuEvolvePlayerEvolve), "Update")]
   static class Patch_EvolveHandOrder
   {
      static FieldInfo s_left, s_right, s_monster;
      static bool s_warned;

      static void Postfix(MenuEvolvePlayerEvolve __instance, int ___m_selectedItem)
      {
         try
         {
            if (s_left == null)
            {
               s_left = AccessTools.Field(typeof(MenuEvolvePlayerEvolve), "m_handLeft");
               s_right = AccessTools.Field(typeof(MenuEvolvePlayerEvolve), "m_handRight");
               s_monster = AccessTools.Field(s_left.FieldType, "m_monster");
            }
            Order(s_monster.GetValue(s_left.GetValue(__instance)) as exSprite, ___m_selectedItem == 0);
            Order(s_monster.GetValue(s_right.GetValue(__instance)) as exSprite, ___m_selectedItem == 1);
         }
         catch (Exception e)
         {
            if (!s_warned) { s_warned = true; FurtherCore.Log.LogWarning("Evolve hand order: " + e.Message); }
         }
      }

      static void Order(exSprite s, bool front)
      {
         if (s == null) return;
         Transform t = s.transform;
         Vector3 p = t.localPosition;
         float z = front ? EvolveHands.MonsterZ - 0.5f : EvolveHands.MonsterZ;
         if (Mathf.Abs(p.z - z) > 0.001f)
            t.localPosition = new Vector3(p.x, p.y, z);
      }
   }

   // After a hand's monster sprite is set: fits the art when the engine brought no animation
   // for it, then lets the panel place its gem and fonts.
   [HarmonyPatch(typeof(MenuEvolvePlayerEvolve), "SetMonsterSprite")]
   static class Patch_EvolveHandBadge
   {
      static bool s_warned;
      static void Postfix(MenuEvolvePlayerEvolve __instance, exSprite menuSprite,
                          exSpriteAnimation menuAnim, PlayerMonsterData ___m_monsterDataCurr)
      {
         try
         {
            if (menuAnim == null)
            {
               exSprite src = ___m_monsterDataCurr != null && ___m_monsterDataCurr.GetPrefab() != null
                   ? ___m_monsterDataCurr.GetPrefab().GetComponent<exSprite>() : null;
               EvolveHands.Place(menuSprite, EvolveHands.ArtHeight(src));
            }
         }
         catch (Exception e)
         {
            FurtherCore.Log.LogWarning("Evolve hand layout: " + e.Message);
         }

         try
         {
            EvolvePanel.Gem(__instance, menuSprite);
            EvolvePanel.SyncFonts(__instance);
         }
         catch (Exception e) { if (!s_warned) { s_warned = true; FurtherCore.Log.LogWarning("Evolve panel gem / fonts: " + e.Message); } }
      }

   }
}
