/*
 * Registers a god described by a GodDef as a new Deity and returns it. It builds the god's own
 * units, then adds its tips and pause page, then builds the Deity by copying sounds, the win
 * animation and fallbacks from a vanilla deity. The new deity is inserted into the shared library
 * ahead of the first trial deity. Each name is built once; the public name and art tables record
 * every deity that was built.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.UI;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Gods
{
    // Builds a Deity from a GodDef and slots it into the library ahead of the trial deities:
    // sounds and win animation come from a vanilla deity, the text from the def.
    public static class DeityFactory
    {
        /// <summary>
        /// BuiltNames keeps registration order; ArtByName maps each god's name to its portraitArt
        /// key.
        /// </summary>
        public static readonly List<string> BuiltNames = new List<string>();
        public static readonly Dictionary<string, string> ArtByName = new Dictionary<string, string>();

        /// <summary>
        /// Keyed by def.name, so a second def with the same name gets the first deity back.
        /// </summary>
        static readonly Dictionary<string, Deity> s_built = new Dictionary<string, Deity>();

        public static Deity Register(GodDef def)
        {
         Deity existing;
         // A repeat name returns the earlier deity, and its monsters and tips are not added again.
         if (s_built.TryGetValue(def.name, out existing))
         {
            FurtherCore.Log.LogWarning("God " + def.name + " is already registered");
            return existing;
         }

         // Units are built before the deity, so starters that name them resolve through
         // MonsterFactory.Built.
         if (def.monsters != null)
            BuildMonsters(def);
         AddTips(def);

         Deity d = Build(def);
         s_built[def.name] = d;
         return d;
        }

        // The god's own units: the perk runs after each unit's own customize, then the
        // evolutions are linked.
        static void BuildMonsters(GodDef def)
        {
         foreach (MonsterDef md in def.monsters)
         {
            if (def.perk != null)
            {
                Action<GameObject, Player> own = md.customize;
                Action<GameObject, Player> perk = def.perk;
                // The old customize and the perk are copied into locals first; a closure that read
                // md.customize would call itself.
                md.customize = (go, p) => { if (own != null) own(go, p); perk(go, p); };
            }
            MonsterFactory.Build(md);
         }
         // Linking waits until every unit of the def is built, so an evolution can name a sibling
         // unit.
         MonsterFactory.LinkEvolutions(def.monsters);
        }

        static void AddTips(GodDef def)
        {
         if (def.tips != null)
            foreach (KeyValuePair<string, MonsterTip> kv in def.tips)
               TipRegistry.Add(kv.Key, kv.Value, def.pausePage != null ? def.pausePage.id : null);
         if (def.pausePage != null)
            TipRegistry.AddTopic(def.pausePage);
        }

        static Deity Build(GodDef def)
        {
         List<Deity> lib = SystemDeity.GetDeities();
         // If copySoundsFrom names no deity, the first deity in the library supplies sounds, win
         // animation, portrait and win text.
         Deity comp = SystemDeity.GetDeity(def.copySoundsFrom) ?? lib[0];

         Deity d = new Deity();

         // Identity and voice.
         R.Set(d, "m_name", def.name);
         R.Set(d, "m_text", def.text);
         R.Set(d, "m_textFlavour", def.flavour);
         R.Set(d, "m_winText", def.winText ?? R.Get<string>(comp, "m_winText"));

         R.Set(d, "m_soundSelected", R.Get<AudioCue>(comp, "m_soundSelected"));
         R.Set(d, "m_winHeroAnimation", R.Get<exSpriteAnimClip>(comp, "m_winHeroAnimation"));

         // Opening loadout.
         R.Set(d, "m_gold", def.gold);
         R.Set(d, "m_heroStatModifiers", new List<HeroStatModifier>());
         R.Set(d, "m_startingPowerups", new Powerup[0]);
         R.Set(d, "m_startingWeapon", null);

         // Modifiers: the def's own, else those of the deity named in copyModifiersFrom, else none.
         Deity modifiersFrom = def.copyModifiersFrom != null ? SystemDeity.GetDeity(def.copyModifiersFrom) : null;
         // Example: with def.modifiers null and copyModifiersFrom naming a known deity, that
         // deity's array is used; with both null, the array is empty.
         R.Set(d, "m_modifiers", def.modifiers ?? (modifiersFrom != null
             ? R.Get<PlayerModifier[]>(modifiersFrom, "m_modifiers")
             : new PlayerModifier[0]));

         // Opening units: mod-built first, else vanilla.
         List<GameObject> starters = new List<GameObject>();
         foreach (string mname in def.startingMonsters ?? new string[0])
         {
            Player p;
            // A starter that is neither mod-built nor vanilla is logged and skipped, so the array
            // can be shorter than the def's list.
            if (!MonsterFactory.Built.TryGetValue(mname, out p))
               p = MonsterFactory.FindVanilla(mname);
            if (p != null) starters.Add(p.gameObject);
            else FurtherCore.Log.LogWarning("God starter missing: " + mname);
         }
         R.Set(d, "m_startingMonsters", starters.ToArray());

         // Portrait art: the god's own sprite set if it has one, else the copied vanilla clip.
         SpriteSheet sheet = SpriteSheets.Get(def.portraitArt);
         exSpriteAnimClip vanilla = R.Get<exSpriteAnimClip>(comp, "m_portrait");
         exSpriteAnimClip clip = null;
         if (sheet != null)
         {
            // The clip uses the sheet's Portrait frames when it has them, else its Idle frames.
            clip = SpriteSheets.MakeClip(sheet, sheet.Has("Portrait") ? "Portrait" : "Idle", null,
                                         "ModDeity_" + def.name);
         }
         if (clip == null)
         {
            clip = vanilla;
         }
         else
         {
            // A clip of 4 frames loops; a single frame takes the vanilla portrait's wrap mode, or
            // Clamp if there is none.
            clip.wrapMode = clip.frameInfos.Count > 1 ? WrapMode.Loop
                          : (vanilla != null ? vanilla.wrapMode : WrapMode.Clamp);
         }
         R.Set(d, "m_portrait", clip);

         // Insert before the first trial deity; trials stay trials.
         int index = Insert(d);
         BuiltNames.Add(def.name);
         ArtByName[def.name] = def.portraitArt;

         FurtherCore.Log.LogInfo("Registered deity " + def.name + " at index " + index +
                                 " with " + starters.Count + " starters");
         return d;
        }

        public static int Insert(Deity d)
        {
         List<Deity> lib = SystemDeity.GetDeities();
         // Example: for a library of A, B, T1, T2 where only T1 and T2 are trials, i is 2; with no
         // trials the deity goes last.
         int i = lib.FindIndex(delegate (Deity x) { return x.GetIsTrial(); });
         if (i < 0)
            i = lib.Count;
         lib.Insert(i, d);
         return i;
        }
    }
}
