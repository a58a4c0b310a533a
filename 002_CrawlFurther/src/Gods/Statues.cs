/*
 * Adds the mod's final-tier monsters to the monster statue spawn group and gives each one a statue
 * animation drawn from the mod's sheets. Register finds the asset-level statue group and resolves
 * the sheet ids in Sheets. It drops entries that Exclude rejects, then walks the finals that
 * MonsterFactory built. Each final gets a statue clip from GiveStatueClip, and a spawn entry
 * cloned from the group's first item, with the Chance value. Finals that are excluded still get
 * the clip but no entry. Finals with no matching statue frame get neither, and their names are
 * logged together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Gods {
    // Mod finals stand as monster statues. Their statue animations are
    // swapped here: the statue clip is built from the monster's own one,
    // and the frames come from the mod sheet.
    public static class Statues {
        /// <summary>
        /// Sheet ids searched for statue frames; when several hold the same frame, the earliest
        /// listed sheet is used, because GiveStatueClip takes the first match.
        /// </summary>
        public static readonly List<string> Sheets = new List<string>();

        // Spawn chance of an added finale statue.
        public static float Chance = 30f;

        // Decides which finals are left out of the statue group. A statue
        // with no frame sheet is left out too.
        public static Func<string, bool> Exclude;

        // Must run after MonsterFactory.Register, which builds the finals.
        public static void Register() {
            SpawnGroup statues = null;
            // FindObjectsOfTypeAll also returns assets that are not in any scene; a prefab asset's
            // scene is not valid, so the first group with that name outside a scene is the one
            // edited.
            foreach (SpawnGroup g in Resources.FindObjectsOfTypeAll<SpawnGroup>()) {
                if (g.gameObject.name != "EnemyGroupStatue") continue;
                if (g.gameObject.scene.IsValid()) continue;    // skip scene copies
                statues = g;
                break;
            }
            if (statues == null) {
                FurtherCore.Log.LogWarning("Statues: EnemyGroupStatue not found");
                return;
            }
            // The group needs at least one entry, because the first entry is the template every
            // added entry is cloned from.
            List<SpawnItem> items = R.Get<List<SpawnItem>>(statues, "m_items");
            if (items == null || items.Count == 0) {
                FurtherCore.Log.LogWarning("Statues: statue group is empty");
                return;
            }
            List<SpriteSheet> sheets = new List<SpriteSheet>();
            foreach (string id in Sheets) {
                SpriteSheet s = SpriteSheets.Get(id);
                if (s != null) sheets.Add(s);
                else FurtherCore.Log.LogWarning("Statues: statue sheet " + id + " missing");
            }
            // Null entries and entries without an object are kept; only those whose object name
            // Exclude accepts are removed.
            items.RemoveAll(delegate (SpawnItem i) {
                return i != null && i.m_object != null && Excluded(i.m_object.name);
            });
            // Cloning the template keeps all its other spawn settings; only the object and the
            // chance are overwritten below.
            SpawnItem template = items[0];
            int added = 0;
            List<string> noStatue = new List<string>();
            // Tier maps a prefab name to its tier; the built monster is found by matching its game
            // object name to that key, and names with no built monster are skipped.
            foreach (KeyValuePair<string, int> kv in MonsterFactory.Tier) {
                if (kv.Value < 3) continue;                  // finals only
                Player mod = null;
                foreach (Player b in MonsterFactory.Built.Values) {
                    if (b == null || b.gameObject.name != kv.Key) continue;
                    mod = b;
                    break;
                }
                if (mod == null) continue;
                if (Excluded(kv.Key)) {
                    GiveStatueClip(mod, sheets);             // the base game spawns it
                    continue;
                }
                if (!GiveStatueClip(mod, sheets)) {
                    noStatue.Add(kv.Key);                    // no sheet - keep it out
                    continue;
                }
                // Entries are compared by object reference, so a second Register run adds nothing
                // twice; GiveStatueClip also returns early when the clip is already in place.
                if (items.Exists(delegate (SpawnItem i) {
                        return i != null && i.m_object == mod.gameObject;
                    })) continue;                            // already in the group
                SpawnItem entry = R.Clone(template);
                entry.m_object = mod.gameObject;
                entry.m_chance = Chance;
                items.Add(entry);
                ++added;
            }
            FurtherCore.Log.LogInfo("Statues: " + added + " mod finals can appear as monster statues");
            if (noStatue.Count > 0)
                FurtherCore.Log.LogWarning("Statues: no statue frame for " +
                    string.Join(", ", noStatue.ToArray()) + "; left out of the statue group");
        }

        /// <summary>
        /// With no Exclude predicate set, nothing is excluded.
        /// </summary>
        public static bool Excluded(string prefabName) {
            return Exclude != null && Exclude(prefabName);
        }

        // The art a monster draws: the first frame of any of its clips.
        private static string ArtSheetOf(Player p) {
            // Fields are tried in this order; the first clip whose first frame's atlas maps to a
            // known sheet decides. For example, an empty idle clip and a portrait clip from sheet
            // "a" give "a".
            string[] fields = {"m_animationIdle", "m_portraitAnim", "m_animationRun"};
            foreach (string f in fields) {
                exSpriteAnimClip clip = R.Get<exSpriteAnimClip>(p, f);
                if (clip == null || clip.frameInfos == null || clip.frameInfos.Count == 0)
                    continue;
                SpriteSheet s = SpriteSheets.ByAtlas(clip.frameInfos[0].atlas);
                if (s != null) return s.id;
            }
            return null;
        }

        // Keeps the monster's own clip so the shape and the radius are
        // exactly those of that prefab, and only draws the mod's frames.
        // Returns false if the monster has no statue sheet.
        private static bool GiveStatueClip(Player p, List<SpriteSheet> sheets) {
            // The frame looked up is "Statue_" plus the art sheet id, and the new clip is named
            // "ModStatue_" plus the same id.
            string art = ArtSheetOf(p);
            if (art == null) return false;
            SpriteSheet sheet = sheets.Find(delegate (SpriteSheet s) {
                return s.Has("Statue_" + art);
            });
            if (sheet == null) return false;
            string clipName = "ModStatue_" + art;
            exSpriteAnimClip existing = p.GetAnimationStatue();
            // A clip already carrying the mod name means this monster was handled before, so the
            // call reports success without rebuilding.
            if (existing != null && existing.name == clipName) return true;
            // The monster's current statue clip is passed as the base for the new clip, together
            // with the sheet and frame name.
            exSpriteAnimClip clip = SpriteSheets.MakeClip(sheet, "Statue_" + art,
                existing, clipName);
            if (clip == null) return false;
            clip.wrapMode = WrapMode.Loop;
            // The mod statue clips carry no events.
            clip.eventInfos = new List<exSpriteAnimClip.EventInfo>();
            // Only after a clip is built does the monster's statue field change; every false
            // return above leaves it untouched.
            R.Set(p, "m_animationStatue", clip);
            return true;
        }
    }
}
