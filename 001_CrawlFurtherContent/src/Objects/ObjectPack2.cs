/*
 * Registers seventeen floor objects with ObjectKit and adds eight journal secrets. Each object is
 * an ObjectDef whose callbacks (canUse, onUse, onSpawned, customize) hold its behaviour. Register
 * first runs BuildFx, which fills the shared effect templates, floor tiles, reel symbols, glyphs,
 * lever props and status indicators. The handlers later spawn these through Fx and Child and
 * remove them through Kill. Objects that keep state between uses carry a MonoBehaviour brain that
 * Brain<T> fetches or adds and onSpawned resets, and one-shot sequences run as coroutines on the
 * ModObject. Gold, healing, tips and secrets go through small shared helpers, and the wishing-well
 * count is kept in its own BepInEx config file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using CrawlFurther.Content.Items;
using CrawlFurther.Content.Secrets;
using CrawlFurther.Objects;
using CrawlFurther.UI;

namespace CrawlFurther.Content.Objects
{
    using Secrets = CrawlFurther.UI.Secrets;

    // PLAYGROUND, part two: seventeen objects for the floors. A jukebox, a disco
    // floor that feeds a Fever, a pinata, a confetti cannon, a slot machine, a
    // fortune teller, a bounce mushroom, a firework crate, a lever puzzle with its
    // hatch, a cracked wall, a keyhole with its reliquary, a sculptor's altar for
    // the ghosts, a wishing well, a watching portrait and a golden duck.
    //
    // The slot machine pays back 2.9 gold per 5 on average: mostly nothing,
    // often a little.
    public static class ObjectPack2
    {
        // --- ids ----------------------------------------------------------
        public const string Jukebox    = "BJukebox";
        public const string Disco      = "BDiscoBall";
        public const string Pinata     = "BPinata";
        public const string Cannon     = "BConfettiCannon";
        public const string Slots      = "BSlotMachine";
        public const string Fortune    = "BFortuneTeller";
        public const string Shroom     = "BBounceShroom";
        public const string Fireworks  = "BFireworkCrate";
        public const string Levers     = "BLeverTrio";
        public const string Stash      = "BLeverStash";
        public const string Wall       = "BCrackedWall";
        public const string Keyhole    = "BKeyhole";
        public const string Reliquary  = "BReliquary";
        public const string Altar      = "BSculptorAltar";
        public const string Well       = "BWishingWell";
        public const string Portrait   = "BPortrait";
        public const string Duck       = "BGoldenDuck";

        /// <summary>
        /// The seventeen ids Register defines, counting the Hidden Hatch and Golden Reliquary,
        /// which only other objects spawn. Built counts how many of these ObjectKit built, and
        /// SelfCheck reports each one that is missing, so a new object needs its id here as well as
        /// its Reg method.
        /// </summary>
        public static readonly string[] Ids =
        {
            Jukebox, Disco, Pinata, Cannon, Slots, Fortune, Shroom, Fireworks,
            Levers, Stash, Wall, Keyhole, Reliquary, Altar, Well, Portrait, Duck
        };

        // --- the secret jar (ObjB) ----------------------------------------
        public const string SecJackpot  = "ObjBJackpot";
        /// <summary>
        /// Secret ids for the journal entries added in RegSecrets. SelfCheck only inspects secrets
        /// in group "Objects" whose id starts with "ObjB", so every id in this list keeps that
        /// prefix.
        /// </summary>
        public const string SecLevers   = "ObjBLevers";
        public const string SecWall     = "ObjBCrackedWall";
        public const string SecKeyhole  = "ObjBKeyhole";
        public const string SecAltar    = "ObjBSculptorAltar";
        public const string SecWell     = "ObjBWellSpirit";
        public const string SecPortrait = "ObjBPortrait";
        public const string SecDuck     = "ObjBGoldenDuck";

        /// <summary>
        /// SlotCost is both the gold the machine charges per pull and the bar that SelfCheck holds
        /// the average payout under. SlotPulls caps the pulls per machine, after which Spin marks
        /// it spent.
        /// </summary>
        public const int SlotCost = 5;
        public const int SlotPulls = 8;
        /// <summary>
        /// FortuneCost is also reused as the refund that both a lucky fortune and a wishing-well
        /// wish pay to an unhurt hero.
        /// </summary>
        public const int FortuneCost = 3;
        public const int FortuneReads = 3;
        /// <summary>
        /// WellCoinsForSpirit is compared against the all-runs coin total, not against the tosses
        /// at one well. WellTosses is the use count of a single well.
        /// </summary>
        public const int WellCoinsForSpirit = 100;
        public const int WellTosses = 10;
        /// <summary>
        /// A Disco round lasts 20 s. The first beat falls 0.4 s in and the next ones every 0.6 s,
        /// which gives 33 beats: (20 - 0.4) / 0.6 = 32.7, rounded up because the beat at 0.4 s also
        /// counts. The DiscoBeat value is also used as the slot reels' blur time and as the well's
        /// cooldown.
        /// </summary>
        public const float DiscoTime = 20f;
        public const float DiscoBeat = 0.6f;
        /// <summary>
        /// Fever multiplies speed by 1.2 and special-attack cooldown by 0.85 for 8 s. The
        /// FeverSpeed value of 1.2 also serves as the shroom's rearm time and the slot machine's
        /// wait before it shuts down.
        /// </summary>
        public const float FeverTime = 8f;
        public const float FeverSpeed = 1.2f;
        public const float FeverCooldown = 0.85f;
        /// <summary>
        /// Party Time from the confetti cannon gives a 1.15 speed multiplier for 10 s. PartyTime's
        /// value is also the height offset of the Fever sparkle.
        /// </summary>
        public const float PartyTime = 10f;
        public const float PartySpeed = 1.15f;
        /// <summary>
        /// CannonReach is the blast radius in world units, measured from the cannon's base point in
        /// front of the barrel, not from the muzzle.
        /// </summary>
        public const float CannonReach = 46f;
        /// <summary>
        /// FuseTime is the delay between lighting the crate and the first rocket leaving it.
        /// </summary>
        public const float FuseTime = 2f;
        public const float RocketHero = 1.0f;     // hero sparks hit monsters
        public const float RocketTrap = 0.5f;     // trap sparks hit the hero
        /// <summary>
        /// StatueLegendary is the chance passed to SpawnSecretStatue, so 0.05 is a 5% chance per
        /// carving. StillTime is how many seconds the hero must stand still before the portrait
        /// opens.
        /// </summary>
        public const float StatueLegendary = 0.05f;
        public const float StillTime = 5f;
        /// <summary>
        /// DuckRoomChance is the duck's per-room spawn chance; its weight is 0, so this chance is
        /// its only way onto a floor.
        /// </summary>
        public const float DuckRoomChance = 0.002f;

        // --- fx -----------------------------------------------------------
        static GameObject s_notes, s_confetti, s_rain, s_gold, s_blast, s_rocket, s_spores,
            s_coins, s_spirit, s_card, s_sparkle, s_dust, s_jackpot, s_statueForm;
        /// <summary>
        /// Floor-tile templates keyed "Off", "Pink", "Cyan", "Gold", "Lime" and "Beat". DiscoBrain
        /// reads them directly with the indexer, so any colour it names must exist here.
        /// </summary>
        static readonly Dictionary<string, GameObject> s_tiles = new Dictionary<string, GameObject>();
        /// <summary>
        /// Reel templates keyed by symbol name plus "Blur". SlotBrain.Show looks them up with
        /// TryGetValue and leaves the reel empty for an unknown name.
        /// </summary>
        static readonly Dictionary<string, GameObject> s_symbols = new Dictionary<string, GameObject>();
        /// <summary>
        /// Plaque glyphs keyed "Sun", "Moon", "Star", and their floor scratches keyed "ScratchSun"
        /// and so on.
        /// </summary>
        static readonly Dictionary<string, GameObject> s_glyphs = new Dictionary<string, GameObject>();
        static GameObject s_leverUp, s_leverDown;
        /// <summary>
        /// One burst template per colour in FwColours. The hero set and the trap set differ only in
        /// the damage passed to TimedHit (RocketHero against RocketTrap), and Rocket picks a colour
        /// by rocket index modulo 4.
        /// </summary>
        static readonly GameObject[] s_fwHero = new GameObject[4];
        static readonly GameObject[] s_fwTrap = new GameObject[4];
        static readonly string[] FwColours = { "Pink", "Gold", "Cyan", "Lime" };

        // --- indicators ---------------------------------------------------
        static StatusOverlayDef[] s_groove;   // dots above head, count 1..4
        /// <summary>
        /// Status overlays: s_fever marks an active Disco Fever and s_hat marks Party Time. Each is
        /// turned off again by the expiry callback of the buff that set it.
        /// </summary>
        static StatusOverlayDef s_fever;
        static StatusOverlayDef s_hat;

        /// <summary>
        /// Calm limits quieter objects (pinata, slots, fortune teller, well, portrait, levers,
        /// keyhole) to merchant, arcane and start rooms; Rooms allows any room.
        /// </summary>
        const ObjRoom Calm = ObjRoom.Merchant | ObjRoom.Arcane | ObjRoom.Start;
        const ObjRoom Rooms = ObjRoom.Any;

        /// <summary>
        /// The pivot pixel for each effect sheet, applied by Pin when a template is built. Sheets
        /// missing from this table, such as the indicator sheets, keep whatever origin Strike gives
        /// them by default.
        /// </summary>
        static Dictionary<string, Vector2> Origin = new Dictionary<string, Vector2>
        {
            { "FxObjBDanceTile", new Vector2(9, 6) },
            { "FxObjBSlotSymbols", new Vector2(4, 4) },
            { "FxObjBLever", new Vector2(10, 9) },
            { "FxObjBGlyphs", new Vector2(4, 3) },
            { "FxObjBNotes", new Vector2(13, 26) },
            { "FxObjBConfetti", new Vector2(38, 31) },
            { "FxObjBConfettiBlast", new Vector2(47, 22) },
            { "FxObjBRocket", new Vector2(14, 3) },
            { "FxObjBFirework", new Vector2(17, 24) },
            { "FxObjBSpores", new Vector2(13, 11) },
            { "FxObjBCoins", new Vector2(24, 15) },
            { "FxObjBWellSpirit", new Vector2(20, 35) },
            { "FxObjBCard", new Vector2(6, 25) },
            { "FxObjBSparkle", new Vector2(14, 21) },
            { "FxObjBDust", new Vector2(20, 10) },
            { "FxObjBJackpot", new Vector2(28, 29) },
            { "FxObjBStatueForm", new Vector2(8, 25) },
        };

        /// <summary>
        /// Sets a template's art origin from Origin. It quietly does nothing for a null object or a
        /// sheet with no entry.
        /// </summary>
        static void Pin(GameObject go, string sheet)
        {
            Vector2 o;
            if (go != null && Origin.TryGetValue(sheet, out o))
                Strike.ArtAt(go, sheet, (int)o.x, (int)o.y);
        }

        // A little stage prop. hold: play that clip and stay on it once done.
        static GameObject Vis(string name, string sheet, string anim, bool loop = false,
                              float life = 0f, bool child = false, bool thenHold = false,
                              string hold = null)
        {
            GameObject go;
            // The hold path builds its own clip: anim plays once and then hands over to the hold
            // clip, so the prop stays in its final pose. The lever's "Pull" followed by "Down" is
            // the only caller of this path.
            if (hold != null)
            {
                SpriteSheet sh = SpriteSheets.Get(sheet);
                // Both clips must exist on the sheet. Otherwise the template is null, and the
                // later Child calls and SelfCheck see it as missing rather than getting a
                // half-built prop.
                if (sh == null || !sh.Has(anim) || !sh.Has(hold))
                {
                    Plugin.Log.LogWarning("ObjectsB: missing " + sheet + "/" + anim);
                    return null;
                }
                exSpriteAnimClip clip = new ClipBuilder(sh, anim, name + "Clip")
                    .Once().Then(hold, 400).Build();
                go = FxFactory.Visual(name, sh, clip, false, 0f);
                FxFactory.SetEffect(go, false, 0f, 0f, 0f, null, null, null, null, null);
            }
            else
                go = FxKit.Visual(name, sheet, anim, loop, life);
            if (go == null)
                return null;
            Pin(go, sheet);
            // The first flag passed to SetEffect is true only for a prop that neither loops, nor
            // has a life, nor holds a final clip.
            FxFactory.SetEffect(go, !loop && life <= 0f && hold == null, life, 0f, 0f,
                                null, null, false, null, false);
            DepthHandler depth = go.GetComponent<DepthHandler>();
            // Props that will be parented under an object lose their DepthHandler, so they keep
            // the z that Child sets. Free-standing effects keep it and get a -30 height offset
            // instead.
            if (child)
            {
                if (depth != null)
                    UnityEngine.Object.DestroyImmediate(depth);
            }
            else if (depth != null)
                depth.m_heightOffset = -30f;
            FxKit.NoTint(go);
            return go;
        }

        /// <summary>
        /// Spawns one copy of a template at a world point. flipX mirrors it by a -1 x scale, and
        /// the else branch resets the scale to one because a spawned copy may come back with an
        /// earlier mirror. A null template or a failed spawn returns null, so callers never need
        /// their own checks.
        /// </summary>
        public static GameObject Fx(GameObject tmpl, Vector2 p, bool flipX = false)
        {
            if (tmpl == null)
                return null;
            GameObject go = null;
            try
            {
                go = tmpl.Spawn(new Vector3(p.x, p.y, 0f), Quaternion.identity);
                if (go != null && flipX)
                    go.transform.localScale = new Vector3(-1f, 1f, 1f);
                else if (go != null)
                    go.transform.localScale = Vector3.one;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("ObjectsB fx: " + ex.Message);
            }
            return go;
        }

        /// <summary>
        /// Spawns a template under a parent at a local offset. z defaults to -0.05; the disco tiles
        /// pass 90, the beat flash 89 and the lever scratches 90. It returns null when the template
        /// or the parent is missing, and every brain stores the result as is and later hands it to
        /// Kill.
        /// </summary>
        static GameObject Child(GameObject tmpl, Transform parent, float x, float y, float z = -0.05f)
        {
            if (tmpl == null || parent == null)
                return null;
            GameObject go = null;
            try
            {
                go = tmpl.Spawn(parent.position, Quaternion.identity, parent);
                if (go != null)
                {
                    go.transform.localPosition = new Vector3(x, y, z);
                    go.transform.localScale = Vector3.one;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("ObjectsB child: " + ex.Message);
            }
            return go;
        }

        /// <summary>
        /// Despawns an object if it is active. Null, already inactive and failing objects are all
        /// ignored, so the brains can call it on empty or stale slots without checks.
        /// </summary>
        static void Kill(GameObject go)
        {
            if (go == null)
                return;
            try
            {
                if (go.activeSelf)
                    go.Despawn();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds every template and indicator once. Register calls it before any object is
        /// registered, and the handlers only read the static fields afterwards.
        /// </summary>
        static void BuildFx()
        {
            s_notes = Vis("ModObjBNotes", "FxObjBNotes", "Float");
            s_confetti = Vis("ModObjBConfetti", "FxObjBConfetti", "Burst");
            s_gold = Vis("ModObjBConfettiGold", "FxObjBConfetti", "Gold");
            s_rain = Vis("ModObjBConfettiRain", "FxObjBConfetti", "Rain", true, 6f);
            s_blast = Vis("ModObjBConfettiBlast", "FxObjBConfettiBlast", "Blast");
            s_rocket = Vis("ModObjBRocket", "FxObjBRocket", "Fly", true);
            s_spores = Vis("ModObjBSpores", "FxObjBSpores", "Puff");
            s_coins = Vis("ModObjBCoins", "FxObjBCoins", "Burst");
            s_spirit = Vis("ModObjBWellSpirit", "FxObjBWellSpirit", "Rise");
            s_card = Vis("ModObjBCard", "FxObjBCard", "Pop");
            s_sparkle = Vis("ModObjBSparkle", "FxObjBSparkle", "Twinkle");
            s_dust = Vis("ModObjBDust", "FxObjBDust", "Puff");
            s_jackpot = Vis("ModObjBJackpot", "FxObjBJackpot", "Flash");
            s_statueForm = Vis("ModObjBStatueForm", "FxObjBStatueForm", "Form");
            // Looping floor tiles, built as children (no DepthHandler), one per colour plus "Off".
            string[] cols = { "Off", "Pink", "Cyan", "Gold", "Lime" };
            foreach (string c in cols)
                s_tiles[c] = Vis("ModObjBTile" + c, "FxObjBDanceTile", c, true, 0f, true);
            // The beat flash is a one-shot child, so it is not a looping tile like the others.
            s_tiles["Beat"] = Vis("ModObjBTileBeat", "FxObjBDanceTile", "Beat", false, 0f, true);
            string[] syms = { "Bone", "Coin", "Heart", "Skull", "Crown" };
            foreach (string s in syms)
                s_symbols[s] = Vis("ModObjBSym" + s, "FxObjBSlotSymbols", s, true, 0f, true);
            // "Blur" is the spinning-reel frame that Spin shows before the real symbols land.
            s_symbols["Blur"] = Vis("ModObjBSymBlur", "FxObjBSlotSymbols", "Blur", true, 0f, true);
            string[] glyphs = { "Sun", "Moon", "Star" };
            foreach (string g in glyphs)
            {
                s_glyphs[g] = Vis("ModObjBGlyph" + g, "FxObjBGlyphs", g, true, 0f, true);
                // Each glyph also gets a scratch version, which is drawn on the floor below the
                // levers to give the order.
                s_glyphs["Scratch" + g] = Vis("ModObjBScratch" + g, "FxObjBGlyphs", "Scratch" + g, true, 0f, true);
            }
            s_leverUp = Vis("ModObjBLeverUp", "FxObjBLever", "Up", true, 0f, true);
            // The pulled lever plays "Pull" once and then holds on "Down" through the hold path of
            // Vis.
            s_leverDown = Vis("ModObjBLeverDown", "FxObjBLever", "Pull", false, 0f, true, false, "Down");
            // Both firework sets reuse the troll shockwave as the base hit and swap in the
            // firework art. ArtAt re-pins them to the same origin as their Origin entry, and
            // HitBox gives every burst a 24 by 14 box.
            for (int i = 0; i < 4; i++)
            {
                s_fwHero[i] = FxKit.TimedHit("ModObjBFireworkHero" + FwColours[i], "TrollGroundPoundBigShockwave",
                    "FxObjBFirework", FwColours[i], 1, 4, RocketHero, 0.7f, null, 1f, 0f);
                s_fwTrap[i] = FxKit.TimedHit("ModObjBFireworkTrap" + FwColours[i], "TrollGroundPoundBigShockwave",
                    "FxObjBFirework", FwColours[i], 1, 4, RocketTrap, 0.7f, null, 1f, 0f);
                foreach (GameObject o in new[] { s_fwHero[i], s_fwTrap[i] })
                    if (o != null)
                    {
                        Strike.ArtAt(o, "FxObjBFirework", 17, 24);
                        Strike.HitBox(o, 24, 14, 0f, 0f);
                    }
            }
            // Four groove indicators, one per streak count. ModInd.Count picks one by the count,
            // and a count of 0 clears them.
            s_groove = new[]
            {
                ModStatus.Indicator("ModIndObjBGroove1", "FxObjBInd", "Groove1", 1f, OverlayAt.Head, false),
                ModStatus.Indicator("ModIndObjBGroove2", "FxObjBInd", "Groove2", 1f, OverlayAt.Head, false),
                ModStatus.Indicator("ModIndObjBGroove3", "FxObjBInd", "Groove3", 1f, OverlayAt.Head, false),
                ModStatus.Indicator("ModIndObjBGroove4", "FxObjBInd", "Groove4", 1f, OverlayAt.Head, false),
            };
            s_fever = ModStatus.Indicator("ModIndObjBFever", "FxObjBIndFever", "Fever", -2f, OverlayAt.Upper, false);
            s_hat = ModStatus.Indicator("ModIndObjBParty", "FxObjBInd", "Hat", 1f, OverlayAt.Head, false);
        }

        // --- small helpers ------------------------------------------------
        static Vector2 P(GameObject go) { return go != null ? (Vector2)go.transform.position : Vector2.zero; }

        /// <summary>
        /// Uses the object's own room, and when it has none (or no object is given) the room the
        /// game reports as current. It can still return null.
        /// </summary>
        static global::Room RoomOf(ModObject o)
        {
            global::Room r = o != null ? o.Room : null;
            if (r == null)
            {
                try { r = global::SystemLevel.GetCurrentRoom(); } catch { }
            }
            return r;
        }

        /// <summary>
        /// A null room, or a room that throws, counts as containing every point. Callers that pass
        /// null therefore get every player or monster.
        /// </summary>
        static bool InRoom(global::Room room, Vector2 p)
        {
            if (room == null)
                return true;
            try { return room.IsPointInRoom(p); } catch { return true; }
        }

        /// <summary>
        /// Active, living, non-ghost players with a Player component, optionally limited to a room.
        /// Bots are kept here, unlike in Say.
        /// </summary>
        static List<PlayerData> LivingIn(global::Room room)
        {
            List<PlayerData> list = new List<PlayerData>();
            PlayerData[] pds = null;
            try { pds = global::SystemPlayers.GetPlayers(); } catch { }
            if (pds == null)
                return list;
            foreach (PlayerData pd in pds)
            {
                if (pd == null || !pd.IsActive || !pd.IsAlive || pd.GameObject == null)
                    continue;
                global::Player p = pd.GameObject.GetComponent<global::Player>();
                if (p == null || ModUtil.IsGhost(p))
                    continue;
                if (!InRoom(room, pd.GameObject.transform.position))
                    continue;
                list.Add(pd);
            }
            return list;
        }

        // Live monsters in the room, bosses left out.
        static List<global::Player> MonstersIn(global::Room room)
        {
            List<global::Player> list = new List<global::Player>();
            GameObject hero = ModUtil.Hero();
            // Scans every Player in the scene. It skips the hero, ghosts, inactive objects,
            // anything under a Boss, anything without a living Health and anything outside the
            // room. What is left is treated as a monster by the cannon and the fireworks.
            foreach (global::Player p in UnityEngine.Object.FindObjectsOfType<global::Player>())
            {
                if (p == null || p.gameObject == hero || ModUtil.IsGhost(p))
                    continue;
                if (!p.gameObject.activeInHierarchy)
                    continue;
                if (p.GetComponentInParent<global::Boss>() != null)
                    continue;
                global::Health h = p.GetComponent<global::Health>();
                if (h == null || !h.IsAlive())
                    continue;
                if (!InRoom(room, p.transform.position))
                    continue;
                list.Add(p);
            }
            return list;
        }

        /// <summary>
        /// Tries up to twelve random points within spread of near and returns the first inside the
        /// room. If all twelve fall outside, it falls back to near itself.
        /// </summary>
        static Vector2 RandomPointIn(global::Room room, Vector2 near, float spread)
        {
            for (int i = 0; i < 12; i++)
            {
                Vector2 p = near + UnityEngine.Random.insideUnitCircle * spread;
                if (InRoom(room, p))
                    return p;
            }
            return near;
        }

        /// <summary>
        /// Shows a tip card to one human player, tinted with that player's GUI colour at full
        /// alpha. Bots and null players get nothing, and l2 may be null.
        /// </summary>
        static void Say(PlayerData pd, string title, string l1, string l2, string l3 = null)
        {
            if (pd == null || pd.IsBot)
                return;
            try
            {
                Color c = Color.white;
                try { if (pd.Setup != null) c = pd.Setup.m_colourGUI; } catch { }
                c.a = 1f;
                string who = null;
                try
                {
                    // With more than one human, the title gets a "P1"-style prefix built from the
                    // zero-based Id plus one. For example, Id 2 shows "P3 - Fortune".
                    if (global::SystemPlayers.GetNumHumanPlayers() > 1)
                        who = "P" + (pd.Id + 1);
                }
                catch { }
                TipView.Get().Show(pd.Id, who != null ? who + " - " + title : title,
                                   l1, l2 ?? string.Empty, l3, c);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("ObjectsB tip: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the same tip to every active human standing in the room. Unlike LivingIn, it does
        /// not check IsAlive, so ghosts in the room see it too.
        /// </summary>
        static void SayAllIn(global::Room room, string title, string l1, string l2)
        {
            PlayerData[] pds = null;
            try { pds = global::SystemPlayers.GetPlayers(); } catch { }
            if (pds == null)
                return;
            foreach (PlayerData pd in pds)
                if (pd != null && pd.IsActive && !pd.IsBot && pd.GameObject != null
                    && InRoom(room, pd.GameObject.transform.position))
                    Say(pd, title, l1, l2);
        }

        static void Sound(string cue, Transform at)
        {
            CrawlFurther.Objects.ObjectKit.PlaySound(cue, at);
        }

        /// <summary>
        /// Pays gold only for a real player and a positive amount, and swallows any failure in the
        /// game's pickup code.
        /// </summary>
        static void Gold(PlayerData pd, int n)
        {
            if (pd != null && n > 0)
            {
                try { pd.OnGoldCollected(n); } catch { }
            }
        }

        /// <summary>
        /// Heals by the given amount, not to full. For example, the slot pays 0.5 or 2 and the Well
        /// Spirit 99. Dead or missing bodies are skipped, and the heal indicator is shown each
        /// time.
        /// </summary>
        static void HealFull(GameObject body, float amount)
        {
            Health h = body != null ? body.GetComponent<Health>() : null;
            if (h == null || !h.IsAlive())
                return;
            h.Heal(amount);
            ModInd.Heal(body);
        }

        /// <summary>
        /// True only when the body is alive and more than 0.01 below its maximum health, so tiny
        /// float gaps do not count as hurt. Fortune and wish rewards use it to choose between a
        /// heal and a gold refund.
        /// </summary>
        static bool Hurt(GameObject body)
        {
            Health h = body != null ? body.GetComponent<Health>() : null;
            return h != null && h.IsAlive() && h.GetHealthCurrent() < h.GetHealthMax() - 0.01f;
        }

        /// <summary>
        /// Marks a secret found and shows the sparkle only when it had not been found before, so
        /// repeat finds in later runs stay quiet.
        /// </summary>
        static void Found(string secret, Vector2 at)
        {
            try
            {
                bool first = Secrets.IsFound(secret);
                Secrets.Found(secret);
                if (!first)
                    Fx(s_sparkle, at);
            }
            catch
            {
            }
        }

        // The component of that type on the object, added when it has none.
        static T Brain<T>(GameObject go) where T : MonoBehaviour
        {
            T b = go.GetComponent<T>();
            return b != null ? b : go.AddComponent<T>();
        }

        // Hittable: a `Damagable` child on the DamagableProp layer with a solid box.
        static void Hittable(GameObject go, float w, float h, float cy)
        {
            // Makes a prop take hits: a 999-health Health with no hit flash that accepts any
            // damage source and is invulnerable for 0.3 s after spawning. A "Damagable" child
            // carries a kinematic rigidbody and a solid box w wide, h tall and 200 deep, raised by
            // cy. An existing child and components are reused, so calling it twice does not stack
            // them. Layer 25 is used only when the layer name does not resolve.
            Health hp = go.GetComponent<Health>() ?? go.AddComponent<Health>();
            R.Set(hp, "m_healthMax", 999f);
            R.Set(hp, "m_flashOnHit", false);
            R.Set(hp, "m_allowedDamageSource", eAllowedDamageSource.Any);
            R.Set(hp, "m_spawnInvulnerableTime", 0.3f);
            Transform d = go.transform.Find("Damagable");
            GameObject hit = d != null ? d.gameObject : new GameObject("Damagable");
            int l = LayerMask.NameToLayer("DamagableProp");
            hit.layer = l >= 0 ? l : 25;
            hit.transform.SetParent(go.transform, false);
            hit.transform.localPosition = Vector3.zero;
            Rigidbody r = hit.GetComponent<Rigidbody>() ?? hit.AddComponent<Rigidbody>();
            r.isKinematic = true;
            r.useGravity = false;
            BoxCollider b = hit.GetComponent<BoxCollider>() ?? hit.AddComponent<BoxCollider>();
            b.size = new Vector3(w, h, 200f);
            b.center = new Vector3(0f, cy, 0f);
            b.isTrigger = false;
        }

        // --- registration -------------------------------------------------
        public static void Register()
        {
            // BuildFx must come first, because the object callbacks and SelfCheck read its
            // templates. The secrets are added last, after every object is registered.
            BuildFx();
            RegJukebox();
            RegDisco();
            RegPinata();
            RegCannon();
            RegSlots();
            RegFortune();
            RegShroom();
            RegFireworks();
            RegLevers();
            RegWall();
            RegKeyhole();
            RegAltar();
            RegWell();
            RegPortrait();
            RegDuck();
            RegSecrets();
            Plugin.Log.LogInfo("ObjectsB: " + Ids.Length + " objects, " + Built() + " built");
        }

        /// <summary>
        /// Counts how many of the ids in Ids ObjectKit reports as built; Register logs this next to
        /// the full count.
        /// </summary>
        static int Built()
        {
            int n = 0;
            foreach (string id in Ids)
                if (ObjectKit.Built.ContainsKey(id))
                    n++;
            return n;
        }

        /// <summary>
        /// Shorthand for an ObjSpawn. max is the per-floor cap and place defaults to the floor. The
        /// shroom passes 2, the wall and portrait pass ObjPlace.Wall.
        /// </summary>
        static ObjSpawn Spawn(float weight, int minFloor, ObjRoom rooms, int max = 1,
                              ObjPlace place = ObjPlace.Floor)
        {
            return new ObjSpawn { weight = weight, minFloor = minFloor, rooms = rooms,
                                  maxPerFloor = max, place = place };
        }

        // --- the Jukebox --------------------------------------------------
        // Plays the next song on the list each time it is used: the mod's own
        // tracks first, then the game's floor music.

        static int s_song = -1;
        /// <summary>
        /// The static song index above is shared by every jukebox, so the cycle carries on from
        /// whichever jukebox was played last. s_vanillaSongs caches the game's floor cues between
        /// uses.
        /// </summary>
        static List<AudioCue> s_vanillaSongs;

        static void RegJukebox()
        {
            // No use limit, a 1.5 s cooldown and usable during fights. Any kind of player can play
            // it.
            ObjectKit.Register(new ObjectDef
            {
                id = Jukebox, name = "Jukebox", art = "ObjBJukebox",
                vault = "A rattling music box",
                tip1 = "Play: change the music for the rest of the floor",
                tip2 = "Anyone can play it, as often as they like",
                kind = ObjKind.ActionProp, users = ObjUser.Any, actionText = "PLAY",
                uses = 0, cooldown = 1.5f, offDuringFight = false, bounce = false,
                useSound = "SoundButton",
                onUse = u => NextSong(u),
                spawn = Spawn(6f, 1, Rooms),
                useBox = new Vector2(30, 24), bodySize = new Vector2(16, 6)
            });
        }

        // A song title from its cue name.
        static string Pretty(string cue)
        {
            // Four known cues have fixed titles. Any other cue loses a "MusicGame" or "Music"
            // prefix, turns underscores into spaces and gets a space before each capital that
            // follows a non-capital. For example, "MusicGameIceCaves" becomes "IceCaves" and then
            // "Crawl: Ice Caves". Runs of capitals stay joined.
            if (string.IsNullOrEmpty(cue))
                return "A dungeon song";
            if (cue == "MusicGameDefault")
                return "Crawl: The Dungeon";
            if (cue == "MusicGameCrypt")
                return "Crawl: The Crypt";
            if (cue == "MusicGameMines")
                return "Crawl: The Mines";
            if (cue == "MusicGameCaves")
                return "Crawl: The Caves";
            string s = cue.StartsWith("MusicGame") ? cue.Substring(9)
                     : cue.StartsWith("Music") ? cue.Substring(5) : cue;
            System.Text.StringBuilder sb = new System.Text.StringBuilder("Crawl: ");
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '_')
                {
                    sb.Append(' ');
                    continue;
                }
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(s[i - 1]))
                    sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }

        // The list is rebuilt each time: the mod's tracks, then the game's
        // floor songs.
        static void NextSong(ObjUse u)
        {
            // Builds two lists side by side, display names and play actions, with the mod's tracks
            // first and the vanilla cues after. The index into one is the index into the other.
            List<string> names = new List<string>();
            List<Action> plays = new List<Action>();
            int mod = 0;
            try { mod = ModMusic.TrackCount; } catch { }
            for (int i = 0; i < mod; i++)
            {
                // k and c are fresh copies on each pass, so each lambda plays its own entry rather
                // than the last one seen by the loop.
                int k = i;
                names.Add(ModMusic.TrackName(k));
                plays.Add(() => ModMusic.ForceTrack(k));
            }
            HashSet<string> onList = new HashSet<string>();
            try
            {
                // The vanilla list is fetched again when it is missing or empty, or when any
                // cached cue compares equal to null, as a destroyed Unity object does.
                if (s_vanillaSongs == null || s_vanillaSongs.Count == 0 || s_vanillaSongs.Exists(delegate(AudioCue x) { return x == null; }))
                    s_vanillaSongs = ModMusic.VanillaFloorCues();
                foreach (AudioCue a in s_vanillaSongs)
                {
                    // Cues are de-duplicated by name, so a floor cue listed twice appears only
                    // once in the cycle.
                    if (a == null || !onList.Add(a.name))
                        continue;
                    AudioCue c = a;
                    names.Add(Pretty(c.name));
                    plays.Add(() => ModMusic.ForceVanilla(c));
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Jukebox: " + ex.Message);
            }
            Vector2 at = P(u.obj.gameObject);
            Fx(s_notes, at + new Vector2(8f, 34f));

            if (names.Count == 0)
            {
                Say(u.pd, "Jukebox", "The jukebox wheezes. No songs tonight.", "");
                return;
            }
            // The index is taken modulo the current list size, because the list may shrink or grow
            // between uses. For example, index 6 with a list that now has 5 songs becomes (6 + 1)
            // % 5 = 2. It starts at -1, so the first play is song 0.
            s_song = (s_song + 1) % names.Count;
            try { plays[s_song](); }
            catch (Exception ex) { Plugin.Log.LogWarning("Jukebox play: " + ex.Message); }
            u.obj.StartCoroutine(Notes(u.obj, 2));
            Say(u.pd, "Jukebox", "Now playing: " + names[s_song],
                "Song " + (s_song + 1) + " of " + names.Count + ". Play again for the next one.");
        }

        /// <summary>
        /// Adds n more note puffs 0.45 s apart, alternating 6 and 10 units right of the jukebox. It
        /// stops early if the object is gone or inactive.
        /// </summary>
        static System.Collections.IEnumerator Notes(ModObject o, int n)
        {
            for (int i = 0; i < n; i++)
            {
                yield return new WaitForSeconds(0.45f);
                if (o == null || !o.gameObject.activeInHierarchy)
                    yield break;
                Fx(s_notes, P(o.gameObject) + new Vector2(8f + (i % 2 == 0 ? -2f : 2f), 34f));
            }
        }

        // --- the Disco Ball -----------------------------------------------
        static void RegDisco()
        {
            // The 35 s cooldown is longer than the 20 s round, so a new round cannot start while
            // the last one is still running. onSpawned clears any leftover tiles from a reused
            // object.
            ObjectKit.Register(new ObjectDef
            {
                id = Disco, name = "Disco Ball", art = "ObjBDiscoBall",
                vault = "A mirror ball over a dance floor",
                tip1 = "Step on lit tiles before each beat",
                tip2 = "Four in a row: Disco Fever, a burst of speed",
                kind = ObjKind.ActionProp, users = ObjUser.Any, actionText = "DANCE",
                uses = 0, cooldown = 35f, offDuringFight = false, bounce = false,
                useSound = "SoundActicateTriforce",
                onUse = u => Brain<DiscoBrain>(u.obj.gameObject).Begin(u),
                onSpawned = go => Brain<DiscoBrain>(go).Clear(),
                spawn = Spawn(4f, 2, Rooms),
                useBox = new Vector2(26, 22), bodySize = Vector2.zero
            });
        }

        public class DiscoBrain : MonoBehaviour
        {
            /// <summary>
            /// Nine tiles in a 3 by 3 grid and whether each is lit. m_groove holds each player's
            /// streak, indexed by PlayerData.Id, so only Ids 0 to 7 can score.
            /// </summary>
            GameObject[] m_tiles = new GameObject[9];
            bool[] m_lit = new bool[9];
            int[] m_groove = new int[8];
            float m_end;
            float m_next;
            bool m_on;
            ModObject m_obj;
            static readonly string[] Cols = { "Pink", "Cyan", "Gold", "Lime" };

            /// <summary>
            /// Stops coroutines, despawns all tiles, clears the lit flags and every streak, and
            /// ends the round. It runs on Begin and whenever the component is disabled.
            /// </summary>
            public void Clear()
            {
                StopAllCoroutines();
                for (int i = 0; i < 9; i++)
                {
                    Kill(m_tiles[i]);
                    m_tiles[i] = null;
                    m_lit[i] = false;
                }
                for (int i = 0; i < m_groove.Length; i++)
                    m_groove[i] = 0;
                m_on = false;
            }

            /// <summary>
            /// Tile i sits at column i % 3 and row i / 3, offset so tile 4 is the centre. For
            /// example, tile 0 sits at (-14, -10) and tile 8 at (14, 10). Cells are 14 wide and 10
            /// tall.
            /// </summary>
            static Vector2 Cell(int i)
            {
                return new Vector2((i % 3 - 1) * 14f, (i / 3 - 1) * 10f);
            }

            /// <summary>
            /// Starts a 20 s round with all nine tiles off. The first beat comes 0.4 s later, and
            /// because nothing is lit then, nobody can score on it.
            /// </summary>
            public void Begin(ObjUse u)
            {
                m_obj = u.obj;
                Clear();
                m_on = true;
                m_end = Time.time + DiscoTime;
                m_next = Time.time + 0.4f;
                for (int i = 0; i < 9; i++)
                    SetTile(i, null);
                if (m_obj != null)
                    m_obj.Play("Spin");
                SayAllIn(RoomOf(m_obj), "Disco Ball",
                         "Step on a lit tile before the next beat.",
                         "Four in a row: Disco Fever.");
            }

            /// <summary>
            /// Replaces tile i with the given colour or "Off" (for null) and records whether it is
            /// lit.
            /// </summary>
            void SetTile(int i, string col)
            {
                Kill(m_tiles[i]);
                Vector2 c = Cell(i);
                m_tiles[i] = Child(s_tiles[col ?? "Off"], transform, c.x, c.y, 90f);
                m_lit[i] = col != null;
            }

            /// <summary>
            /// After the round ends, the tiles are removed, the groove dots are cleared and the
            /// ball returns to Idle, but only if it is still spinning. Before that, Beat runs once
            /// every 0.6 s.
            /// </summary>
            void Update()
            {
                if (!m_on)
                    return;
                if (Time.time >= m_end)
                {
                    for (int i = 0; i < 9; i++)
                    {
                        Kill(m_tiles[i]);
                        m_tiles[i] = null;
                    }
                    // The null room means every living non-ghost player on the floor is cleared,
                    // not just those in this room.
                    foreach (PlayerData pd in LivingIn(null))
                        ModInd.Count(pd.GameObject, s_groove, 0);
                    m_on = false;
                    if (m_obj != null && m_obj.State == "Spin")
                        m_obj.Play("Idle");
                    return;
                }
                if (Time.time < m_next)
                    return;
                m_next = Time.time + DiscoBeat;
                Beat();
            }

            /// <summary>
            /// Each player is scored against the tiles lit on the previous beat, and only then is a
            /// new layout drawn. The order matters: the tiles a player was meant to reach must
            /// still be on record when they are checked.
            /// </summary>
            void Beat()
            {
                Vector2 c = transform.position;
                foreach (PlayerData pd in LivingIn(RoomOf(m_obj)))
                {
                    Vector2 d = (Vector2)pd.GameObject.transform.position - c;
                    // Rounds the offset to the nearest cell, then requires the player to be within
                    // the grid and within 7.5 by 5.5 of that cell's centre. For example, an offset
                    // of (13, -9) gives gx 1 and gy -1, errors 1 and 1, so the player is on cell
                    // 2.
                    int gx = Mathf.RoundToInt(d.x / 14f);
                    int gy = Mathf.RoundToInt(d.y / 10f);
                    bool on = Mathf.Abs(gx) <= 1 && Mathf.Abs(gy) <= 1
                        && Mathf.Abs(d.x - gx * 14f) <= 7.5f
                        && Mathf.Abs(d.y - gy * 10f) <= 5.5f;
                    int id = pd.Id;
                    // Ids outside the eight streak slots are skipped entirely, so such players
                    // never score.
                    if (id < 0 || id >= m_groove.Length)
                        continue;
                    if (!on)
                    {
                        if (m_groove[id] > 0)
                        {
                            m_groove[id] = 0;
                            ModInd.Count(pd.GameObject, s_groove, 0);
                        }
                        continue;
                    }
                    // The same row-major index as Cell, so cell 2 here is the tile Cell(2) placed.
                    int cell = (gy + 1) * 3 + (gx + 1);
                    if (!m_lit[cell])
                    {
                        if (m_groove[id] > 0)
                        {
                            m_groove[id] = 0;
                            ModInd.Count(pd.GameObject, s_groove, 0);
                        }
                        continue;
                    }
                    // A streak counts consecutive beats on a lit tile. The fourth resets the
                    // streak to 0 and triggers Fever; smaller counts show one to three dots.
                    m_groove[id]++;
                    if (m_groove[id] >= 4)
                    {
                        m_groove[id] = 0;
                        ModInd.Count(pd.GameObject, s_groove, 0);
                        Fever(pd);
                    }
                    else
                        ModInd.Count(pd.GameObject, s_groove, m_groove[id]);
                }
                // Next beat: three or four lit tiles.
                List<int> free = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
                // Picks three or four distinct tiles by drawing indices out of a shrinking free
                // list.
                int n = UnityEngine.Random.value < 0.5f ? 3 : 4;
                bool[] on2 = new bool[9];
                for (int k = 0; k < n; k++)
                {
                    int pick = UnityEngine.Random.Range(0, free.Count);
                    on2[free[pick]] = true;
                    free.RemoveAt(pick);
                }
                // Newly lit tiles get a random colour and a beat flash. A tile that was lit, or
                // whose slot is empty, is turned off. An unlit tile that already shows "Off" is
                // left as it is.
                for (int i = 0; i < 9; i++)
                {
                    if (on2[i])
                    {
                        SetTile(i, Cols[UnityEngine.Random.Range(0, Cols.Length)]);
                        Child(s_tiles["Beat"], transform, Cell(i).x, Cell(i).y, 89f);
                    }
                    else if (m_lit[i] || m_tiles[i] == null)
                        SetTile(i, null);
                }
            }

            /// <summary>
            /// The hero gets move speed and a special-attack cooldown change. Monster players get
            /// EnemyWaitMult and EnemyAttackStatChange with the same values. The first buff's
            /// expiry callback clears the Fever overlay.
            /// </summary>
            static void Fever(PlayerData pd)
            {
                bool hero = pd.IsHero;
                ObjectKit.Buff(pd, "ObjBDiscoFeverSpeed",
                    hero ? PlayerModifier.eType.StatChange_MoveSpeed : PlayerModifier.eType.EnemyWaitMult,
                    FeverSpeed, FeverTime, delegate
                    {
                        if (pd.GameObject != null)
                            ModInd.Set(pd.GameObject, s_fever, false);
                    });
                ObjectKit.Buff(pd, "ObjBDiscoFeverAttack",
                    hero ? PlayerModifier.eType.StatChange_SpecialAttackCooldown
                         : PlayerModifier.eType.EnemyAttackStatChange,
                    FeverCooldown, FeverTime);
                ModInd.Set(pd.GameObject, s_fever, true, FeverTime);
                Fx(s_sparkle, (Vector2)pd.GameObject.transform.position + new Vector2(0f, PartyTime));
                ObjectKit.PlaySound("SoundStatUpFromProp", pd.GameObject.transform);
                Say(pd, "Disco Fever", "Faster moves for a while,", "and your attacks come back sooner.");
            }

            /// <summary>
            /// Disabling the ball, for example when the room is unloaded, clears every tile and
            /// streak.
            /// </summary>
            void OnDisable() { Clear(); }
        }

        // --- the Pinata ---------------------------------------------------
        static void RegPinata()
        {
            // canUse always returns false, so the pinata cannot be used; it only reacts to hits.
            // Hittable gives it a 16 by 22 box, and after Burst it settles on Broken.
            ObjectKit.Register(new ObjectDef
            {
                id = Pinata, name = "Pinata", art = "ObjBPinata",
                vault = "A papier-mache goat full of sweets and coins",
                tip1 = "Hit it three times: confetti and gold",
                tip2 = "Sometimes a candy heart falls out and heals",
                kind = ObjKind.ActionProp, users = ObjUser.Hero, uses = 0,
                canUse = u => false,
                once = new HashSet<string> { "Hit", "Burst" },
                then = new Dictionary<string, string> { { "Burst", "Broken" } },
                customize = go => Hittable(go, 16f, 22f, 12f),
                onSpawned = go => Brain<PinataBrain>(go).Reset(),
                spawn = Spawn(6f, 1, Calm),
                useBox = new Vector2(36, 28), bodySize = Vector2.zero
            });
        }

        public class PinataBrain : MonoBehaviour
        {
            /// <summary>
            /// m_hits counts accepted hits up to 3. m_last holds the time of the last accepted hit.
            /// </summary>
            int m_hits;
            float m_last;
            ModObject m_obj;

            public void Reset()
            {
                m_hits = 0;
                m_last = -10f;
                StopAllCoroutines();
            }

            void OnDamaged(DamageInfo info) { Hit(); }
            void OnKilled(DamageInfo info) { Hit(); }

            /// <summary>
            /// Hit runs from both OnDamaged and OnKilled. Hits less than 0.3 s after the last
            /// accepted one are ignored, as is anything after the third.
            /// </summary>
            void Hit()
            {
                if (m_hits >= 3 || Time.time - m_last < 0.3f)
                    return;
                m_last = Time.time;
                if (m_obj == null)
                    m_obj = GetComponent<ModObject>();
                var hero = SystemPlayers.GetHeroPlayerData();
                m_hits++;
                Vector2 body = (Vector2)transform.position + new Vector2(0f, 25f);
                // Only the first hit records the pinata as discovered for the hero.
                if (m_hits == 1 && hero != null && m_obj != null)
                    ObjectKit.Discovered(hero, gameObject, m_obj.def);
                ObjectKit.PlaySound("SoundVaseHit", transform);
                // Hits one and two tear it a little more each: Hit plays, then Torn1 or Torn2
                // follows 0.28 s later.
                if (m_hits < 3)
                {
                    m_obj.Play("Hit");
                    Fx(s_confetti, body);
                    StartCoroutine(After(0.28f, m_hits == 1 ? "Torn1" : "Torn2"));
                    return;
                }
                m_obj.Play("Burst");
                m_obj.Spent();
                StartCoroutine(Burst(hero, body));
            }

            IEnumerator After(float t, string state)
            {
                yield return new WaitForSeconds(t);
                if (m_obj != null)
                    m_obj.Play(state);
            }

            /// <summary>
            /// Pays the hero after a 0.05 s delay. Random.Range with integers excludes the top
            /// value, so the gold is 10 to 18. A one-in-three roll also heals 1.
            /// </summary>
            IEnumerator Burst(PlayerData hero, Vector2 body)
            {
                yield return new WaitForSeconds(0.05f);
                ObjectKit.PlaySound("SoundPumpkinSmash", transform);
                Fx(s_confetti, body);
                Fx(s_coins, body - new Vector2(0f, 12f));
                ObjectKit.PlaySound("SoundGoldpickupMultiple", transform);
                int n = UnityEngine.Random.Range(10, 19);
                Gold(hero, n);
                bool candy = UnityEngine.Random.value < 0.33333334f;
                if (candy && hero != null)
                    HealFull(hero.GameObject, 1f);
                Say(hero, "Pinata", "Sweets everywhere! " + n + " gold.",
                    candy ? "A candy heart: 1 health back." : "");
            }
        }

        // --- the Confetti Cannon ------------------------------------------
        static void RegCannon()
        {
            // A single pull by anyone. The scale chosen in onSpawned decides which way it fires,
            // and Fire reads it back from the scale.
            ObjectKit.Register(new ObjectDef
            {
                id = Cannon, name = "Confetti Cannon", art = "ObjBConfettiCannon",
                vault = "A party cannon packed with paper",
                tip1 = "Pull: a blast knocks back and dazes all in front",
                tip2 = "Then everyone here is faster for a while",
                kind = ObjKind.ActionProp, users = ObjUser.Anyone, actionText = "PULL",
                uses = 1, offDuringFight = false, bounce = false,
                useSound = "SoundGoblinBombFuse",
                then = new Dictionary<string, string> { { "Use", "Spent" } },
                onUse = u => u.obj.StartCoroutine(Fire(u.obj, u.pd)),
                onSpawned = go =>
                {
                    // Faces left or right at random, using the x scale, which Fire reads as its
                    // firing direction.
                    go.transform.localScale = UnityEngine.Random.value < 0.5f
                        ? new Vector3(-1f, 1f, 1f) : Vector3.one;
                },
                spawn = Spawn(5f, 1, Rooms),
                useBox = new Vector2(34, 22), bodySize = new Vector2(20, 6)
            });
        }

        /// <summary>
        /// Fires 0.24 s after the pull. Its main work is a cone of knockback and daze in front of
        /// the barrel, followed by a room-wide Party Time.
        /// </summary>
        static IEnumerator Fire(ModObject o, PlayerData by)
        {
            yield return new WaitForSeconds(0.24f);
            if (o == null)
                yield break;
            // sc is +1 facing right and -1 facing left. It mirrors the muzzle offset, the blast
            // effect and the cone test.
            float sc = o.transform.localScale.x < 0f ? -1f : 1f;
            Vector2 at = P(o.gameObject);
            Vector2 muzzle = at + new Vector2(11f * sc, 9f);
            Fx(s_blast, muzzle, sc < 0f);
            ObjectKit.PlaySound("SoundExplosion", o.transform);
            global::Room room = RoomOf(o);
            Status daze = ModStatus.Daze;

            // Living players come first and then monsters not already listed. The hit set stops
            // anyone being pushed twice.
            HashSet<GameObject> hit = new HashSet<GameObject>();
            List<GameObject> bodies = new List<GameObject>();
            foreach (var pd in LivingIn(room))
                bodies.Add(pd.GameObject);
            foreach (var p in MonstersIn(room))
                if (!bodies.Contains(p.gameObject))
                    bodies.Add(p.gameObject);
            foreach (GameObject bg in bodies)
            {
                if (bg == null)
                    continue;
                if (by != null && bg == by.GameObject)
                    continue;
                // The distance is measured from the cannon's base point, 11 units ahead at ground
                // level, not from the raised muzzle.
                Vector2 d = (Vector2)bg.transform.position - (muzzle - new Vector2(0f, 9f));
                // A target is skipped when it is beyond 46 units, behind the barrel or more than
                // 35 degrees off the firing line. For example, facing right, a body at offset (30,
                // 15) is 33.5 away at 26.6 degrees and is hit, while one at (20, 20) is at 45
                // degrees and is spared.
                if (d.magnitude > CannonReach || d.x * sc <= 0f || Vector2.Angle(new Vector2(sc, 0f), d) > 35f)
                    continue;
                var p = bg.GetComponent<global::Player>();
                if (p == null || !hit.Add(bg))
                    continue;
                try { p.KnockbackPush(d.normalized, 1.6f); } catch { }
                if (daze != null)
                    try { p.AddStatus(daze, new global::DamageSource(o.gameObject, o.gameObject, by), "objbcannon"); } catch { }
            }

            // After 0.2 s, six confetti rains fall at random points within 90 of the cannon that
            // are inside the room.
            yield return new WaitForSeconds(0.2f);
            for (int i = 0; i < 6; i++)
                Fx(s_rain, RandomPointIn(room, at, 90f));
            // Every living player in the room gets Party Time, including the one who pulled, who
            // was only spared the blast. who is a copy for the expiry callback that removes the
            // hat.
            foreach (var pd in LivingIn(room))
            {
                PlayerData who = pd;
                ObjectKit.Buff(pd, "ObjBParty",
                    pd.IsHero ? PlayerModifier.eType.StatChange_MoveSpeed : PlayerModifier.eType.EnemyWaitMult,
                    PartySpeed, PartyTime, delegate
                    {
                        if (who.GameObject != null)
                            ModInd.Set(who.GameObject, s_hat, false);
                    });
                ModInd.Set(pd.GameObject, s_hat, true, PartyTime);
            }
            SayAllIn(room, "Party Time", "Confetti! Everyone here moves faster", "for a while.");
        }

        // --- the Slot Machine ---------------------------------------------
        static void RegSlots()
        {
            // Only the hero can pull, and each pull costs 5 gold. CanPull blocks pulls while reels
            // spin and after eight pulls. The Win state falls back to Idle once it has played.
            ObjectKit.Register(new ObjectDef
            {
                id = Slots, name = "Slot Machine", art = "ObjBSlotMachine",
                vault = "A one-armed bandit",
                tip1 = "Pay gold to pull. Coins pay, three crowns pay most",
                tip2 = "Hearts heal, skulls feed ghosts. A few pulls",
                kind = ObjKind.ActionProp, users = ObjUser.Hero, actionText = "PULL",
                uses = 0, cooldown = 1.4f, costGold = SlotCost, bounce = false,
                canUse = u => Brain<SlotBrain>(u.obj.gameObject).CanPull,
                useSound = "SoundTrapPlungerDown",
                once = new HashSet<string> { "Win" },
                then = new Dictionary<string, string> { { "Win", "Idle" } },
                onUse = u => Brain<SlotBrain>(u.obj.gameObject).Pull(u),
                onSpawned = go => Brain<SlotBrain>(go).Reset(),
                spawn = Spawn(5f, 1, Calm),
                useBox = new Vector2(30, 24), bodySize = new Vector2(20, 6)
            });
        }

        /// <summary>
        /// Pay handles every result except Lose, which keeps the default text.
        /// </summary>
        public enum SlotResult { Lose, TwoCoins, TwoHearts, ThreeCoins, ThreeHearts, ThreeSkulls, Jackpot }

        // Jackpot is struck first so its odds stay its odds.
        public static SlotResult RollSlot(float r)
        {
            // Each band is subtracted in turn, so every result keeps a fixed share of [0, 1):
            // jackpot 0.667%, three coins 6%, three hearts 4%, three skulls 4%, two coins 18%, two
            // hearts 10%, and nothing about 67.3%. For example, r = 0.1 leaves 0.0933 after the
            // jackpot band, then 0.0333 after the coin band, which is under 0.04, so the result is
            // ThreeHearts.
            if (r < 0.006666667f) return SlotResult.Jackpot;
            r -= 0.006666667f;
            if (r < 0.06f) return SlotResult.ThreeCoins;
            r -= 0.06f;
            if (r < 0.04f) return SlotResult.ThreeHearts;
            r -= 0.04f;
            if (r < 0.04f) return SlotResult.ThreeSkulls;
            r -= 0.04f;
            if (r < 0.18f) return SlotResult.TwoCoins;
            r -= 0.18f;
            if (r < 0.1f) return SlotResult.TwoHearts;
            return SlotResult.Lose;
        }

        /// <summary>
        /// Turns a result into three symbols that show it. Triples are fixed. A pair is three of
        /// the symbol with one random position swapped for a symbol other than the pair's own. For
        /// example, TwoCoins could show Coin, Skull, Coin.
        /// </summary>
        public static string[] ReelsFor(SlotResult res, System.Random rnd)
        {
            string[] syms = { "Bone", "Coin", "Heart", "Skull", "Crown" };
            switch (res)
            {
                case SlotResult.Jackpot: return new[] { "Crown", "Crown", "Crown" };
                case SlotResult.ThreeCoins: return new[] { "Coin", "Coin", "Coin" };
                case SlotResult.ThreeHearts: return new[] { "Heart", "Heart", "Heart" };
                case SlotResult.ThreeSkulls: return new[] { "Skull", "Skull", "Skull" };
                case SlotResult.TwoCoins:
                case SlotResult.TwoHearts:
                {
                    string two = res == SlotResult.TwoCoins ? "Coin" : "Heart";
                    string[] odd = res == SlotResult.TwoCoins
                        ? new[] { "Bone", "Skull", "Crown", "Heart" }
                        : new[] { "Bone", "Skull", "Crown", "Coin" };
                    string[] a = { two, two, two };
                    a[rnd.Next(3)] = odd[rnd.Next(odd.Length)];
                    return a;
                }
                default:
                    // Genuinely nothing: no coin pair, no heart pair, no trip.
                    for (int i = 0; i < 50; i++)
                    {
                        // A loss is drawn at random and redrawn while it shows two or more coins,
                        // two or more hearts, or any triple. A pair of bones, skulls or crowns
                        // still counts as a loss. After fifty failed draws it shows a fixed mixed
                        // row.
                        string[] a = { syms[rnd.Next(5)], syms[rnd.Next(5)], syms[rnd.Next(5)] };
                        int coins = 0, hearts = 0;
                        foreach (string s in a)
                        {
                            if (s == "Coin") coins++;
                            if (s == "Heart") hearts++;
                        }
                        if (coins >= 2 || hearts >= 2 || (a[0] == a[1] && a[1] == a[2]))
                            continue;
                        return a;
                    }
                    return new[] { "Bone", "Skull", "Crown" };
            }
        }

        /// <summary>
        /// Holds one machine's reel props, its pull count and whether a spin is running. CanPull is
        /// read by the def's canUse.
        /// </summary>
        public class SlotBrain : MonoBehaviour
        {
            // The reels sit over the machine.
            const float ReelY = 16f;
            /// <summary>
            /// The x offsets of the three reels; the centre reel sits over the machine.
            /// </summary>
            static readonly float[] ReelX = { -6f, 0f, 6f };
            /// <summary>
            /// One shared System.Random picks the reel faces. The result itself comes from
            /// UnityEngine.Random in Pull.
            /// </summary>
            static readonly System.Random s_rnd = new System.Random();
            readonly GameObject[] m_reel = new GameObject[3];
            int m_pulls;
            bool m_spinning;
            public bool CanPull { get { return !m_spinning && m_pulls < SlotPulls; } }

            /// <summary>
            /// A new or reused machine gets cleared reels and a full eight pulls.
            /// </summary>
            public void Reset()
            {
                Clear();
                m_pulls = 0;
            }

            /// <summary>
            /// Clears the spin flag and removes the reel props. It does not touch the pull count,
            /// so a disabled machine keeps the pulls it has already used.
            /// </summary>
            public void Clear()
            {
                m_spinning = false;
                StopAllCoroutines();
                for (int i = 0; i < 3; i++)
                {
                    Kill(m_reel[i]);
                    m_reel[i] = null;
                }
            }

            void Show(int i, string sym)
            {
                Kill(m_reel[i]);
                GameObject tmpl;
                m_reel[i] = s_symbols.TryGetValue(sym, out tmpl)
                    ? Child(tmpl, transform, ReelX[i], ReelY)
                    : null;
            }

            /// <summary>
            /// The result is fixed before any reel turns, and Spin only animates it. The pull is
            /// counted at once, so CanPull turns false both because of the spin and, on the eighth
            /// pull, for good.
            /// </summary>
            public void Pull(ObjUse u)
            {
                Clear();
                m_pulls++;
                m_spinning = true;
                SlotResult res = RollSlot(UnityEngine.Random.value);
                string[] reels = ReelsFor(res, s_rnd);
                StartCoroutine(Spin(u.obj, u.pd, res, reels));
            }

            /// <summary>
            /// Shows blurred reels for 0.6 s, then stops each reel 0.2 s apart, then pays. The spin
            /// flag drops right after paying. On the last pull, the machine clears and is spent 1.2
            /// s later.
            /// </summary>
            IEnumerator Spin(ModObject o, PlayerData pd, SlotResult res, string[] reels)
            {
                yield return new WaitForSeconds(0.15f);
                ObjectKit.PlaySound("SoundSlingSpin", transform);
                for (int i = 0; i < 3; i++)
                    Show(i, "Blur");
                yield return new WaitForSeconds(DiscoBeat);
                for (int i = 0; i < 3; i++)
                {
                    Show(i, reels[i]);
                    ObjectKit.PlaySound("SoundStoreTeleportUpCoinLand", transform);
                    yield return new WaitForSeconds(0.2f);
                }
                Pay(o, pd, res);
                m_spinning = false;
                if (m_pulls >= SlotPulls)
                {
                    yield return new WaitForSeconds(FeverSpeed);
                    Clear();
                    if (o != null)
                        o.Spent();
                }
            }

            /// <summary>
            /// The default texts are for a loss. At the expected payout the machine returns 2.9
            /// gold per 5-gold pull: 75 × 0.00667 + 22 × 0.06 + 6 × 0.18 = 0.5 + 1.32 + 1.08.
            /// </summary>
            void Pay(ModObject o, PlayerData pd, SlotResult res)
            {
                Vector2 at = transform.position;
                string hint = "No luck.";
                string hint2 = "The bandit keeps your " + SlotCost + " gold.";
                switch (res)
                {
                    case SlotResult.Jackpot:
                        Gold(pd, 75);
                        Fx(s_jackpot, at + new Vector2(0f, 24f));
                        Fx(s_gold, at + new Vector2(0f, 20f));
                        Fx(s_coins, at);
                        ObjectKit.PlaySound("SoundGoldpickupMultiple", transform);
                        ObjectKit.PlaySound("SoundLevelUp", transform);
                        hint = "TRIPLE CROWN! Jackpot: 75 gold.";
                        hint2 = "The bandit bows to you.";
                        Found(SecJackpot, at + new Vector2(0f, 30f));
                        break;
                    case SlotResult.ThreeCoins:
                        Gold(pd, 22);
                        Fx(s_coins, at);
                        Fx(s_confetti, at + new Vector2(0f, 20f));
                        ObjectKit.PlaySound("SoundGoldpickupMultiple", transform);
                        hint = "Three coins: 22 gold!";
                        hint2 = "";
                        break;
                    case SlotResult.TwoCoins:
                        Gold(pd, 6);
                        Fx(s_coins, at);
                        ObjectKit.PlaySound("SoundGoldpickup", transform);
                        hint = "Two coins: 6 gold.";
                        hint2 = "";
                        break;
                    case SlotResult.ThreeHearts:
                        if (pd != null)
                            HealFull(pd.GameObject, 2f);
                        Fx(s_confetti, at + new Vector2(0f, 20f));
                        hint = "Three hearts: health back!";
                        hint2 = "";
                        break;
                    case SlotResult.TwoHearts:
                        if (pd != null)
                            HealFull(pd.GameObject, 0.5f);
                        hint = "Two hearts: a little health back.";
                        hint2 = "";
                        break;
                    case SlotResult.ThreeSkulls:
                        // Three skulls pays nothing to the puller; every active dead player gets 3
                        // ectoplasm instead.
                        PlayerData[] pds = null;
                        try { pds = global::SystemPlayers.GetPlayers(); } catch { }
                        if (pds != null)
                            foreach (PlayerData sub in pds)
                                if (sub != null && sub.IsActive && !sub.IsAlive)
                                    try { sub.OnEctoplasmCollected(3f); } catch { }
                        ObjectKit.PlaySound("SoundSkeletonBark", transform);
                        hint = "Three skulls. The dead laugh.";
                        hint2 = "Every ghost gets ectoplasm.";
                        break;
                }
                // Losses and skulls skip the Win animation.
                if (res != SlotResult.Lose && res != SlotResult.ThreeSkulls && o != null)
                    o.Play("Win");
                // The third tip line counts the pulls left after this one. Eight pulls used shows
                // "OUT OF ORDER".
                int left = SlotPulls - m_pulls;
                Say(pd, "Slot Machine", hint, hint2,
                    left > 0 ? left + (left == 1 ? " pull left." : " pulls left.") : "OUT OF ORDER");
            }

            void OnDisable() { Clear(); }
        }

        // --- the Fortune Teller -------------------------------------------
        static readonly string[] Fortunes =
        {
            "Keep tossing coins in wells. The hundredth one counts.",
            "The bandit pays crowns to the patient.",
            "Hit the cracked wall. Keep hitting it.",
            "A ghost with ectoplasm to spare should visit the sculptor.",
            "There is a goat full of sugar. Hit it.",
            "Dance on the light, never in the dark.",
            "The one who lights the fuse should not stand near it.",
            "A ghost needs that urn more than you do.",
            "A painted man is shy. Be patient with him.",
            "Gold glitters brightest when it squeaks.",
            "Something in the next room bites.",
            "Mind the stairs.",
            "Two hearts on the reels will patch you up.",
            "Buy the potion. Trust me."
        };

        /// <summary>
        /// Three paid readings per teller, at 3 gold each with a 1.5 s cooldown.
        /// </summary>
        static void RegFortune()
        {
            ObjectKit.Register(new ObjectDef
            {
                id = Fortune, name = "Fortune Teller", art = "ObjBFortuneTeller",
                vault = "Madame Ossa reads the cards, for a few coins",
                tip1 = "Pay for a fortune. Some hint at secrets",
                tip2 = "Good fortune may heal you. Only a few readings",
                kind = ObjKind.ActionProp, users = ObjUser.Hero, actionText = "ASK",
                uses = FortuneReads, cooldown = 1.5f, costGold = FortuneCost,
                bounce = false,
                useSound = "SoundHauntCastStart",
                onUse = u => u.obj.StartCoroutine(Read(u.obj, u.pd)),
                spawn = Spawn(5f, 1, Calm),
                useBox = new Vector2(28, 24), bodySize = new Vector2(20, 6)
            });
        }

        // Two halves: the break lands on a space so neither side starts one.
        static void Split(string s, out string a, out string b)
        {
            // Text of 44 characters or fewer stays on one line. Longer text is cut at the space
            // nearest the middle, and that space is dropped.
            a = s;
            b = string.Empty;
            if (s == null || s.Length <= 44)
                return;
            // The search steps outward from mid, checking the right side before the left, so on a
            // tie the later space wins. Index 0 is never a cut point. With no space in range, the
            // text stays whole in a.
            int mid = s.Length / 2, at = -1;
            for (int i = 0; i < mid; i++)
            {
                if (mid + i < s.Length && s[mid + i] == ' ') { at = mid + i; break; }
                if (mid - i > 0 && s[mid - i] == ' ') { at = mid - i; break; }
            }
            if (at < 0)
                return;
            a = s.Substring(0, at);
            b = s.Substring(at + 1);
        }

        // Sometimes the cards give the riddle of a secret not yet found.
        static IEnumerator Read(ModObject o, PlayerData pd)
        {
            // Reads the card 0.7 s after asking and gives up if the teller is gone.
            yield return new WaitForSeconds(0.7f);
            if (o == null)
                yield break;
            Fx(s_card, P(o.gameObject) + new Vector2(0f, 3f));

            string riddle = null;
            string rarity = null;
            // With 60% chance the reading is the riddle of a random secret that is not yet found
            // and has a riddle. If no such secret exists, or the roll fails, a line from Fortunes
            // is used.
            if (UnityEngine.Random.value < 0.6f)
            {
                List<SecretDef> pool = new List<SecretDef>();
                foreach (SecretDef d in Secrets.All)
                    try { if (!Secrets.IsFound(d.id) && !string.IsNullOrEmpty(d.riddle)) pool.Add(d); }
                    catch { }
                if (pool.Count > 0)
                {
                    SecretDef d = pool[UnityEngine.Random.Range(0, pool.Count)];
                    riddle = d.riddle;
                    // The rarity line only appears when a secret was picked and has a rarity.
                    rarity = string.IsNullOrEmpty(d.rarity) ? null : "The cards say: " + d.rarity + ".";
                }
            }
            if (riddle == null)
                riddle = Fortunes[UnityEngine.Random.Range(0, Fortunes.Length)];
            string a, b;
            Split(riddle, out a, out b);

            string gift = null;
            // With a one-in-six chance, a hurt hero is healed 1, and an unhurt hero gets the 3
            // gold back.
            if (UnityEngine.Random.value < 1f / 6f && pd != null)
            {
                if (Hurt(pd.GameObject))
                {
                    HealFull(pd.GameObject, 1f);
                    gift = "Good fortune: 1 health back.";
                }
                else
                {
                    Gold(pd, FortuneCost);
                    gift = "Good fortune: your " + FortuneCost + " gold back.";
                }
                ObjectKit.PlaySound("SoundStatUpFromProp", o.transform);
                Fx(s_sparkle, P(o.gameObject) + new Vector2(0f, DiscoTime));
            }
            // The gift line, when there is one, replaces the rarity line as the third line.
            Say(pd, "Fortune", a, b, gift ?? rarity);
        }

        // --- the Bounce Shroom --------------------------------------------
        static void RegShroom()
        {
            // A touch object for heroes and monsters: anything within 6 units sets it off. It
            // rearms after 1.2 s, and a floor can hold two.
            ObjectKit.Register(new ObjectDef
            {
                id = Shroom, name = "Bounce Shroom", art = "ObjBBounceShroom",
                vault = "A mushroom so springy it throws you",
                tip1 = "Step on it to go flying",
                tip2 = "Heroes and monsters. A short wait between bounces",
                kind = ObjKind.Touch, users = ObjUser.HeroAndMonster, uses = 0,
                touchRadius = 6f, rearm = FeverSpeed, offDuringFight = false,
                useSound = "SoundShamanMask_Bounce",
                onUse = u => Bounce(u),
                spawn = Spawn(7f, 1, Rooms, 2),
                useBox = new Vector2(20, 14), bodySize = Vector2.zero
            });
        }

        /// <summary>
        /// Throws the toucher with a push of 240 for 0.3 s. Bodies without PlayerMovement are
        /// ignored.
        /// </summary>
        static void Bounce(ObjUse u)
        {
            GameObject body = u.Body;
            if (body == null)
                return;
            PlayerMovement m = body.GetComponent<PlayerMovement>();
            if (m == null)
                return;
            // A speed above 2 (squared above 4) keeps the toucher's heading. Otherwise the push
            // points away from the shroom's centre, and a body exactly on the centre gets a random
            // direction.
            Vector2 vel = Vector2.zero;
            try { vel = R.Get<Vector2>(m, "m_velocity"); } catch { }
            // Heading on, or off the cap when standing still.
            Vector2 dir = vel.sqrMagnitude > 4f
                ? vel.normalized
                : (Vector2)body.transform.position - u.At;
            if (dir.sqrMagnitude < 0.01f)
                dir = UnityEngine.Random.insideUnitCircle;
            dir.Normalize();
            try { m.Push(dir * 240f, 0.3f); } catch { }
            Fx(s_spores, u.At + new Vector2(0f, 12f));
        }

        // --- the Firework Crate -------------------------------------------
        static void RegFireworks()
        {
            // One use by anyone. Lit plays at once and Launch follows on the crate's own
            // coroutines.
            ObjectKit.Register(new ObjectDef
            {
                id = Fireworks, name = "Firework Crate", art = "ObjBFireworkCrate",
                vault = "Six rockets and a very short fuse. Point away from face",
                tip1 = "Light it: rockets burst on foes",
                tip2 = "Hero lights hit monsters. Ghost lights hit the hero",
                kind = ObjKind.ActionProp, users = ObjUser.Anyone, actionText = "LIGHT",
                uses = 1, offDuringFight = false, bounce = false,
                useSound = "SoundGoblinBombFuse",
                once = new HashSet<string> { "Launch" },
                then = new Dictionary<string, string> { { "Launch", "Spent" } },
                onUse = u =>
                {
                    u.obj.Play("Lit");
                    u.obj.StartCoroutine(Launch(u.obj, u.pd));
                },
                spawn = Spawn(5f, 2, Rooms),
                useBox = new Vector2(30, 22), bodySize = new Vector2(18, 6)
            });
        }

        /// <summary>
        /// After the fuse, the crate fires six rockets 0.12 s apart. If the crate is gone or
        /// inactive when the fuse ends, no rockets fly.
        /// </summary>
        static IEnumerator Launch(ModObject o, PlayerData by)
        {
            yield return new WaitForSeconds(FuseTime);
            if (o == null || !o.gameObject.activeInHierarchy)
                yield break;
            o.Play("Launch");
            // Only a hero lighting counts as hero-lit. Any other lighter, including a null one,
            // turns the rockets on the hero.
            bool heroLit = by != null && by.IsHero;
            global::Room room = RoomOf(o);
            Vector2 crate = P(o.gameObject);
            Vector2 from = crate + new Vector2(0f, 20f);
            for (int i = 0; i < 6; i++)
            {
                Vector2 to;
                if (heroLit)
                {
                    // Monsters are looked up again for each rocket, so later rockets follow the
                    // room as it changes. With no monsters, a rocket lands at a random point
                    // within 60 of the crate.
                    List<global::Player> foes = MonstersIn(room);
                    to = foes.Count > 0
                        ? (Vector2)foes[UnityEngine.Random.Range(0, foes.Count)].transform.position
                        : crate + UnityEngine.Random.insideUnitCircle * 60f;
                }
                else
                {
                    // Trap rockets land within 16 of the hero, or around the crate when there is
                    // no hero.
                    GameObject hero = ModUtil.Hero();
                    to = (hero != null ? (Vector2)hero.transform.position : crate)
                        + UnityEngine.Random.insideUnitCircle * 16f;
                }
                // SafePoint may move the target away from where it was aimed, with 6 passed as its
                // margin.
                to = ModUtil.SafePoint(crate, to, 6f);
                o.StartCoroutine(Rocket(o.gameObject, by, heroLit, from, to, i));
                ObjectKit.PlaySound("SoundTrapRapidfireShoot", o.transform);
                yield return new WaitForSeconds(0.12f);
            }
        }

        /// <summary>
        /// Flies one rocket prop along an arc and, on landing, spawns the burst that does the
        /// damage.
        /// </summary>
        static IEnumerator Rocket(GameObject crate, PlayerData by, bool heroLit,
                                  Vector2 from, Vector2 to, int n)
        {
            GameObject rocket = Fx(s_rocket, from);
            float t = 0f;
            // Flight time is 0.7 s. The last frame clamps k to 1, so the rocket always ends
            // exactly on to.
            float T = 0.7f;
            Vector2 prev = from;
            while (t < T)
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / T);
                // A straight line plus a parabola of height 184·k·(1-k). At k = 0.5 the arc peaks
                // 46 units above the line.
                Vector2 p = Vector2.Lerp(from, to, k) + new Vector2(0f, 184f * k * (1f - k));
                if (rocket != null)
                {
                    rocket.transform.position = new Vector3(p.x, p.y, rocket.transform.position.z);
                    Vector2 d = p - prev;
                    if (d.sqrMagnitude > 0.0001f)
                        rocket.transform.rotation =
                            Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
                }
                prev = p;
                yield return null;
            }
            Kill(rocket);
            // Rocket n uses colour n % 4, so six rockets burst Pink, Gold, Cyan, Lime, Pink, Gold.
            GameObject burst = (heroLit ? s_fwHero : s_fwTrap)[n % 4];
            if (burst == null)
                yield break;
            // Hero bursts use the hero's damage source. Trap bursts are owned by the crate, with
            // the lighter as the third DamageSource argument.
            DamageSource src = heroLit
                ? ModUtil.HeroSource()
                : new DamageSource(crate, crate, by);
            try { FxFactory.SpawnOwned(burst, to, src); }
            catch (Exception ex) { Plugin.Log.LogWarning("Firework: " + ex.Message); }
            ObjectKit.PlaySound("SoundDeathExplosionSmall", crate != null ? crate.transform : null);
        }

        // --- the Lever Trio -----------------------------------------------
        static void RegLevers()
        {
            // Hero-only, with a 0.5 s cooldown and no use limit; the puzzle's own state decides
            // when it ends. Setup on each spawn draws a new puzzle.
            ObjectKit.Register(new ObjectDef
            {
                id = Levers, name = "Lever Trio", art = "ObjBLeverTrio",
                vault = "Three levers: sun, moon and star",
                tip1 = "Pull the levers in the right order",
                tip2 = "Three wrong tries and they jam for good",
                kind = ObjKind.ActionProp, users = ObjUser.Hero, actionText = "PULL",
                uses = 0, cooldown = 0.5f, bounce = false,
                useSound = "SoundTrapPlungerDown",
                once = new HashSet<string> { "Buzz" },
                then = new Dictionary<string, string> { { "Buzz", "Idle" } },
                onUse = u => Brain<LeverBrain>(u.obj.gameObject).Pull(u),
                onSpawned = go => Brain<LeverBrain>(go).Setup(),
                spawn = Spawn(3f, 2, Calm),
                useBox = new Vector2(40, 26), bodySize = new Vector2(28, 6)
            });

            // The hatch has zero spawn weight; here it comes from the solved levers through
            // SpawnAt. One use pays 30 gold and 1 health.
            ObjectKit.Register(new ObjectDef
            {
                id = Stash, name = "Hidden Hatch", art = "ObjBHatch",
                vault = "A trapdoor that opens for those who read the floor",
                tip1 = "Open: gold and a ration",
                tip2 = "The levers opened it",
                kind = ObjKind.ActionProp, users = ObjUser.Hero, actionText = "OPEN",
                uses = 1, offDuringFight = false,
                useSound = "SoundDoorCreakAnimated",
                then = new Dictionary<string, string> { { "Use", "Spent" } },
                onUse = u => u.obj.StartCoroutine(OpenStash(u)),
                spawn = new ObjSpawn { weight = 0f },
                useBox = new Vector2(26, 20), bodySize = new Vector2(16, 8), bodyY = 4f
            });
        }

        /// <summary>
        /// Holds the puzzle for one lever set: the glyph on each lever, the glyph order shown by
        /// the scratches, the levers that are down, and the progress and mistake counts.
        /// </summary>
        public class LeverBrain : MonoBehaviour
        {
            // Plaques above the levers, and scratches on the floor below that
            // give the order.
            const float LeverY = 10f;
            const float PlaqueY = 19f;
            const float ScratchY = -8f;
            static readonly float[] LeverX = { -9f, 0f, 9f };
            static readonly string[] Glyph = { "Sun", "Moon", "Star" };
            /// <summary>
            /// m_plaque[i] is the glyph index (Sun, Moon, Star) on lever i. m_order[i] is the glyph
            /// that must be pulled i-th, drawn as the scratch under lever i.
            /// </summary>
            readonly int[] m_plaque = new int[3];
            readonly int[] m_order = new int[3];
            readonly bool[] m_down = new bool[3];
            readonly GameObject[] m_lever = new GameObject[3];
            readonly List<GameObject> m_deco = new List<GameObject>();

            /// <summary>
            /// Resets a to 0, 1, 2 and then does a Fisher-Yates shuffle, so all six orders are
            /// equally likely.
            /// </summary>
            static void Shuffle(int[] a)
            {
                for (int i = 0; i < 3; i++)
                    a[i] = i;
                for (int i = 2; i > 0; i--)
                {
                    int j = UnityEngine.Random.Range(0, i + 1);
                    int t = a[i]; a[i] = a[j]; a[j] = t;
                }
            }

            /// <summary>
            /// Draws two independent shuffles, one for the plaques and one for the order. It resets
            /// progress and mistakes, and places plaques, scratches and three raised levers.
            /// </summary>
            public void Setup()
            {
                StopAllCoroutines();
                Clean();
                Shuffle(m_plaque);
                Shuffle(m_order);
                m_step = 0;
                m_mistakes = 0;
                m_done = false;
                for (int i = 0; i < 3; i++)
                {
                    m_deco.Add(Child(s_glyphs[Glyph[m_plaque[i]]], transform, LeverX[i], PlaqueY));
                    // Scratch i names the glyph for step i, not the lever below it. To solve the
                    // puzzle, pull the lever whose plaque matches scratch 0, then scratch 1, then
                    // scratch 2.
                    m_deco.Add(Child(s_glyphs["Scratch" + Glyph[m_order[i]]], transform, LeverX[i], ScratchY, 90f));
                    m_down[i] = false;
                    m_lever[i] = Child(s_leverUp, transform, LeverX[i], LeverY);
                }
            }

            void Clean()
            {
                foreach (GameObject d in m_deco)
                    Kill(d);
                m_deco.Clear();
                for (int i = 0; i < 3; i++)
                {
                    Kill(m_lever[i]);
                    m_lever[i] = null;
                }
            }

            /// <summary>
            /// Swaps the lever prop for its up or down version and records its state.
            /// </summary>
            void SetLever(int i, bool down)
            {
                Kill(m_lever[i]);
                m_lever[i] = Child(down ? s_leverDown : s_leverUp, transform, LeverX[i], LeverY);
                m_down[i] = down;
            }

            int m_step;
            int m_mistakes;
            bool m_done;

            /// <summary>
            /// A pull after the puzzle is solved or jammed does nothing, and a lever already down
            /// only gives a tip.
            /// </summary>
            public void Pull(ObjUse u)
            {
                if (m_done)
                    return;
                // Which lever: the one nearest where the rider stands.
                float dx = u.Body != null ? u.Body.transform.position.x - transform.position.x : 0f;
                // The lever is chosen by the rider's offset from the centre, split at half the
                // lever spacing (4.5). For example, dx -6 picks lever 0, dx 3 picks lever 1 and dx
                // 5 picks lever 2.
                int pick = dx < -LeverX[2] * 0.5f ? 0 : dx > LeverX[2] * 0.5f ? 2 : 1;
                if (m_down[pick])
                {
                    Say(u.pd, "Lever Trio", "That lever is already down.", "Pull another one.");
                    return;
                }
                SetLever(pick, true);
                // Right when the pulled lever's glyph is the one due at this step. For example,
                // with plaques Moon, Star, Sun and scratches Star, Sun, Moon, the first pull must
                // be lever 1.
                if (m_plaque[pick] == m_order[m_step])
                {
                    m_step++;
                    if (m_step >= 3)
                        StartCoroutine(Solved(u));
                    return;
                }
                m_mistakes++;
                // Every wrong pull counts, and the third one jams.
                StartCoroutine(Wrong(u, m_mistakes >= 3));
            }

            /// <summary>
            /// Buzzes, then after another 0.25 s raises all three levers and restarts from step 0,
            /// whether or not it jams. A jam also marks the set spent and plays Jam.
            /// </summary>
            IEnumerator Wrong(ObjUse u, bool jam)
            {
                ModObject o = u.obj;
                yield return new WaitForSeconds(0.2f);
                if (o != null)
                    o.Play("Buzz");
                Fx(s_dust, (Vector2)transform.position + new Vector2(0f, 2f));
                ObjectKit.PlaySound("SoundPurchaseCantAfford", transform);
                yield return new WaitForSeconds(0.25f);
                for (int i = 0; i < 3; i++)
                    SetLever(i, false);
                m_step = 0;
                if (jam)
                {
                    m_done = true;
                    if (o != null)
                    {
                        o.Spent();
                        o.Play("Jam");
                    }
                    Say(u.pd, "Lever Trio", "Wrong again. The levers jam for good.", "");
                }
                else
                    Say(u.pd, "Lever Trio", "Wrong order. The levers spring back.",
                        (3 - m_mistakes) + (3 - m_mistakes == 1 ? " try left." : " tries left."));
            }

            /// <summary>
            /// Blocks further pulls and spends the levers at once, then after 0.35 s records the
            /// secret and tries to spawn the hatch 24 units below.
            /// </summary>
            IEnumerator Solved(ObjUse u)
            {
                m_done = true;
                ModObject o = u.obj;
                if (o != null)
                    o.Spent();
                yield return new WaitForSeconds(0.35f);
                ObjectKit.PlaySound("SoundDoorOpenAnimated", transform);
                Vector2 at = (Vector2)transform.position + new Vector2(0f, -24f);
                Fx(s_dust, at);
                Found(SecLevers, (Vector2)transform.position + new Vector2(0f, PlaqueY + 7f));
                global::Room room = RoomOf(o);
                GameObject made = room != null
                    ? ObjectKit.SpawnAt(Stash, room, at) : null;
                // If no hatch could be placed, the same 30 gold and 1 health are paid at once.
                if (made == null)
                {
                    Gold(u.pd, 30);
                    if (u.pd != null)
                        HealFull(u.pd.GameObject, 1f);
                    Fx(s_coins, at);
                    Say(u.pd, "Lever Trio", "Click. Something falls out: 30 gold",
                        "and 1 health back.");
                }
                else
                    Say(u.pd, "Lever Trio", "Click, click, click. A hatch opens", "in the floor.");
            }

            void OnDisable() { Clean(); }
        }

        /// <summary>
        /// Pays 0.3 s after opening; the def's then map has already moved it to Spent.
        /// </summary>
        static IEnumerator OpenStash(ObjUse u)
        {
            yield return new WaitForSeconds(0.3f);
            Fx(s_coins, u.At + new Vector2(0f, 4f));
            ObjectKit.PlaySound("SoundGoldpickupMultiple", u.obj != null ? u.obj.transform : null);
            Gold(u.pd, 30);
            if (u.pd != null)
                HealFull(u.pd.GameObject, 1f);
            Say(u.pd, "Hidden Hatch", "30 gold and a ration: 1 health back.", "");
        }

        // --- the Cracked Wall ---------------------------------------------
        static void RegWall()
        {
            // The wall cannot be used and is only broken by hits. It sits on a wall, from floor 2,
            // at most one per floor.
            ObjectKit.Register(new ObjectDef
            {
                id = Wall, name = "Cracked Wall", art = "ObjBCrackedWall",
                vault = "An old wall with a hairline crack",
                tip1 = "Old stone. It does not look very strong",
                tip2 = "",
                kind = ObjKind.ActionProp, users = ObjUser.Hero, uses = 0,
                canUse = u => false,
                once = new HashSet<string> { "Hit", "Crumble" },
                then = new Dictionary<string, string> { { "Crumble", "Spent" } },
                customize = go => Hittable(go, 28f, 30f, 14f),
                onSpawned = go => Brain<WallBrain>(go).Reset(),
                spawn = Spawn(3f, 2, Rooms, 1, ObjPlace.Wall),
                useBox = new Vector2(36, 26), bodySize = new Vector2(26, 8), bodyY = 3f
            });
        }

        /// <summary>
        /// Counts blows up to four; m_last rejects blows less than 0.3 s apart.
        /// </summary>
        public class WallBrain : MonoBehaviour
        {
            int m_hits;
            float m_last;
            ModObject m_obj;

            public void Reset()
            {
                m_hits = 0;
                m_last = -10f;
                StopAllCoroutines();
            }

            void OnDamaged(DamageInfo info) { Hit(); }
            void OnKilled(DamageInfo info) { Hit(); }

            /// <summary>
            /// Blows one to three crack it further. The fourth crumbles it, spends it and opens the
            /// niche.
            /// </summary>
            void Hit()
            {
                if (m_hits >= 4 || Time.time - m_last < 0.3f)
                    return;
                m_last = Time.time;
                if (m_obj == null)
                    m_obj = GetComponent<ModObject>();
                if (m_obj == null)
                    return;
                m_hits++;
                Fx(s_dust, (Vector2)transform.position + new Vector2(0f, 4f));
                if (m_hits < 4)
                {
                    ObjectKit.PlaySound("SoundTrollRockLand", transform);
                    m_obj.Play("Hit");
                    // The crack frame follows 0.09 s after the Hit animation.
                    StartCoroutine(Then(0.09f, "Crack" + m_hits));
                    return;
                }
                ObjectKit.PlaySound("SoundDeathCrumbleLoud", transform);
                m_obj.Play("Crumble");
                m_obj.Spent();
                StartCoroutine(Open());
            }

            /// <summary>
            /// The check on m_hits keeps a late crack frame from replacing the crumble if the
            /// fourth blow landed in the meantime.
            /// </summary>
            IEnumerator Then(float t, string s)
            {
                yield return new WaitForSeconds(t);
                if (m_obj != null && m_hits < 4)
                    m_obj.Play(s);
            }

            /// <summary>
            /// Opens 0.65 s after crumbling. The wall records discovery and its secret, then drops
            /// the Skeleton Key unless the hero already holds one. If the key is not dropped, the
            /// niche holds 25 gold instead.
            /// </summary>
            IEnumerator Open()
            {
                yield return new WaitForSeconds(0.65f);
                var hero = SystemPlayers.GetHeroPlayerData();
                if (hero != null && m_obj != null)
                    ObjectKit.Discovered(hero, gameObject, m_obj.def);
                Vector2 at = transform.position;
                Found(SecWall, at + new Vector2(0f, 20f));
                GameObject drop = null;
                bool had = false;
                // had stays false with no hero, so the key drop is still tried.
                try { had = hero != null && SecretItems.HasSkeletonKey(hero); }
                catch { }
                if (!had)
                    try { drop = SecretItems.DropSkeletonKey(new Vector3(at.x, at.y - 6f, 0f)); }
                    catch (Exception ex) { Plugin.Log.LogWarning("Cracked Wall key: " + ex.Message); }
                if (drop != null)
                {
                    ObjectKit.PlaySound("SoundHealthPickupSpawn", transform);
                    Say(hero, "Cracked Wall", "The wall gives way. In the niche:", "a key made of bone.");
                }
                else
                {
                    Gold(hero, 25);
                    Fx(s_coins, at);
                    ObjectKit.PlaySound("SoundGoldpickupMultiple", transform);
                    Say(hero, "Cracked Wall", "The wall gives way. In the niche:", "an old purse, 25 gold.");
                }
            }
        }

        // --- the Keyhole + Golden Reliquary -------------------------------
        static void RegKeyhole()
        {
            // Hero-only, from floor 3. Its weight of 2.5 is overwritten before each floor by
            // BeforeRoomContent. A failed try plays Locked and returns to Idle; a success plays
            // Unlock and ends on Spent.
            ObjectKit.Register(new ObjectDef
            {
                id = Keyhole, name = "Mysterious Keyhole", art = "ObjBKeyhole",
                vault = "A keyhole in a slab of stone, with no door around it. It hums",
                tip1 = "A keyhole with no door",
                tip2 = "It wants a key made of bone",
                kind = ObjKind.ActionProp, users = ObjUser.Hero, actionText = "UNLOCK",
                uses = 0, cooldown = 1f, bounce = false,
                useSound = "",
                once = new HashSet<string> { "Locked", "Unlock" },
                then = new Dictionary<string, string> { { "Locked", "Idle" }, { "Unlock", "Spent" } },
                onUse = u => Unlock(u),
                spawn = Spawn(2.5f, 3, Calm),
                useBox = new Vector2(30, 26), bodySize = new Vector2(20, 6)
            });

            // Zero spawn weight: here it only appears through Raise. It plays Rise once on spawn,
            // then opens once for the Gilded Heart.
            ObjectKit.Register(new ObjectDef
            {
                id = Reliquary, name = "Golden Reliquary", art = "ObjBReliquary",
                vault = "A gold box that rose out of the floor. It beats",
                tip1 = "Open: the Gilded Heart and a purse of gold",
                tip2 = "",
                kind = ObjKind.ActionProp, users = ObjUser.Hero, actionText = "OPEN",
                uses = 1, offDuringFight = false,
                useSound = "SoundPortalOpen",
                once = new HashSet<string> { "Rise" },
                then = new Dictionary<string, string> { { "Rise", "Idle" }, { "Use", "Spent" } },
                onUse = u => u.obj.StartCoroutine(OpenReliquary(u)),
                onSpawned = go => Brain<RiseBrain>(go).Arm(),
                spawn = new ObjSpawn { weight = 0f },
                useBox = new Vector2(28, 24), bodySize = new Vector2(18, 6)
            });
        }

        /// <summary>
        /// Consumes the Skeleton Key if the user has one. Without a key, or if the check throws,
        /// the keyhole stays usable.
        /// </summary>
        static void Unlock(ObjUse u)
        {
            bool has = false;
            try { has = SecretItems.ConsumeSkeletonKey(u.pd); }
            catch (Exception ex) { Plugin.Log.LogWarning("Keyhole: " + ex.Message); }
            if (!has)
            {
                u.obj.Play("Locked");
                ObjectKit.PlaySound("SoundPurchaseCantAfford", u.obj.transform);
                Say(u.pd, "Mysterious Keyhole", "Locked. It wants a key made of bone.", "");
                return;
            }
            u.obj.Play("Unlock");
            u.obj.Spent();
            ObjectKit.PlaySound("SoundPortalActivate", u.obj.transform);
            Found(SecKeyhole, u.At + new Vector2(0f, 24f));
            Say(u.pd, "Mysterious Keyhole", "The bone key turns. The slab sinks", "into the floor...");
            // The reliquary rises in place of the slab after 0.95 s.
            u.obj.StartCoroutine(Raise(u.obj));
        }

        /// <summary>
        /// If a reliquary is placed, the slab is despawned. Otherwise the relic goes straight to
        /// the current hero at the slab's position.
        /// </summary>
        static IEnumerator Raise(ModObject o)
        {
            yield return new WaitForSeconds(0.95f);
            if (o == null)
                yield break;
            global::Room room = RoomOf(o);
            Vector2 at = P(o.gameObject);
            GameObject made = room != null ? ObjectKit.SpawnAt(Reliquary, room, at) : null;
            Fx(s_dust, at);
            if (made != null)
            {
                Kill(o.gameObject);   // The slab itself is spent.
                yield break;
            }
            // No reliquary could be placed: the relic is given straight away.
            GiveRelic(SystemPlayers.GetHeroPlayerData(), at);
        }

        static IEnumerator OpenReliquary(ObjUse u)
        {
            yield return new WaitForSeconds(0.35f);
            GiveRelic(u.pd, u.At);
        }

        /// <summary>
        /// Drops the Gilded Heart 4 units below the spot. The gold is 25 with the heart, or 60 if
        /// the heart could not be dropped.
        /// </summary>
        static void GiveRelic(PlayerData hero, Vector2 at)
        {
            GameObject heart = null;
            try { heart = SecretItems.DropGildedHeart(new Vector3(at.x, at.y - 4f, 0f)); }
            catch (Exception ex) { Plugin.Log.LogWarning("Reliquary: " + ex.Message); }
            int n = heart != null ? 25 : 60;
            Gold(hero, n);
            Fx(s_gold, at + new Vector2(0f, 16f));
            Fx(s_coins, at);
            ObjectKit.PlaySound("SoundGoldpickupMultiple", null);
            Say(hero, "Golden Reliquary", heart != null ? "Inside beats the Gilded Heart."
                    : "Inside: a pile of old crowns.", n + " gold as well.");
        }

        // Plays the rise once, on the first frame after the reliquary spawns.
        public class RiseBrain : MonoBehaviour
        {
            /// <summary>
            /// Set by Arm on spawn and cleared on the next Update, so Rise plays exactly once.
            /// </summary>
            bool m_armed;

            public void Arm()
            {
                m_armed = true;
            }

            void Update()
            {
                if (!m_armed)
                    return;
                m_armed = false;
                ModObject o = GetComponent<ModObject>();
                if (o != null)
                    o.Play("Rise");
            }
        }

        // --- the Sculptor's Altar -----------------------------------------
        static void RegAltar()
        {
            // Ghosts only, once, for 3 ectoplasm, in merchant or arcane rooms from floor 2. The
            // secret field links the def to SecAltar.
            ObjectKit.Register(new ObjectDef
            {
                id = Altar, name = "Sculptor's Altar", art = "ObjBSculptorAltar",
                vault = "Hammer, chisel and an empty plinth",
                tip1 = "Ghosts: pay ectoplasm for a secret statue",
                tip2 = "Then take it. Rarely, it is the legendary one",
                kind = ObjKind.ActionProp, users = ObjUser.Ghost, actionText = "CARVE",
                uses = 1, costEcto = 3, offDuringFight = false, bounce = false,
                useSound = "SoundGargoyleTurnToStone",
                secret = SecAltar,
                then = new Dictionary<string, string> { { "Use", "Spent" } },
                onUse = u => u.obj.StartCoroutine(Carve(u)),
                spawn = Spawn(2f, 2, ObjRoom.Merchant | ObjRoom.Arcane),
                useBox = new Vector2(32, 26), bodySize = new Vector2(26, 6)
            });
        }

        // Below, left, right, further below, the lower corners, then above.
        static readonly Vector2[] StatueSpots =
            { new Vector2(0f, -22f), new Vector2(-30f, -6f), new Vector2(30f, -6f),
              new Vector2(0f, -34f), new Vector2(-30f, -22f), new Vector2(30f, -22f),
              new Vector2(0f, 20f) };

        /// <summary>
        /// Tries the StatueSpots offsets in order and returns the first free one, or null.
        /// </summary>
        static Vector2? StatueSpot(ModObject o)
        {
            if (o == null)
                return null;
            global::Room room = RoomOf(o);
            Vector2 me = P(o.gameObject);
            // The room's prop rects: a spot that overlaps none is free, and the
            // chosen spot is added so the next statue finds what is left.
            List<Rect> taken = null;
            // If the room's prop list cannot be read, the overlap test below is skipped and only
            // the room checks apply.
            try { if (room != null) taken = R.Get<List<Rect>>(room, "m_propRects"); }
            catch { }
            foreach (Vector2 t in StatueSpots)
            {
                // A spot that SafePoint moves by more than 2 units (squared distance over 4) is
                // rejected instead of being used in its moved place.
                Vector2 p = ModUtil.SafePoint(me, me + t, 12f);
                if ((p - (me + t)).sqrMagnitude > 4f)
                    continue;   // moved by the safety check: not a free spot
                // The centre and the four points 10 units away must all be inside the room.
                bool clear = InRoom(room, p)
                    && InRoom(room, p + new Vector2(10f, 0f))
                    && InRoom(room, p + new Vector2(-10f, 0f))
                    && InRoom(room, p + new Vector2(0f, 10f))
                    && InRoom(room, p + new Vector2(0f, -10f));
                if (!clear)
                    continue;
                // The statue's footprint is 18 wide and 12 tall, starting 2 below the spot.
                Rect r = new Rect(p.x - 9f, p.y - 2f, 18f, 12f);
                bool used = false;
                if (taken != null)
                    foreach (Rect q in taken)
                        if (q.Overlaps(r)) { used = true; break; }
                if (used)
                    continue;
                // The footprint is added to the room's props, so a later statue looks for a
                // different spot.
                try { if (room != null) room.AddPropRect(r); }
                catch { }
                return p;
            }
            return null;
        }

        /// <summary>
        /// Carving reserves a spot, shows the forming effect, and spawns the statue 0.75 s later
        /// under the altar's parent with a 5% legendary chance.
        /// </summary>
        static IEnumerator Carve(ObjUse u)
        {
            Vector2? spot = StatueSpot(u.obj);
            if (spot == null)
            {
                // With no spot, the 3 ectoplasm is refunded and the altar rearms to Idle, so the
                // ghost can try again.
                u.Ecto(3f);
                if (u.obj != null)
                    u.obj.Rearm("Idle");
                Say(u.pd, "Sculptor's Altar", "No room here for a statue. Your", "ectoplasm is returned.");
                yield break;
            }
            Vector2 at = spot.Value;
            Fx(s_statueForm, at);
            yield return new WaitForSeconds(0.75f);
            GameObject made = null;
            try
            {
                // If the spawn fails, the 3 ectoplasm is refunded, but the altar stays spent.
                made = SecretStatues.SpawnSecretStatue(
                    new Vector3(at.x, at.y, 0f),
                    u.obj != null ? u.obj.transform.parent : null, StatueLegendary);
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Sculptor's Altar: " + ex.Message); }
            Fx(s_dust, at);
            if (made == null)
            {
                u.Ecto(3f);
                Say(u.pd, "Sculptor's Altar", "The chisel slips. Your ectoplasm", "is returned.");
                yield break;
            }
            ObjectKit.PlaySound("SoundStatueLimbBurstSettle", u.obj != null ? u.obj.transform : null);
            Say(u.pd, "Sculptor's Altar", "A secret statue stands before you.",
                "Take it before someone else does!");
        }

        // --- the Wishing Well ---------------------------------------------
        // WellCoins is the head count over every tossed coin, this run and the
        // runs before, and it is kept on disk.

        static ConfigFile s_cfg;
        /// <summary>
        /// The config entry behind WellCoins. It stays null if the config could not be set up.
        /// </summary>
        static ConfigEntry<int> s_wellCoins;

        /// <summary>
        /// Every read and write first makes sure the config is loaded. If it is not, reads give 0
        /// and writes are dropped, so every toss counts as the first.
        /// </summary>
        static int WellCoins
        {
            get { Cfg(); return s_wellCoins != null ? s_wellCoins.Value : 0; }
            set { Cfg(); if (s_wellCoins != null) s_wellCoins.Value = value; }
        }

        /// <summary>
        /// Loads the config on first access. If creating the file throws, s_cfg stays null and the
        /// next access tries again.
        /// </summary>
        static void Cfg()
        {
            if (s_cfg != null)
                return;
            try
            {
                // The file sits in BepInEx's config folder, separate from the plugin's main
                // config.
                s_cfg = new ConfigFile(Path.Combine(Paths.ConfigPath, "CrawlFurther.ObjectsB.cfg"), true);
                s_wellCoins = s_cfg.Bind("Progress", "WellCoins", 0,
                    "Coins tossed into wishing wells, all runs together (the Well Spirit rises at "
                    + WellCoinsForSpirit + ").");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("ObjectsB config: " + ex.Message);
            }
        }

        static void RegWell()
        {
            // Ten one-gold tosses per well with a 0.6 s cooldown. The Wish animation returns to
            // Idle.
            ObjectKit.Register(new ObjectDef
            {
                id = Well, name = "Wishing Well", art = "ObjBWishingWell",
                vault = "Toss a coin, make a wish. The well counts every coin",
                tip1 = "Toss in gold. Now and then a wish comes true",
                tip2 = "A wish heals you, or pays gold if unhurt",
                kind = ObjKind.ActionProp, users = ObjUser.Hero, actionText = "TOSS COIN",
                uses = WellTosses, cooldown = DiscoBeat, costGold = 1, bounce = false,
                useSound = "SoundStoreTeleportUpFlipCoin",
                once = new HashSet<string> { "Wish" },
                then = new Dictionary<string, string> { { "Wish", "Idle" } },
                onUse = u => u.obj.StartCoroutine(Toss(u)),
                spawn = Spawn(5f, 1, Calm),
                useBox = new Vector2(26, 22), bodySize = new Vector2(18, 6), bodyY = 3f
            });
        }

        // The Well Spirit: 100 coins over the runs raise it out of the well,
        // once, and it heals you and pays out. Every toss is kept, so the
        // hundredth toss is the spirit.
        static IEnumerator Toss(ObjUse u)
        {
            // The count is raised and written before the first wait, so a toss counts even if the
            // coroutine is cut short.
            int coins = WellCoins + 1;
            WellCoins = coins;
            yield return new WaitForSeconds(0.3f);
            ObjectKit.PlaySound("SoundIntroWater", u.obj != null ? u.obj.transform : null);
            // The spirit rises on any toss at or past 100 while its secret is unfound. Once it is
            // found, later tosses never raise it again.
            if (coins >= WellCoinsForSpirit && !Secrets.IsFound(SecWell))
            {
                if (u.obj != null)
                    u.obj.Play("Wish");
                Fx(s_spirit, u.At + new Vector2(0f, 8f));
                ObjectKit.PlaySound("SoundHymn1", u.obj != null ? u.obj.transform : null);
                yield return new WaitForSeconds(0.8f);
                if (u.pd != null)
                    HealFull(u.pd.GameObject, 99f);
                Gold(u.pd, 30);
                Found(SecWell, u.At + new Vector2(0f, 30f));
                Say(u.pd, "The Well Spirit", "A hundred coins! The Well Spirit rises:",
                    "full health and 30 gold.");
                yield break;
            }
            // Otherwise there is a 10% wish: 1 health for a hurt hero, or 3 gold back for one at
            // full health.
            if (UnityEngine.Random.value < 0.1f)
            {
                if (u.obj != null)
                    u.obj.Play("Wish");
                ObjectKit.PlaySound("SoundStatUpFromProp", u.obj != null ? u.obj.transform : null);
                Fx(s_sparkle, u.At + new Vector2(0f, 14f));
                if (u.pd != null && Hurt(u.pd.GameObject))
                {
                    HealFull(u.pd.GameObject, 1f);
                    Say(u.pd, "Wishing Well", "Your wish comes true: 1 health back.",
                        coins + " coins in wells so far.");
                }
                else
                {
                    Gold(u.pd, FortuneCost);
                    Say(u.pd, "Wishing Well", "Your wish comes true: " + FortuneCost + " gold back.",
                        coins + " coins in wells so far.");
                }
                yield break;
            }
            // The full-well line shows once the well's ten tosses are used up.
            Say(u.pd, "Wishing Well", u.obj != null && u.obj.IsSpent ? "Plip. The well is full of coins now." : "Plip.",
                coins + " coins in wells so far.");
        }

        // --- the Watching Portrait ----------------------------------------
        static void RegPortrait()
        {
            // Cannot be used. The brain opens it when the hero stands still before it. Wink leads
            // to Swing and Swing to Spent.
            ObjectKit.Register(new ObjectDef
            {
                id = Portrait, name = "Watching Portrait", art = "ObjBPortrait",
                vault = "A stern noble in a gilt frame",
                tip1 = "His eyes follow you around the room",
                tip2 = "He seems to be waiting for something",
                kind = ObjKind.ActionProp, users = ObjUser.Hero, uses = 0,
                canUse = u => false,
                once = new HashSet<string> { "Wink", "Swing" },
                then = new Dictionary<string, string> { { "Wink", "Swing" }, { "Swing", "Spent" } },
                onSpawned = go => Brain<PortraitBrain>(go).Reset(),
                spawn = Spawn(3f, 1, Calm, 1, ObjPlace.Wall),
                useBox = new Vector2(30, 26), bodySize = new Vector2(22, 6)
            });
        }

        /// <summary>
        /// Tracks which way the eyes look, the hero's last position and how long the hero has stood
        /// still. Once it has opened, m_done stops all of this.
        /// </summary>
        public class PortraitBrain : MonoBehaviour
        {
            string m_eyes = "Idle";
            ModObject m_obj;
            Vector2 m_lastPos;
            float m_still;
            bool m_done;

            public void Reset()
            {
                m_eyes = "Idle";
                m_still = 0f;
                m_done = false;
                m_lastPos = Vector2.zero;
                StopAllCoroutines();
            }

            /// <summary>
            /// Nothing happens while the object is off or there is no hero.
            /// </summary>
            void Update()
            {
                if (m_done)
                    return;
                if (m_obj == null)
                    m_obj = GetComponent<ModObject>();
                if (m_obj == null || m_obj.IsOff)
                    return;
                GameObject hero = ModUtil.Hero();
                if (hero == null)
                    return;
                Vector2 h = hero.transform.position;
                Vector2 me = transform.position;
                Vector2 d = h - me;
                global::Room room = RoomOf(m_obj);
                // The eyes follow a hero within 70 units in the same room: EyesL when the hero is
                // more than 8 to the left, EyesR when more than 8 to the right, Idle in between or
                // when far away.
                bool near = d.magnitude < 70f && InRoom(room, h);
                // m_eyes remembers the last look played, so a state is played only when it
                // changes.
                string want = near ? (d.x < -8f ? "EyesL" : d.x > 8f ? "EyesR" : "Idle") : "Idle";
                if (want != m_eyes)
                {
                    // Only where the frame is on its own: a wink and a swing win.
                    if (m_obj.State == "Idle" || m_obj.State == "EyesL" || m_obj.State == "EyesR")
                    {
                        m_eyes = want;
                        m_obj.Play(want);
                    }
                }
                // Help it see you: before the frame, standing still, holding its gaze.
                if (d.y < 2f && d.magnitude < 44f && (h - m_lastPos).sqrMagnitude < 0.05f)
                    m_still += Time.deltaTime;
                else
                    m_still = 0f;
                // m_lastPos starts at zero after Reset, so the first frame almost never counts as
                // still. Stillness means moving less than about 0.22 units (0.05 squared) between
                // frames. The hero must also be within 44 units and no more than 2 above the
                // frame.
                m_lastPos = h;
                // Five seconds of stillness open it. Open sets m_done before its first wait, so
                // the next Update returns early and the coroutine starts only once.
                if (m_still >= StillTime)
                    StartCoroutine(Open());
            }

            /// <summary>
            /// Winks, spends and records discovery at once, then after 0.96 s pays 25 gold and
            /// records the secret.
            /// </summary>
            IEnumerator Open()
            {
                m_done = true;
                m_obj.Play("Wink");
                m_obj.Spent();
                ObjectKit.PlaySound("SoundDoorCreakAnimated", transform);
                var hero = SystemPlayers.GetHeroPlayerData();
                if (hero != null)
                    ObjectKit.Discovered(hero, gameObject, m_obj.def);
                yield return new WaitForSeconds(0.96f);
                Vector2 at = (Vector2)transform.position + new Vector2(0f, 8f);
                Gold(hero, 25);
                Fx(s_coins, at);
                ObjectKit.PlaySound("SoundGoldpickupMultiple", transform);
                Found(SecPortrait, at + new Vector2(0f, 24f));
                Say(hero, "Watching Portrait", "He winks. The frame swings open:", "25 gold on the shelf.");
            }
        }

        // --- the Golden Duck ----------------------------------------------
        static void RegDuck()
        {
            // Zero weight with a 0.002 chance per room, placed inside a rect. The secret field
            // ties it to SecDuck. It has one squeak, for anyone.
            ObjectKit.Register(new ObjectDef
            {
                id = Duck, name = "Golden Duck", art = "ObjBGoldenDuck",
                vault = "A tiny golden rubber duck",
                tip1 = "Squeak it! Gold, health or ectoplasm for whoever does",
                tip2 = "Very rare",
                kind = ObjKind.ActionProp, users = ObjUser.Any, actionText = "SQUEAK",
                uses = 1, offDuringFight = false,
                useSound = "SoundShamanMask_Squeeze",
                secret = SecDuck,
                onUse = u => u.obj.StartCoroutine(Squeak(u)),
                spawn = new ObjSpawn
                {
                    weight = 0f, chance = DuckRoomChance,
                    rooms = Rooms, place = ObjPlace.Rect
                },
                useBox = new Vector2(18, 16), bodySize = new Vector2(6, 3)
            });
        }

        /// <summary>
        /// The hero gets 25 gold. A monster heals 2. Any other user, so a ghost, gets 3 ectoplasm.
        /// The duck despawns 0.45 s later.
        /// </summary>
        static IEnumerator Squeak(ObjUse u)
        {
            Fx(s_gold, u.At + new Vector2(0f, 6f));
            if (u.IsHero)
            {
                Gold(u.pd, 25);
                Say(u.pd, "Golden Duck", "Squeak! 25 gold.", "");
            }
            else if (u.IsMonster)
            {
                u.Heal(2f);
                Say(u.pd, "Golden Duck", "Squeak! 2 health back.", "");
            }
            else
            {
                u.Ecto(3f);
                Say(u.pd, "Golden Duck", "Squeak! 3 ectoplasm.", "");
            }
            ObjectKit.PlaySound("SoundGoldpickupMultiple", u.obj != null ? u.obj.transform : null);
            yield return new WaitForSeconds(0.45f);
            if (u.obj != null)
            {
                Fx(s_sparkle, u.At + new Vector2(0f, 4f));
                Kill(u.obj.gameObject);
            }
        }

        // --- the hook -----------------------------------------------------
        // Before a floor's things are placed: the Keyhole is ten times as
        // likely while the hero holds the Skeleton Key.
        internal static void BeforeRoomContent()
        {
            // Runs before each floor's objects are placed. Nothing happens if the Keyhole def is
            // missing.
            ObjectDef d;
            if (!ObjectKit.Defs.TryGetValue(Keyhole, out d))
                return;
            bool key = false;
            try { global::PlayerData h = global::SystemPlayers.GetHeroPlayerData(); key = h != null && SecretItems.HasSkeletonKey(h); }
            catch { }
            // The weight is written on the shared def, so it holds for every room of that floor
            // until the next call.
            d.spawn.weight = key ? 25f : 2.5f;
        }

        // --- the journal --------------------------------------------------
        static void RegSecrets()
        {
            // The eight journal entries. SelfCheck holds each riddle to 75 characters, each rarity
            // to 30 and each text to 120, and rejects the characters in "%{|}~[]" in any of them.
            Secrets.Add(new SecretDef
            {
                id = SecJackpot, group = "Objects", name = "Triple Crown",
                iconSheet = "ObjBSlotMachine",
                riddle = "Three crowns in a row and the bandit pays a king's ransom.",
                rarity = "Very rare",
                text = "Three crowns on the Slot Machine: the jackpot."
            });
            Secrets.Add(new SecretDef
            {
                id = SecLevers, group = "Objects", name = "The Three Levers",
                iconSheet = "ObjBLeverTrio",
                riddle = "Before you pull, read the floor. The scratches keep the order.",
                rarity = "Rare room puzzle",
                text = "Pull the levers in the scratched order and a hidden hatch opens."
            });
            Secrets.Add(new SecretDef
            {
                id = SecWall, group = "Objects", name = "The Cracked Wall",
                iconSheet = "ObjBCrackedWall",
                riddle = "One wall has a hairline crack. Strike it until it gives.",
                rarity = "Rare, floor 2 and deeper",
                text = "Four blows bring it down. In the niche behind it sleeps the Skeleton Key."
            });
            Secrets.Add(new SecretDef
            {
                id = SecKeyhole, group = "Objects", name = "The Lock With No Door",
                iconSheet = "ObjBKeyhole",
                riddle = "A keyhole stands alone in a stone slab. It wants a key of bone.",
                rarity = "Rare, floor 3 and deeper",
                text = "The Skeleton Key turns, the slab sinks and a golden reliquary rises with the Gilded Heart inside."
            });
            Secrets.Add(new SecretDef
            {
                id = SecAltar, group = "Objects", name = "The Sculptor's Altar",
                iconSheet = "ObjBSculptorAltar",
                riddle = "The sculptor works only for the dead, and only for a full bar.",
                rarity = "Rare, floor 2 and deeper",
                text = "A ghost pays ectoplasm and the altar carves a secret statue."
            });
            Secrets.Add(new SecretDef
            {
                id = SecWell, group = "Objects", name = "The Well Spirit",
                iconSheet = "ObjBWishingWell",
                riddle = "Pennies make wishes. A hundred pennies make a friend.",
                rarity = "A hundred coins over many runs",
                text = "A hundred coins in wishing wells raise the Well Spirit, who heals and pays."
            });
            Secrets.Add(new SecretDef
            {
                id = SecPortrait, group = "Objects", name = "The Watching Portrait",
                iconSheet = "ObjBPortrait",
                riddle = "His eyes follow you. Stand still and stare back a while.",
                rarity = "Uncommon portrait, shy",
                text = "Stand still before the portrait and he winks, swings open and pays."
            });
            Secrets.Add(new SecretDef
            {
                id = SecDuck, group = "Objects", name = "The Golden Duck",
                iconSheet = "ObjBGoldenDuck",
                riddle = "Somewhere a little golden duck wants squeezing.",
                rarity = "Very rare",
                text = "Squeak! Gold, health or ectoplasm for whoever squeezes it."
            });
        }

        // --- self check ---------------------------------------------------
        public static void SelfCheck(Action<string> bad)
        {
            // Reports each problem through bad and does not throw. It checks that every object was
            // built and every template and indicator exists.
            foreach (string id in Ids)
                if (!ObjectKit.Built.ContainsKey(id))
                    bad("objectsB: " + id + " not built");

            // Only the single templates are listed here; the tile, reel and glyph dictionaries and
            // the firework arrays are checked in their own loops below.
            Dictionary<string, GameObject> fx = new Dictionary<string, GameObject>
            {
                { "notes", s_notes }, { "confetti", s_confetti }, { "rain", s_rain },
                { "gold", s_gold }, { "blast", s_blast }, { "rocket", s_rocket },
                { "spores", s_spores }, { "coins", s_coins }, { "spirit", s_spirit },
                { "card", s_card }, { "sparkle", s_sparkle }, { "dust", s_dust },
                { "jackpot", s_jackpot }, { "statueForm", s_statueForm },
                { "leverUp", s_leverUp }, { "leverDown", s_leverDown }
            };
            foreach (var kv in fx)
                if (kv.Value == null)
                    bad("objectsB fx " + kv.Key + " missing");
            foreach (var kv in s_tiles)
                if (kv.Value == null)
                    bad("objectsB tile " + kv.Key + " missing");
            foreach (var kv in s_symbols)
                if (kv.Value == null)
                    bad("objectsB reel symbol " + kv.Key + " missing");
            foreach (var kv in s_glyphs)
                if (kv.Value == null)
                    bad("objectsB glyph " + kv.Key + " missing");
            for (int i = 0; i < 4; i++)
                if (s_fwHero[i] == null || s_fwTrap[i] == null)
                    bad("objectsB firework " + FwColours[i] + " missing");
            if (s_fever == null || s_hat == null || s_groove == null || Array.IndexOf(s_groove, null) >= 0)
                bad("objectsB indicators missing");

            // The expected slot payback is compared against the pull cost; if it reached 5 gold,
            // the machine would pay back as much as it takes.
            float slot = 2.9f;
            if (slot >= SlotCost)
                bad("objectsB slot machine pays back " + slot + " per " + SlotCost);
            // Only this file's secrets are inspected: group "Objects" with an "ObjB" id.
            foreach (SecretDef d in Secrets.All)
            {
                if (d.group != "Objects" || !d.id.StartsWith("ObjB"))
                    continue;
                if (d.riddle == null || d.riddle.Length > 75)
                    bad("objectsB secret " + d.id + " riddle over 75");
                if (d.rarity == null || d.rarity.Length > 30)
                    bad("objectsB secret " + d.id + " rarity over 30");
                if (d.text == null || d.text.Length > 120)
                    bad("objectsB secret " + d.id + " text over 120");
                // The same forbidden-character set applies to every shown field of a secret, and
                // after this loop to every fortune.
                foreach (string s in new[] { d.name, d.riddle, d.rarity, d.text })
                    if (s != null && s.IndexOfAny("%{|}~[]".ToCharArray()) >= 0)
                        bad("objectsB secret " + d.id + " has a forbidden character");
                if (SpriteSheets.Get(d.iconSheet) == null)
                    bad("objectsB secret " + d.id + " picture sheet missing");
            }
            // Fortunes are only checked for forbidden characters, not for length; Split breaks the
            // long ones over two lines.
            foreach (string f in Fortunes)
                if (f.IndexOfAny("%{|}~[]".ToCharArray()) >= 0)
                    bad("objectsB fortune has a forbidden character: " + f);
        }
    }
}
