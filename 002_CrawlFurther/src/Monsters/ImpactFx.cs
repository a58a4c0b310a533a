using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    // Replaces vanilla impact puffs on projectiles and contacts with the mod's own
    // per-element bursts. A theme key names a sprite sheet; prefixes map sprite
    // sheet ids onto themes, so callers share one puff per element instead of
    // making a new variant for every projectile prefab. Generated puffs are
    // cached per theme, wall/body kind, source prefab and silence.
    public static class ImpactFx
    {
        public const string Neutral = "Mod";
        private const string NeutralSheet = "FxCommonImpactMod";

        // Theme key -> sprite sheet id.
        private static readonly Dictionary<string, string> s_sheets = new Dictionary<string, string>
        {
            { Neutral, NeutralSheet },
        };

        private static readonly List<KeyValuePair<string, string>> s_prefix =
            new List<KeyValuePair<string, string>>();   // longest first

        private static bool s_sorted;

        // Vanilla impact effects, recognised by name prefix.
        private static readonly string[] s_vanillaImpact =
            { "ContactGenericWall", "ContactGenericSmall", "ArcadeyHitEffect",
              "ContactSkeletonArcher", "FX_fishFireball_contact" };

        // Vanilla effects that are removed entirely, matched by exact name.
        private static readonly string[] s_vanillaClear =
            { "specialAttackContact" };

        private static readonly Dictionary<string, GameObject> s_puffs = new Dictionary<string, GameObject>();                 // theme|hit/wall|source -> spawnable
        // spawn -> original, so a puff that is already ours is rebuilt from its source.
        private static readonly Dictionary<GameObject, GameObject> s_source =
            new Dictionary<GameObject, GameObject>();

        // spawn -> verdict: impact (0), clutter (1) or neither (-1), decided once.
        private static readonly Dictionary<GameObject, int> s_kind =
            new Dictionary<GameObject, int>();
        private static bool s_inSanitize;

        // Register a theme: its burst sheet and the sheet-id prefixes that map to it.
        public static void AddTheme(string key, string sheet, params string[] prefixes)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(sheet)) return;
            s_sheets[key] = sheet;
            if (prefixes != null) foreach (string pre in prefixes) Map(pre, key);
        }

        public static void Map(string prefix, string key)
        {
            if (string.IsNullOrEmpty(prefix) || string.IsNullOrEmpty(key)) return;
            if (HasFx(prefix)) prefix = prefix.Substring(2);   // a leading "Fx" is ignored
            s_prefix.RemoveAll(kv => kv.Key == prefix);
            s_prefix.Add(new KeyValuePair<string, string>(prefix, key));
            s_sorted = false;
        }

        // The theme a sprite sheet belongs to, by its longest matching prefix
        // once a leading "Fx" is stripped; Neutral when nothing matches.
        public static string ThemeOf(string sheetId)
        {
            if (string.IsNullOrEmpty(sheetId)) return Neutral;
            if (!s_sorted)
            {
                s_prefix.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
                s_sorted = true;
            }
            string art = HasFx(sheetId) ? sheetId.Substring(2) : sheetId;
            foreach (var kv in s_prefix) if (art.StartsWith(kv.Key, StringComparison.Ordinal)) return kv.Value;
            return Neutral;
        }

        private static bool HasFx(string id) => id.Length > 2 && id[0] == 'F' && id[1] == 'x';

        private static string Resolve(string key) =>
            (key != null && s_sheets.ContainsKey(key)) ? key : Neutral;

        // What an effect is, judged once: 0 = an impact (rewired to the element),
        // 1 = clutter (stripped), -1 = something else (left alone).
        private static int Kind(GameObject spawn)
        {
            if (spawn == null) return -1;
            int cached;
            if (s_kind.TryGetValue(spawn, out cached)) return cached;

            int verdict = -1;
            if (s_source.ContainsKey(spawn))                   verdict = 0;  // our own rewired puff
            else if (spawn.transform.parent == null)   // the loaded originals have no parent
            {
                string n = spawn.name;
                foreach (string c in s_vanillaClear)  if (n == c) verdict = 1;
                if (verdict < 0)
                    foreach (string i in s_vanillaImpact) if (n.StartsWith(i, StringComparison.Ordinal)) verdict = 0;
            }
            s_kind[spawn] = verdict;
            return verdict;
        }

        // A contact whose layer mask includes the wall layers.
        private static bool HitsWalls(LayerMask m)
        {
            int wall = LayerMask.NameToLayer("Wall");
            int wallBase = LayerMask.NameToLayer("WallBase");
            return (wall >= 0 && (m.value & (1 << wall)) != 0) ||
                   (wallBase >= 0 && (m.value & (1 << wallBase)) != 0);
        }

        // A surface contact gets the wall puff, a body hit the hit puff.
        // Cached per (element, kind, source, silence) - one clone per combination.
        private static GameObject Puff(string key, bool wall,
                                       GameObject vanilla = null, bool silent = false)
        {
            if (vanilla == null)
                vanilla = FxFactory.Vanilla(wall ? "ContactGenericWall" : "ArcadeyHitEffect2halfsize");
            // `vanilla` may already be our own rewired spawn; clone its source instead.
            GameObject orig;
            if (vanilla != null && s_source.TryGetValue(vanilla, out orig)) vanilla = orig;
            if (vanilla == null) return null;
            key = Resolve(key);
            string sheetId = s_sheets[key];

            string id = sheetId + (wall ? "|W|" : "|H|") +
                        vanilla.GetInstanceID() + (silent ? "|S" : "");
            GameObject hit;
            if (s_puffs.TryGetValue(id, out hit)) return hit;
            hit = Build(key, sheetId, wall, vanilla, silent);
            s_puffs[id] = hit;
            return hit;
        }

        private static GameObject Build(string key, string sheetId, bool wall,
                                        GameObject vanilla, bool silent)
        {
            SpriteSheet sh = SpriteSheets.Get(sheetId);
            string anim = wall ? "Wall" : "Hit";
            if (sh == null || !sh.Has(anim))
            {
                FurtherCore.Log.LogWarning("ImpactFx: no " + sheetId + "/" + anim);
                return null;
            }

            string name = "ModImpact" + key + anim + "_" + vanilla.name +
                          (silent ? "_Quiet" : "");
            GameObject prefab = MonsterFactory.ClonePrefab(vanilla, name);
            FxFactory.Templates[name] = prefab;
            FxFactory.StripChildren(prefab);
            FxFactory.Reskin(prefab,
                new ClipBuilder(sh, anim, name + "Clip").Once().Build(), sh);
            exSprite spr = prefab.GetComponent<exSprite>();
            if (spr != null)
            {
                spr.anchor = exPlane.Anchor.MidCenter;
                spr.offset = Vector2.zero;
                spr.color = Color.white;
            }

            FxFactory.SetEffect(prefab, true, 0f, wall ? 3f : 0f, 0f, null, null,
                                true, 0f, false);

            // No random start angle and no fade-out.
            Effect fx = prefab.GetComponent<Effect>();
            if (fx != null)
            {
                R.Set(fx, "m_startAngle", new MinMaxRange(0f));
                R.Set(fx, "m_fadeOutTime", 0f);
            }
            FxFactory.SetMotion(prefab, 0f, 0f, 0f, null, 50f, 0f, null, -1f, false, -1f);

            // The puff is purely visual: no damage, no tinting.
            foreach (DamageEffect d in prefab.GetComponentsInChildren<DamageEffect>(true)) d.enabled = false;
            foreach (ColorTinter t in prefab.GetComponentsInChildren<ColorTinter>(true)) t.enabled = false;
            // A silent puff drops its spawn cue.
            if (silent)
            {
                AudioCueSource au = prefab.GetComponent<AudioCueSource>();
                if (au != null) R.Set(au, "m_playOnSpawn", null);
            }

            DepthHandler dh = prefab.GetComponent<DepthHandler>();
            if (dh != null)
                dh.m_heightOffset = wall ? -4f : -22f;
            s_source[prefab] = vanilla;
            s_kind[prefab] = 0;
            return prefab;
        }

        // Rewires an effect's puffs to the neutral theme, guarded against re-entry.
        internal static void Sanitize(GameObject fx)
        {
            if (fx == null || s_inSanitize) return;
            s_inSanitize = true;
            try { Rewire(fx, Neutral, false); }
            catch (Exception e) { FurtherCore.Log.LogError("ImpactFx.Sanitize " + fx.name + ": " + e); }
            finally { s_inSanitize = false; }
        }

        public static void Theme(GameObject fx, string artSheet)
        {
            ThemeAs(fx, ThemeOf(artSheet));
        }

        // Like Theme, and also gives body-only contacts that destroy the
        // projectile but spawn nothing a silent element puff.
        public static void ThemeProjectile(GameObject fx, string artSheet)
        {
            if (fx == null) return;
            string key = ThemeOf(artSheet);
            try
            {
                Rewire(fx, key, true);
                DamageEffect d = fx.GetComponent<DamageEffect>();
                if (d == null || d.m_contactData == null) return;
                foreach (ContactData c in d.m_contactData)
                    if (c != null && c.m_spawnOnHit == null && c.m_destroyOnHit &&
                        !HitsWalls(c.m_layerMask) && HitsBodies(c.m_layerMask))
                        c.m_spawnOnHit = Puff(key, false, null, true);
            }
            catch (Exception e) { FurtherCore.Log.LogError("ImpactFx.ThemeProjectile " + fx.name + ": " + e); }
        }

        // A body hit is any contact that can touch the player.
        private static bool HitsBodies(LayerMask m)
        {
            int player = LayerMask.NameToLayer("DamagablePlayer");
            int playerBase = LayerMask.NameToLayer("PlayerBase");
            return (player >= 0 && (m.value & (1 << player)) != 0) ||
                   (playerBase >= 0 && (m.value & (1 << playerBase)) != 0);
        }

        public static void ThemeAs(GameObject fx, string key)
        {
            if (fx == null) return;
            try { Rewire(fx, key ?? Neutral, true); }
            catch (Exception e) { FurtherCore.Log.LogError("ImpactFx.Theme " + fx.name + ": " + e); }
        }

        private static void Rewire(GameObject fx, string key, bool log)
        {
            int made = 0;
            foreach (DamageEffect d in fx.GetComponentsInChildren<DamageEffect>(true))
            {
                if (d.m_contactData != null)
                {
                    foreach (ContactData c in d.m_contactData)
                    {
                        if (c == null || c.m_spawnOnHit == null) continue;
                        int kind = Kind(c.m_spawnOnHit);
                        if (kind == 1)
                        {
                            c.m_spawnOnHit = null;
                            made++;
                        }
                        else if (kind == 0)
                        {
                            c.m_spawnOnHit = Puff(key, HitsWalls(c.m_layerMask), c.m_spawnOnHit);
                            made++;
                        }

                    }
                    // The effect's own spawn-on-hit gets the same treatment.
                    if (d.m_spawnOnHit != null)
                    {
                        int kind = Kind(d.m_spawnOnHit);
                        if (kind == 1) d.m_spawnOnHit = null;
                        else if (kind == 0) d.m_spawnOnHit = Puff(key, false, d.m_spawnOnHit);
                    }
                }
            }
            if (log && made > 0)
                FurtherCore.Log.LogInfo("ImpactFx: " + fx.name + " -> " + key + " (" +
                                        made + " contact" + (made == 1 ? ")" : "s)"));
        }
    }
}
