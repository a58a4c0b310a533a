/*
 * Builds statue spawn entries for mod monsters from whatever MonsterFactory has built when
 * Register is called. Register finds the statue SpawnGroup prefab, takes its item list by
 * reflection and edits that list in place. It resolves the Sheets names once, drops excluded
 * items, and then clones the group's first remaining item for each new monster. GiveStatueClip,
 * with ArtSheetOf, decides whether a monster has a statue frame; monsters without one are logged
 * instead of added.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Gods
{
    // Mod finals as monster statues: each built monster of tier 3 or more gets
    // a statue clip made from a sheet named in Sheets (ArtSheetOf traces the
    // prefab's art back to its sheet), and the statue group's item list gains
    // a spawn item for it with Chance. Prefabs that Exclude names are dropped
    // from the group and only get the clip.
    public static class Statues
    {
        /// <summary>
        /// Written into each added item's m_chance.
        /// </summary>
        public static float Chance = 30f;
        /// <summary>
        /// Null excludes nothing.
        /// </summary>
        public static Func<string, bool> Exclude;
        /// <summary>
        /// Searched in order, and the first sheet holding a "Statue_" frame for the art wins.
        /// </summary>
        public static readonly List<string> Sheets = new List<string>();

        public static void Register()
        {
            SpawnGroup group = null;
            SpawnGroup[] groups = Resources.FindObjectsOfTypeAll<SpawnGroup>();
            for (int i = 0; i < groups.Length; i++)
            {
                // A group whose scene isn't valid is the prefab asset and not a placed instance,
                // so later spawns of the group see these changes.
                if (groups[i].gameObject.name == "EnemyGroupStatue" && !groups[i].gameObject.scene.IsValid())
                {
                    group = groups[i];
                    break;
                }
            }
            if (group == null)
            {
                FurtherCore.Log.LogWarning("Statues: EnemyGroupStatue not found");
                return;
            }
            // The list is edited in place, so removals and additions land in the group itself.
            List<SpawnItem> items =
                R.Get<List<SpawnItem>>(group, "m_items");
            // Nothing is done without at least one item, because an item is needed as the clone
            // template.
            if (items == null || items.Count == 0)
            {
                FurtherCore.Log.LogWarning("Statues: statue group is empty");
                return;
            }
            List<SpriteSheet> sheets = new List<SpriteSheet>();
            foreach (string name in Sheets)
            {
                SpriteSheet sheet = SpriteSheets.Get(name);
                if (sheet != null)
                {
                    sheets.Add(sheet);
                }
                else
                {
                    FurtherCore.Log.LogWarning(
                        "Statues: statue sheet " + name + " missing");
                }
            }
            items.RemoveAll(delegate(SpawnItem i)
            {
                return i != null && i.m_object != null
                    && Excluded(i.m_object.name);
            });
            // Clones copy the template's other settings; only the object and the chance are
            // replaced.
            SpawnItem template = items[0];
            int added = 0;
            List<string> missing = new List<string>();
            // Tier maps prefab names to tiers; the matching built monster is found by its
            // GameObject name.
            foreach (KeyValuePair<string, int> t in MonsterFactory.Tier)
            {
                if (t.Value < 3)
                {
                    continue;
                }
                Player p = null;
                foreach (Player q in MonsterFactory.Built.Values)
                {
                    if (q != null && q.gameObject.name == t.Key)
                    {
                        p = q;
                        break;
                    }
                }
                if (p == null)
                {
                    continue;
                }
                // Excluded monsters still get the clip, so they have a statue animation, but they
                // get no spawn item.
                if (Excluded(t.Key))
                {
                    GiveStatueClip(p, sheets);
                    continue;
                }
                if (!GiveStatueClip(p, sheets))
                {
                    missing.Add(t.Key);
                    continue;
                }
                // A monster already in the group is skipped, so a second Register adds no
                // duplicates.
                if (items.Exists(delegate(SpawnItem i)
                {
                    return i != null && i.m_object == p.gameObject;
                }))
                {
                    continue;
                }
                SpawnItem item = R.Clone<SpawnItem>(template);
                item.m_object = p.gameObject;
                item.m_chance = Chance;
                items.Add(item);
                added++;
            }
            FurtherCore.Log.LogInfo("Statues: " + added
                + " mod finals can appear as monster statues");
            if (missing.Count > 0)
            {
                FurtherCore.Log.LogWarning(
                    "Statues: no statue frame for " + string.Join(", ",
                        missing.ToArray())
                    + "; left out of the statue group");
            }
        }

        // Names a prefab cannot be told from an identically named original with.
        public static bool Excluded(string prefabName)
        {
            return Exclude != null && Exclude(prefabName);
        }

        // The art a monster is made of: the sheet behind the first frame of
        // its idle, portrait or run animation, whichever is found first.
        private static string ArtSheetOf(Player p)
        {
            string[] clips = { "m_animationIdle", "m_portraitAnim",
                "m_animationRun" };
            for (int c = 0; c < clips.Length; c++)
            {
                // Fields are read by name; the first clip that has frames and whose first frame's
                // atlas maps to a known sheet decides the art.
                exSpriteAnimClip clip =
                    R.Get<exSpriteAnimClip>(p, clips[c]);
                if (clip == null || clip.frameInfos == null
                    || clip.frameInfos.Count == 0)
                {
                    continue;
                }
                SpriteSheet sheet =
                    SpriteSheets.ByAtlas(clip.frameInfos[0].atlas);
                if (sheet != null)
                {
                    return sheet.id;
                }
            }
            return null;
        }

        private static bool GiveStatueClip(Player p,
            List<SpriteSheet> sheets)
        {
            string art = ArtSheetOf(p);
            if (art == null)
            {
                return false;
            }
            // For art id X, the sheet must hold a frame named "Statue_X", and the clip is named
            // "ModStatue_X".
            SpriteSheet sheet = sheets.Find(delegate(SpriteSheet s)
            {
                return s.Has("Statue_" + art);
            });
            if (sheet == null)
            {
                return false;
            }
            string clipName = "ModStatue_" + art;
            exSpriteAnimClip src = p.GetAnimationStatue();
            // The prefab already carries this clip, so nothing is rebuilt.
            if (src != null && src.name == clipName)
            {
                return true; // reused prefab instance
            }
            // Builds the clip from the sheet's frame, passing the monster's existing statue clip,
            // which may be null.
            exSpriteAnimClip clip = SpriteSheets.MakeClip(sheet,
                "Statue_" + art, src, clipName);
            if (clip == null)
            {
                return false;
            }
            clip.wrapMode = WrapMode.Loop;
            // An empty event list replaces any events the clip had.
            clip.eventInfos = new List<exSpriteAnimClip.EventInfo>();
            // Written back by reflection, since the statue clip field is read through
            // GetAnimationStatue.
            R.Set(p, "m_animationStatue", clip);
            return true;
        }
    }
}
