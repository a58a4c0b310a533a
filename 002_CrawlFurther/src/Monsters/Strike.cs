using System;
using System.Collections.Generic;
using System.Reflection;
using CrawlFurther.Art;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    /// <summary>
    /// Helpers for the player Attacks pipeline:
    ///  - spawn points follow the sprite (the attack spawn node and effect offsets),
    ///  - death spawns are moved to the feet,
    ///  - effect hitboxes, art placement and template scale.
    /// </summary>
    public static class Strike
    {
        /// <summary>An index to pass as `from` to Feet: the current effect count.</summary>
        public static int Mark(Player p)
        {
            return Kit.Effects(p).Count;
        }

        /// <summary>Moves a range by d; a missing range becomes the single value d.</summary>
        private static MinMaxRange Shift(MinMaxRange r, float d)
        {
            if (r == null)
                return new MinMaxRange(d);
            return r.m_hasMax ? new MinMaxRange(r.m_min + d, r.m_max + d) : new MinMaxRange(r.m_min + d);
        }

        /// <summary>
        /// Puts the attack spawn node on the sprite (its x offset, feet height plus nodeY), moves
        /// non-mod death spawns by the node's change, and corrects the offsets of effects from
        /// index `from` on.
        /// </summary>
        public static void Feet(Player p, int from, float nodeY)
        {
            exSprite sprite = p.GetComponent<exSprite>();
            float offX = sprite != null ? sprite.offset.x : 0f;
            float halfH = sprite != null ? sprite.offset.y + 2f : 0f;
            Vector2 cur = R.Get<Vector2>(p, "m_attackSpawnNode");
            Vector2 node = new Vector2(offX, halfH + nodeY);
            R.Set(p, "m_attackSpawnNode", node);

            var death = R.Get<DamageEffectData[]>(p, "m_spawnOnDeath");
            if (death != null)
                foreach (var e in death)
                {
                    if (e == null || e.m_spawnPoint != DamageEffectData.eSpawnPoint.ANY_OBJECT)
                        continue;
                    if (e.m_object != null && e.m_object.name.StartsWith("Mod"))
                        continue;
                    // Keeps these death spawns where they were before the node moved.
                    e.m_offsetY = Shift(e.m_offsetY, cur.y - node.y);
                }

            var effects = Kit.Effects(p);
            for (int i = Mathf.Max(0, from); i < effects.Count; i++)
            {
                DamageEffectData e = effects[i];
                if (e == null)
                    continue;
                if (e.m_spawnPoint == DamageEffectData.eSpawnPoint.ANY_OBJECT)
                    e.m_offsetY = Shift(e.m_offsetY, -nodeY);
                else if (e.m_spawnPoint == DamageEffectData.eSpawnPoint.ANY)
                    e.m_offsetY = Shift(e.m_offsetY, halfH);
            }
        }

        /// <summary>Death spawns already corrected, so each is shifted only once.</summary>
        private static readonly HashSet<DamageEffectData> s_deathFixed = new HashSet<DamageEffectData>();

        public static void DeathAtFeet(Player p)
        {
            var death = R.Get<DamageEffectData[]>(p, "m_spawnOnDeath");
            if (death == null)
                return;
            exSprite sprite = p.GetComponent<exSprite>();
            float halfH = sprite != null ? sprite.offset.y + 2f : 0f;
            Vector2 node = R.Get<Vector2>(p, "m_attackSpawnNode");
            foreach (var e in death)
            {
                if (e == null || e.m_object == null || !e.m_object.name.StartsWith("Mod"))
                    continue;
                if (e.m_spawnPoint != DamageEffectData.eSpawnPoint.ANY_OBJECT || s_deathFixed.Contains(e))
                    continue;
                s_deathFixed.Add(e);
                e.m_offsetY = Shift(e.m_offsetY, halfH - node.y);
            }
        }

        /// <summary>
        /// Z depth given to every box hitbox made here.
        /// </summary>
        public const float BoxDepth = 230f;

        /// <summary>Turns every capsule hitbox of the object into a deep box of the same extent.</summary>
        public static void Boxify(GameObject go)
        {
            if (go == null) return;
            CapsuleCollider[] caps = go.GetComponents<CapsuleCollider>();
            for (int i = 0; i < caps.Length; i++)
            {
                CapsuleCollider c = caps[i];
                float w, h;
                // Direction 0 is along x and 1 along y; any other axis gives a square of the
                // diameter. For example, direction 1 with radius 5 and height 30 gives a 10 by 30
                // box.
                if (c.direction == 0) { w = Mathf.Max(c.height, c.radius * 2f); h = c.radius * 2f; }
                else if (c.direction == 1) { w = c.radius * 2f; h = Mathf.Max(c.height, c.radius * 2f); }
                else { w = h = c.radius * 2f; }
                BoxCollider b = go.AddComponent<BoxCollider>();
                b.isTrigger = c.isTrigger;
                b.enabled = c.enabled;
                b.sharedMaterial = c.sharedMaterial;
                b.center = new Vector3(c.center.x, c.center.y, 5f);
                b.size = new Vector3(w, h, Strike.BoxDepth);

                DamageEffect de = go.GetComponent<DamageEffect>();
                // Contact data is pointed at the new box before the capsule is destroyed, so no
                // entry is left holding the removed collider.
                if (de != null && de.m_contactData != null)
                    foreach (ContactData cd in de.m_contactData)
                        if (cd != null && cd.m_collider == c) cd.m_collider = b;

                // Destroyed immediately, so later GetComponents calls in the same frame see only
                // boxes.
                UnityEngine.Object.DestroyImmediate(c);
            }
        }

        /// <summary>Hitbox only. The sprite is positioned independently by ArtAt.</summary>
        public static void Collider(GameObject go, float w, float h, float cx = 0f, float cy = 0f)
        {
            if (go == null) return;
            Boxify(go);
            // Resizes every box, including converted ones, while keeping each box's depth at least
            // BoxDepth and its z centre.
            BoxCollider[] boxes = go.GetComponents<BoxCollider>();
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i].size = new Vector3(w, h, Mathf.Max(boxes[i].size.z, BoxDepth));
                boxes[i].center = new Vector3(cx, cy, boxes[i].center.z);
            }
            SphereCollider[] sph = go.GetComponents<SphereCollider>();
            for (int i = 0; i < sph.Length; i++)
            {
                // Spheres take half the larger side; w 20 and h 40 give a radius of 20.
                sph[i].radius = Mathf.Max(w, h) * 0.5f;
                sph[i].center = new Vector3(cx, cy, sph[i].center.z);
            }
        }

        /// <summary>
        /// A hitbox and only a hitbox: resets the object's scale and sizes its colliders,
        /// without touching the art.
        /// </summary>
        public static void HitBox(GameObject go, float w, float h, float cx = 0f, float cy = 0f)
        {
            if (go == null)
                return;
            go.transform.localScale = Vector3.one;
            Collider(go, w, h, cx, cy);
        }

        /// <summary>
        /// Anchors the sprite at its bottom centre and offsets it so grid cell (gx, gy) of the
        /// sheet sits on the object's position.
        /// </summary>
        public static void ArtAt(GameObject go, string sheet, int gx, int gy)
        {
            if (go == null) return;
            SpriteSheet ss = SpriteSheets.Get(sheet);
            exSprite sp = go.GetComponent<exSprite>();
            if (ss == null || sp == null)
                return;
            sp.anchor = exPlane.Anchor.BotCenter;
            sp.offset = new Vector2(ss.manifest.cellW * 0.5f - gx - 0.5f, gy + 1f - ss.manifest.cellH);
        }

        /// <summary>A ground effect: art on its grid cell and a hitbox of the given size.</summary>
        public static void Ground(GameObject go, string sheet, int gx, int gy, float w, float h)
        {
            ArtAt(go, sheet, gx, gy);
            Collider(go, w, h);
        }

        /// <summary>Turns the effect's collision on from its start.</summary>
        public static void ArmSwipe2(GameObject go)
        {
            DamageEffect d = go != null ? go.GetComponent<DamageEffect>() : null;
            if (d != null)
                R.Set(d, "m_collisionOnAtStart", true);
        }

        private static readonly HashSet<GameObject> s_kept = new HashSet<GameObject>();

        /// <summary>Every spawn of this template gets the template's scale (keeping the spawn's x facing), chained after any earlier spawn callback. Registered once per template.</summary>
        public static void KeepScale(GameObject tmpl)
        {
            if (tmpl == null || s_kept.Contains(tmpl))
                return;
            s_kept.Add(tmpl);
            Action<GameObject> prev;
            FxFactory.OnSpawn.TryGetValue(tmpl, out prev);
            FxFactory.OnSpawn[tmpl] = i =>
            {
                if (prev != null)
                    prev(i);
                if (tmpl == null || i == null)
                    return;
                Vector3 s = tmpl.transform.localScale;
                Vector3 c = i.transform.localScale;
                i.transform.localScale = new Vector3((c.x < 0f ? -1f : 1f) * Mathf.Abs(s.x),
                    Mathf.Abs(s.y), s.z == 0f ? 1f : Mathf.Abs(s.z));
            };
        }

        /// <summary>KeepScale for every template whose x or y scale is not 1.</summary>
        public static void KeepAllScales()
        {
            int n = 0;
            foreach (KeyValuePair<string, GameObject> kv in FxFactory.Templates)
            {
                GameObject tmpl = kv.Value;
                if (tmpl == null || s_kept.Contains(tmpl))
                    continue;
                Vector3 s = tmpl.transform.localScale;
                if (Mathf.Abs(s.x - 1f) < 0.001f && Mathf.Abs(s.y - 1f) < 0.001f)
                    continue;
                KeepScale(tmpl);
                n++;
            }
            if (n > 0)
                FurtherCore.Log.LogInfo("Strike: kept template scale on " + n + " effects");
        }
    }

    /// <summary>
    /// Moves a mod monster's unattached node spawns by the engine's own effect offset,
    /// stopping short of walls.
    /// </summary>
    [HarmonyPatch(typeof(Attacks), "SpawnEffect", typeof(DamageEffectData), typeof(int))]
    [HarmonyPriority(600)]
    internal static class Patch_StrikeSpawnOffset
    {
        private static readonly MethodInfo s_calc = AccessTools.Method(typeof(Attacks), "CalculateEffectOffset");
        private static readonly AccessTools.FieldRef<Attacks, IAttacksOwner> s_owner
            = AccessTools.FieldRefAccess<Attacks, IAttacksOwner>("m_owner");
        private static bool s_logged;

        private static void Postfix(Attacks __instance, DamageEffectData effectData, int effectId, GameObject __result)
        {
            try
            {
                if (__result == null || effectData == null || effectData.m_attach || s_calc == null)
                    return;
                DamageEffectData.eSpawnPoint point = effectData.m_spawnPoint;
                if (point != DamageEffectData.eSpawnPoint.ANY && point != DamageEffectData.eSpawnPoint.ATTACK_NODE)
                    return;
                IAttacksOwner owner = s_owner(__instance);
                UnityEngine.Component oc = owner as UnityEngine.Component;
                if (oc == null || !(owner is Player) || !oc.gameObject.name.StartsWith("Mod"))
                    return;
                Vector2 offset = (Vector2)s_calc.Invoke(__instance, new object[]
                    { effectData, effectId, owner.GetFaceRotation(effectId), owner.GetFlipped(effectId) });
                if (offset.sqrMagnitude < 0.0001f)
                    return;
                Transform tr = __result.transform;
                Vector2 start = tr.position;
                Vector2 to = ModUtil.SafePoint(start, start + offset, 2f);
                tr.position = new Vector3(to.x, to.y, tr.position.z);
            }
            catch (Exception e)
            {
                if (s_logged)
                    return;
                s_logged = true;
                FurtherCore.Log.LogError("Spawn offset fix failed (further errors muted): " + e);
            }
        }
    }
}
