/*
 * Defines 21 monster definitions, the deity they belong to, and the kit methods that build each
 * monster's attacks from its sprite sheet, then wires all of it into the game in Register. Each
 * MonsterDef carries two callbacks: a kit method that empties the player's attack list and refills
 * it with new clips, and LeaveBrine, which adds the shared death and hit effects. Many kits also
 * write clips into static fields of behaviour types. Register attaches those behaviour types to
 * each monster's traits through the Quirks table. Register builds the effects first, then traits,
 * monsters and evolution links, and last hooks the attack event and the slot portrait.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    public static class BelMoraPack
    {
        /// <summary>
        /// The definitions form three tiers by evolveCost. Three have cost 0 and health 3.5 to 4.5.
        /// Six have cost 2.5 and health 5.5 to 7. Twelve have cost 4.5 and health 12.5 to 14. Each
        /// entry in the first two tiers names two ids in evolveTo, and every named id is defined
        /// further down in this same list, which is the list passed to LinkEvolutions. Top-tier
        /// entries have no evolveTo, and every entry uses LeaveBrine as customize.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            new MonsterDef { id = "BellUrchin", art = "BelUrchin", basePrefab = "EnemyMushroom",
                health = 4f, evolveCost = 0f, evolveTo = new[] { "BellDiver", "Spinewalker" },
                kit = UrchinKit, customize = LeaveBrine },
            new MonsterDef { id = "Lurefish", art = "BelLurefish", basePrefab = "EnemyGiantRat_Fireball",
                health = 3.5f, evolveCost = 0f, evolveTo = new[] { "SaltSiren", "BrineLamprey" },
                kit = LurefishKit, customize = LeaveBrine },
            new MonsterDef { id = "BarnacleCrab", art = "BelCrab", basePrefab = "EnemyGnome",
                health = 4.5f, speedMult = 0.9f, evolveCost = 0f, evolveTo = new[] { "BellHermit", "AnemoneBoxer" },
                kit = CrabKit, customize = LeaveBrine },

            new MonsterDef { id = "BellDiver", art = "BelDiver", basePrefab = "EnemyOrc",
                health = 7f, speedMult = 0.9f, evolveCost = 2.5f, damageMult = 1.1f, evolveTo = new[] { "DrownedBell", "DrownedCaptain" },
                kit = DiverKit, customize = LeaveBrine },
            new MonsterDef { id = "Spinewalker", art = "BelSpinewalker", basePrefab = "EnemyGiantSpider_Standard",
                health = 6f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "CrownOfThorns", "BroodUrchin" },
                kit = SpinewalkerKit, customize = LeaveBrine },
            new MonsterDef { id = "SaltSiren", art = "BelSiren", basePrefab = "EnemyWitch",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "TideMatriarch", "JellySiren" },
                kit = SirenKit, customize = LeaveBrine },
            new MonsterDef { id = "BrineLamprey", art = "BelLamprey", basePrefab = "EnemyTentacleGlutton",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.3f, evolveTo = new[] { "GulperEel", "SlimeHag" },
                kit = LampreyKit, customize = LeaveBrine },
            new MonsterDef { id = "BellHermit", art = "BelHermit", basePrefab = "EnemyBlobfish",
                health = 6.5f, speedMult = 1.35f, evolveCost = 2.5f, damageMult = 1.3f, evolveTo = new[] { "AbyssKraken", "BelltowerHermit" },
                kit = HermitKit, customize = LeaveBrine },
            new MonsterDef { id = "AnemoneBoxer", art = "BelBoxer", basePrefab = "EnemyScorpion",
                health = 6.5f, evolveCost = 2.5f, evolveTo = new[] { "AnemoneColossus", "ReefChampion" },
                kit = BoxerKit, customize = LeaveBrine },

            new MonsterDef { id = "DrownedBell", art = "BelDrownedBell", basePrefab = "EnemyTroll",
                health = 14f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = BellKit, customize = LeaveBrine },
            new MonsterDef { id = "DrownedCaptain", art = "BelCaptain", basePrefab = "EnemyMinotaur",
                health = 13f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = CaptainKit, customize = LeaveBrine },
            new MonsterDef { id = "CrownOfThorns", art = "BelCrownThorns", basePrefab = "EnemyCapraDemon",
                health = 13f, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = CrownKit, customize = LeaveBrine },
            new MonsterDef { id = "BroodUrchin", art = "BelBrood", basePrefab = "EnemyGhoul",
                health = 13.5f, speedMult = 0.8f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = BroodKit, customize = LeaveBrine },
            new MonsterDef { id = "TideMatriarch", art = "BelMatriarch", basePrefab = "EnemyPriestess",
                health = 13f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = MatriarchKit, customize = LeaveBrine },
            new MonsterDef { id = "JellySiren", art = "BelJellySiren", basePrefab = "EnemyFacelessShaman",
                health = 12.5f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = JellyKit, customize = LeaveBrine },
            new MonsterDef { id = "GulperEel", art = "BelGulperEel", basePrefab = "EnemyDemonSnake",
                health = 12.5f, evolveCost = 4.5f,
                kit = GulperKit, customize = LeaveBrine },
            new MonsterDef { id = "SlimeHag", art = "BelSlimeHag", basePrefab = "EnemyStingerTadpole_Giant",
                health = 13f, speedMult = 0.9f, evolveCost = 4.5f,
                kit = HagKit, customize = LeaveBrine },
            new MonsterDef { id = "AbyssKraken", art = "BelKraken", basePrefab = "EnemyOctopusHead",
                health = 13.5f, speedMult = 0.8f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = KrakenKit, customize = LeaveBrine },
            new MonsterDef { id = "BelltowerHermit", art = "BelBelltower", basePrefab = "EnemyDarkGuardian",
                health = 14f, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = BelltowerKit, customize = LeaveBrine },
            new MonsterDef { id = "AnemoneColossus", art = "BelColossus", basePrefab = "EnemySkeletonGiantShield",
                health = 14f, speedMult = 0.8f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = ColossusKit, customize = LeaveBrine },
            new MonsterDef { id = "ReefChampion", art = "BelChampion", basePrefab = "EnemyEyelessBeast",
                health = 13f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = ChampionKit, customize = LeaveBrine },
        };

        /// <summary>
        /// Maps a monster id to the behaviour type that Register adds to that monster's traits. It
        /// holds 20 ids; Spinewalker has no entry, so TryGetValue fails for it and its traits get
        /// no behaviour from this table. A duplicate key in this initializer would throw when the
        /// class is first initialised.
        /// </summary>
        private static readonly Dictionary<string, Type> Quirks = new Dictionary<string, Type>
        {
            { "BellUrchin", typeof(UrchinGrip) }, { "Lurefish", typeof(LureBait) }, { "BarnacleCrab", typeof(CrabSidle) },
            { "BellDiver", typeof(DiverAnchor) }, { "SaltSiren", typeof(SirenTidesong) }, { "BrineLamprey", typeof(LampreyLatch) },
            { "BellHermit", typeof(HermitBell) }, { "AnemoneBoxer", typeof(BoxerFootwork) }, { "DrownedBell", typeof(BellCast) },
            { "DrownedCaptain", typeof(CaptainGrapple) }, { "CrownOfThorns", typeof(CrownRegrowth) }, { "BroodUrchin", typeof(BroodClutch) },
            { "TideMatriarch", typeof(MatriarchLanes) }, { "JellySiren", typeof(JellyTrail) }, { "GulperEel", typeof(GulperSwallow) },
            { "SlimeHag", typeof(HagKnot) }, { "AbyssKraken", typeof(KrakenArms) }, { "BelltowerHermit", typeof(BelltowerPeals) },
            { "AnemoneColossus", typeof(ColossusGarden) }, { "ReefChampion", typeof(ChampionRounds) },
        };

        /// <summary>
        /// Builds a looping clip only when the sheet has the named animation and returns null
        /// otherwise. Every static clip field assigned through this helper can therefore hold null
        /// when the art lacks that animation. The direct new ClipBuilder calls in the kits do not
        /// go through this check.
        /// </summary>
        private static exSpriteAnimClip Looped(SpriteSheet sh, string anim, string clip)
        {
            if (!sh.Has(anim)) return null;
            return new ClipBuilder(sh, anim, clip).Loop().Build();
        }

        /// <summary>
        /// Returns the builder unbuilt so callers can append their own events and then call Build.
        /// Every caller in this file ends its chain with an AnimRun event at -1, after the
        /// AnimInputOff and AnimMoveStop events this helper places at 0.
        /// </summary>
        private static ClipBuilder Still(SpriteSheet sh, string anim, string clip)
        {
            return new ClipBuilder(sh, anim, clip).Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
        }

        /// <summary>
        /// Every kit follows the same order. It reads attacks[0] and the current special first,
        /// because those AttackData values are passed back into Kit.Attack as templates. It then
        /// clears the list, adds the new attacks, sets the special and calls Kit.Order. Reading
        /// attacks[0] after the clear would fail on the empty list.
        /// </summary>
        private static void UrchinKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData roll = attacks[0], special = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int rollFx = Kit.AddEffect(p, BelMoraFx.UrchinRoll, true, true, 1f, 6f);
            var spines = new System.Collections.Generic.List<int>();
            // Eight spine effects whose angle argument (named az in other kits) is i * 45: 0.01,
            // 45, 90 and so on up to 315. The first uses 0.01 in place of 0, and every other
            // spread in this file also replaces an exact zero angle with 0.01.
            for (int i = 0; i < 8; i++)
                spines.Add(Kit.AddEffect(p, BelMoraFx.Spine, false, false, 0f, 6f, i == 0 ? 0.01f : i * 45f, float.NaN, DamageEffectData.eSpawnPoint.Feet_Front));
            // Like the lunge, hop, toll, cast, fling, unhinge and peals clips, this one opens with
            // AnimInputMultiplyFreeFace at 0. It places AnimInputMultiplyStop and AnimInputOff
            // together at a later position, here 2. The 160 AnimMove, the rollFx attack and the
            // voice all share position 2, and AnimMoveStop at 6 ends the motion.
            exSpriteAnimClip rollClip = new ClipBuilder(sh, "Roll", "ModUrchinRoll").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(2, "AnimMove", 160f, 0f).Ev(2, "AnimAttack", rollFx).EvO(2, "AnimSound", voice).Ev(6, "AnimMoveStop")
                .Ev(-1, "AnimRun").Build();
            var bristle = Still(sh, "Bristle", "ModUrchinBristle");
            // One AnimAttack per spine, all at position 3, so all eight spines fire on the same
            // step; the voice and AnimRun are appended after the loop.
            foreach (int sp in spines) bristle.Ev(3, "AnimAttack", sp);
            bristle.EvO(3, "AnimSound", voice).Ev(-1, "AnimRun");
            // After the clear, the list holds only the attacks added below; any earlier entries
            // beyond the first are dropped.
            attacks.Clear();
            attacks.Add(Kit.Attack(roll, rollClip, 1.5f, 16f, 44f));
            // The last SetSpecial argument differs per kit and ranges from 5.5 (here) to 7.5 (bell
            // and matriarch) across this file.
            Kit.SetSpecial(p, Kit.Attack(special, bristle.Build(), 0f, 0f, 50f, 0f), 5.5f);
            Kit.Order(p);
            // Strike.Feet receives the mark taken near the top together with a per-kit value,
            // which ranges from 5 (crab) to 15 (siren) in this file.
            Strike.Feet(p, sting, 6f);
            // A static clip shared by every UrchinGrip instance; each run of this kit overwrites
            // it, and it can be null through Looped.
            UrchinGrip.GripIdle = Looped(sh, "IdleGrip", "ModUrchinIdleGrip");
        }

        /// <summary>
        /// The lure special fires BelLureTug at position 2 and then the same chomp effect id as the
        /// basic bite at 6. The bite and the special therefore share one effect.
        /// </summary>
        private static void LurefishKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData bite = attacks[0], lure = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int chomp = Kit.AddEffect(p, BelMoraFx.LureBite, true, true, 10f, 6f);
            exSpriteAnimClip biteClip = Kit.Melee(sh, "Chomp", "ModLureChomp", voice, 3f, chomp, 70f).Build();
            var lureClip = Still(sh, "Lure", "ModLureLure").Ev(2, "BelLureTug")
                .Ev(6, "AnimAttack", chomp).EvO(6, "AnimSound", voice).Ev(-1, "AnimRun");
            attacks.Clear();
            attacks.Add(Kit.Attack(bite, biteClip, 1.2f, 10f, 24f));
            Kit.SetSpecial(p, Kit.Attack(lure, lureClip.Build(), 0f, 20f, 70f, 0f), 6f);
            Kit.Order(p);
            Strike.Feet(p, sting, 7f);
            // Three lit variants. For i = 0 the names are IdleLit1 and ModLureIdleLit1, so array
            // index n holds the art numbered n + 1. Fresh arrays replace earlier ones on each
            // call, and missing animations leave null slots.
            LureBait.LitIdle = new exSpriteAnimClip[3];
            LureBait.LitRun = new exSpriteAnimClip[3];
            for (int i = 0; i < 3; i++)
            {
                LureBait.LitIdle[i] = Looped(sh, "IdleLit" + (i + 1), "ModLureIdleLit" + (i + 1));
                LureBait.LitRun[i] = Looped(sh, "RunLit" + (i + 1), "ModLureRunLit" + (i + 1));
            }
        }

        /// <summary>
        /// The shell special brackets its effect between AnimStartInvincibility at 2 and
        /// AnimStopInvincibility at 6, with ModGainPlates 1 at 3 inside that window. Register gives
        /// BarnacleCrab maxPlates = 1, the same count this event passes.
        /// </summary>
        private static void CrabKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData pinch = attacks[0], shell = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int hit = Kit.AddEffect(p, BelMoraFx.CrabPinch, true, false, 5f, 6f);
            exSpriteAnimClip pinchClip = Kit.Melee(sh, "Pinch", "ModCrabPinch", voice, 3f, hit, 50f).Build();
            exSpriteAnimClip shellClip = Still(sh, "Shell", "ModCrabShell").Ev(2, "AnimStartInvincibility")
                .Ev(3, "ModGainPlates", 1).EvO(3, "AnimSound", voice).Ev(6, "AnimStopInvincibility")
                .Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(pinch, pinchClip, 1.2f, 10f, 22f));
            Kit.SetSpecial(p, Kit.Attack(shell, shellClip, 0f, 0f, 40f, 0f), 6f);
            Kit.Order(p);
            Strike.Feet(p, sting, 5f);
            // Stored for CrabSidle, which Register attaches to BarnacleCrab through Quirks.
            CrabSidle.SidleRun = Looped(sh, "Sidle", "ModCrabSidle");
        }

        /// <summary>
        /// Three effects are registered: slam for the melee hit, quake, and barbs for the hook
        /// shot. Quake is appended at position 4 to the melee builder before that builder is built.
        /// </summary>
        private static void DiverKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData swing = attacks[0], hook = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int slam = Kit.AddEffect(p, BelMoraFx.AnchorSlam, true, true, 11f, 5f);
            int quake = Kit.AddEffect(p, BelMoraFx.AnchorQuake, false, false, 13f, 0.01f);
            int barbs = Kit.AddEffect(p, BelMoraFx.Hook, false, false, 12f, 16f);
            var swingClip = Kit.Melee(sh, "Anchor", "ModDiverAnchor", voice, 3f, slam, 40f).Ev(4, "AnimAttack", quake);
            exSpriteAnimClip hookClip = Kit.Shot(sh, "Hook", "ModDiverHook", 2, voice, 0f, barbs).Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(swing, swingClip.Build(), 1.4f, 12f, 30f));
            Kit.SetSpecial(p, Kit.Attack(hook, hookClip, 0f, 40f, 95f, 0f), 6.5f);
            Kit.Order(p);
            Strike.Feet(p, sting, 12f);
            DiverAnchor.HaulClip = Looped(sh, "Haul", "ModDiverHaul");
        }

        private static void SpinewalkerKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData stab = attacks[0], sow = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int hit = Kit.AddEffect(p, BelMoraFx.StiltStab, true, true, 12f, 3f);
            var eggs = new System.Collections.Generic.List<int>();
            // The three egg offsets go in as the fifth and sixth AddEffect arguments: (14, 0.01),
            // (-12, 4) and (2, -9). Each egg spawns from Feet_Front, and the 0.01 again takes the
            // place of zero.
            foreach (Vector2 d in new[] { new Vector2(14f, 0.01f), new Vector2(-12f, 4f), new Vector2(2f, -9f) })
                eggs.Add(Kit.AddEffect(p, BelMoraFx.SpineEgg, false, false, d.x, d.y, 0f, float.NaN, DamageEffectData.eSpawnPoint.Feet_Front));
            exSpriteAnimClip stabClip = Kit.Melee(sh, "Stab", "ModSpinewalkerStab", voice, 2f, hit, 40f).Build();
            var sowClip = Still(sh, "Sow", "ModSpinewalkerSow");
            // All eggs sit on position 4, and the extra argument grows by 0.05 per egg, giving 0,
            // 0.05 and 0.10.
            for (int i = 0; i < eggs.Count; i++) sowClip.Ev(4, "AnimAttack", eggs[i], i * 0.05f);
            sowClip.EvO(4, "AnimSound", voice).Ev(-1, "AnimRun");
            attacks.Clear();
            attacks.Add(Kit.Attack(stab, stabClip, 1.3f, 10f, 22f));
            Kit.SetSpecial(p, Kit.Attack(sow, sowClip.Build(), 0f, 0f, 60f, 0f), 6.5f);
            Kit.Order(p);
            Strike.Feet(p, sting, 8f);
            // The egg sheet is looked up by name and used only when found; if it is missing,
            // SpineEggFx keeps whatever clips it held before.
            SpriteSheet eggSheet = SpriteSheets.Get("FxBelSpineEgg");
            if (eggSheet != null) { SpineEggFx.DriftClip = Looped(eggSheet, "Drift", "ModBelSpineEggDrift"); SpineEggFx.IdleClip = Looped(eggSheet, "Idle", "ModBelSpineEggIdle"); }
        }

        private static void SirenKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData bolt = attacks[0], song = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int boltFx = Kit.AddEffect(p, BelMoraFx.WaterBolt, false, false, 11f, 15f);
            int sing = Kit.AddEffect(p, BelMoraFx.SongNote, true, false, 1f, 19f);
            // Uses the same BelMoraFx.Brine effect that LeaveBrine registers as a death spawn,
            // spawned on Self with zero offsets.
            int brine = Kit.AddEffect(p, BelMoraFx.Brine, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self);
            exSpriteAnimClip boltClip = Kit.Shot(sh, "Bolt", "ModSirenBolt", 3, voice, 0f, boltFx).Build();
            // The sing effect fires twice, at positions 1 and 4, with the brine effect between
            // them at 3. BelSong and the voice start together with the first note.
            var songClip = Still(sh, "Song", "ModSirenSong").Ev(1, "BelSong").Ev(1, "AnimAttack", sing)
                .EvO(1, "AnimSound", voice).Ev(3, "AnimAttack", brine).Ev(4, "AnimAttack", sing).Ev(-1, "AnimRun");
            attacks.Clear();
            // Of the basic attacks, only this bolt and the brood spray pass a fourth number to
            // Kit.Attack; every special in this file passes four.
            attacks.Add(Kit.Attack(bolt, boltClip, 1.4f, 50f, 110f, 40f));
            Kit.SetSpecial(p, Kit.Attack(song, songClip.Build(), 0f, 30f, 110f, 20f), 6.5f);
            Kit.Order(p);
            Strike.Feet(p, sting, 15f);
        }

        private static void LampreyKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData rasp = attacks[0], lunge = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int bite = Kit.AddEffect(p, BelMoraFx.LampreyBite, true, true, 12f, 7f);
            int hit = Kit.AddEffect(p, BelMoraFx.LampreyLunge, true, true, 12f, 6f);
            exSpriteAnimClip raspClip = Kit.Melee(sh, "Rasp", "ModLampreyRasp", voice, 3f, bite, 60f).Build();
            // BelLungeOn, the 440 AnimMove and the hit share position 2, and BelLungeOff shares
            // position 5 with AnimMoveStop. If positions change, keep the On/Off pair aligned with
            // the move start and stop.
            exSpriteAnimClip lungeClip = new ClipBuilder(sh, "Lunge", "ModLampreyLunge").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .Ev(2, "BelLungeOn").EvF(2, "AnimMove", 440f, 0f).Ev(2, "AnimAttack", hit).EvO(2, "AnimSound", voice)
                .Ev(5, "AnimMoveStop").Ev(5, "BelLungeOff").Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(rasp, raspClip, 1.2f, 10f, 24f));
            Kit.SetSpecial(p, Kit.Attack(lunge, lungeClip, 0f, 30f, 80f, 0f), 6f);
            Kit.Order(p);
            Strike.Feet(p, sting, 7f);
            LampreyLatch.LatchedClip = Looped(sh, "Latched", "ModLampreyLatched");
        }

        private static void HermitKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData crush = attacks[0], shell = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int hit = Kit.AddEffect(p, BelMoraFx.HermitCrush, true, true, 15f, 4f);
            exSpriteAnimClip crushClip = Kit.Melee(sh, "Crush", "ModHermitCrush", voice, 3f, hit, 40f).Build();
            // BelShellOn at 2 and BelShellOff at 7 bracket the shell. FullIdle and FullRun below
            // go to the HermitBell behaviour.
            exSpriteAnimClip shellClip = Still(sh, "Shell", "ModHermitShell").Ev(2, "BelShellOn")
                .EvO(2, "AnimSound", voice).Ev(7, "BelShellOff").Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(crush, crushClip, 1.3f, 12f, 28f));
            Kit.SetSpecial(p, Kit.Attack(shell, shellClip, 0f, 0f, 40f, 0f), 6f);
            Kit.Order(p);
            Strike.Feet(p, sting, 6f);
            HermitBell.FullIdle = Looped(sh, "IdleFull", "ModHermitIdleFull");
            HermitBell.FullRun = Looped(sh, "RunFull", "ModHermitRunFull");
        }

        private static void BoxerKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData jab = attacks[0], hop = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int jabFx = Kit.AddEffect(p, BelMoraFx.BoxerJab, true, true, 12f, 9f);
            int sting2 = Kit.AddEffect(p, BelMoraFx.BoxerSting, true, true, 12f, 9f);
            int sting2Fx = Kit.AddEffect(p, BelMoraFx.BoxerStingFx, true, false, 13f, 9f);
            // Kit.Melee here takes two hit triples, (2, jabFx, 40) and (4, jabFx, 20). The
            // sting2Fx effect is added at the same positions 2 and 4, and BelHopBack closes the
            // clip at -1.
            var jabClip = Kit.Melee(sh, "Jab", "ModBoxerJab", voice,
                2f, jabFx, 40f, 4f, jabFx, 20f).Ev(2, "AnimAttack", sting2Fx).Ev(4, "AnimAttack", sting2Fx)
                .Ev(-1, "BelHopBack");
            var hopClip = new ClipBuilder(sh, "HopIn", "ModBoxerHopIn").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .EvF(1, "AnimMove", 300f, 0f).Ev(2, "AnimMoveStop").EvO(1, "AnimSound", voice);
            // Positions 3, 5 and 7 each receive both sting2 and sting2Fx, six events in total.
            // These all come after AnimMoveStop at 2 ends the 300 move that started at 1.
            foreach (int f in new[] { 3, 5, 7 }) hopClip.Ev(f, "AnimAttack", sting2).Ev(f, "AnimAttack", sting2Fx);
            hopClip.Ev(-1, "BelHopBack").Ev(-1, "AnimRun");
            attacks.Clear();
            attacks.Add(Kit.Attack(jab, jabClip.Build(), 1.2f, 8f, 24f));
            Kit.SetSpecial(p, Kit.Attack(hop, hopClip.Build(), 0f, 20f, 50f, 0f), 6f);
            Kit.Order(p);
            Strike.Feet(p, sting, 10f);
            // Built with no events; BoxerFootwork reads it through this static field.
            BoxerFootwork.HopBackClip = new ClipBuilder(sh, "HopBack", "ModBoxerHopBack").Once().Build();
        }

        private static void BellKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData toll = attacks[0], special = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int tollFx = Kit.AddEffect(p, BelMoraFx.BellToll, false, false, 19f, 0.01f);
            // AimReach is applied to tollFx right after the effect is added, before any clip
            // references its id.
            Kit.AimReach(p, tollFx, 8f, 8f);
            int punchFx = Kit.AddEffect(p, BelMoraFx.BellPunch, true, true, 15f, 9f);
            exSpriteAnimClip tollClip = new ClipBuilder(sh, "Toll", "ModBellToll").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimInputOff")
                .Ev(4, "AnimAttack", tollFx).EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            exSpriteAnimClip punchClip = Kit.Melee(sh, "Punch", "ModBellPunch", voice, 2f, punchFx, 60f).Build();
            exSpriteAnimClip castClip = new ClipBuilder(sh, "Cast", "ModBellCast").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimInputOff")
                .Ev(4, "BelCastBell").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(toll, tollClip, 1.8f, 18f, 44f));
            // Both basic attacks use the toll AttackData as template, so the list ends with two
            // entries: the long toll (1.8, 18, 44) first, then the short punch (0.8, 8, 22).
            attacks.Add(Kit.Attack(toll, punchClip, 0.8f, 8f, 22f));
            Kit.SetSpecial(p, Kit.Attack(special, castClip, 0f, 40f, 140f, 0f), 7.5f);
            Kit.Order(p);
            Strike.Feet(p, sting, 10f);
            // Four clips for BellCast: bare idle and run variants, and a special punch built
            // separately from the same Punch animation under its own clip name. The lift clip's
            // only event, BelLiftToll, sits at 7.
            BellCast.BareIdle = Looped(sh, "IdleBare", "ModBellIdleBare");
            BellCast.BareRun = Looped(sh, "RunBare", "ModBellRunBare");
            BellCast.BareSpecial = Kit.Melee(sh, "Punch", "ModBellPunchSpecial", voice, 2f, punchFx, 60f).Build();
            BellCast.LiftClip = new ClipBuilder(sh, "Lift", "ModBellLift").Once().Ev(7, "BelLiftToll").Build();
        }

        private static void CaptainKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData gaff = attacks[0], grapple = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int gaffFx = Kit.AddEffect(p, BelMoraFx.CaptainGaff, true, true, 16f, 9f);
            int kick = Kit.AddEffect(p, BelMoraFx.GrappleKick, true, true, 12f, 6f);
            exSpriteAnimClip gaffClip = Kit.Melee(sh, "Gaff", "ModCaptainGaff", voice, 3f, gaffFx, 50f).Build();
            // BelGrappleFire and the voice come at 2. AnimStartInvincibility and AnimCollideOff at
            // 3 are undone by AnimCollideOn and AnimStopInvincibility at 8, where the kick lands.
            // BelSwing runs at 3. If positions move, keep each start event matched by its stop
            // event.
            exSpriteAnimClip grappleClip = Still(sh, "Grapple", "ModCaptainGrapple").Ev(2, "BelGrappleFire")
                .EvO(2, "AnimSound", voice).Ev(3, "AnimStartInvincibility").Ev(3, "AnimCollideOff")
                .Ev(3, "BelSwing").Ev(8, "AnimCollideOn").Ev(8, "AnimStopInvincibility")
                .Ev(8, "AnimAttack", kick).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(gaff, gaffClip, 1.5f, 12f, 28f));
            Kit.SetSpecial(p, Kit.Attack(grapple, grappleClip, 0f, 40f, 150f, 0f), 7f);
            Kit.Order(p);
            Strike.Feet(p, sting, 10f);
        }

        private static void CrownKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData lash = attacks[0], fling = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int lashFx = Kit.AddEffect(p, BelMoraFx.CrownLash, true, true, 13f, 6f);
            // Cleared before the loop because the loop adds one lash attack per tier; lash was
            // already read from attacks[0].
            attacks.Clear();
            // The six-slot arrays are indexed directly by arm count n, which runs from 5 down to
            // 2. Slots 0 and 1 therefore stay null in all three arrays. Slot 5 of ArmIdle and
            // ArmRun also stays null, because only tiers below 5 load idle and run clips.
            CrownRegrowth.ArmIdle = new exSpriteAnimClip[6];
            CrownRegrowth.ArmRun = new exSpriteAnimClip[6];
            CrownRegrowth.ArmFling = new exSpriteAnimClip[6];
            exSpriteAnimClip tierFling = null;
            for (int n = 5; n >= 2; n--)
            {
                // Tier 5 uses the plain animation names Lash and Fling, while tiers 4, 3 and 2
                // append the digit (for example Lash3). Clip names always carry n, for example
                // ModCrownLash5.
                string sfx = n == 5 ? "" : n.ToString();
                var spreadFx = new System.Collections.Generic.List<int>();
                for (int i = 0; i < n; i++)
                {
                    // Spreads n shots evenly from -24 to 24. For n = 5 the angles are -24, -12, 0,
                    // 12, 24; for n = 4, -24, -8, 8, 24; for n = 3, -24, 0, 24; for n = 2, -24,
                    // 24. Any exact 0 becomes 0.01 on the next line, and the four tiers register 5
                    // + 4 + 3 + 2 = 14 ThornShot effects.
                    float az = n == 1 ? 0.01f : -24f + 48f * i / (n - 1);
                    spreadFx.Add(Kit.AddEffect(p, BelMoraFx.ThornShot, false, false, 10f, 1f,
                        Mathf.Abs(az) < 0.01f ? 0.01f : az));
                }
                exSpriteAnimClip lashClip = Kit.Melee(sh, "Lash" + sfx, "ModCrownLash" + n, voice,
                    2f, lashFx, 30f).Build();
                // Lash attacks are appended in loop order, so attacks[0] is the five-arm lash,
                // followed by four, three and two. All tiers share the single lashFx effect.
                attacks.Add(Kit.Attack(lash, lashClip, 1.5f, 10f, 26f));
                var flingClip = new ClipBuilder(sh, "Fling" + sfx, "ModCrownFling" + n).Once()
                    .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff");
                for (int i = 0; i < spreadFx.Count; i++) flingClip.Ev(3, "AnimAttack", spreadFx[i], i * 0.02f);
                exSpriteAnimClip flingBuilt = flingClip.EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
                // Only the five-arm fling becomes the special below; all four flings are kept in
                // ArmFling under their arm count.
                if (n == 5) tierFling = flingBuilt;
                CrownRegrowth.ArmFling[n] = flingBuilt;
                if (n < 5)
                {
                    CrownRegrowth.ArmIdle[n] = Looped(sh, "Idle" + sfx, "ModCrownIdle" + n);
                    CrownRegrowth.ArmRun[n] = Looped(sh, "Run" + sfx, "ModCrownRun" + n);
                }
            }
            Kit.SetSpecial(p, Kit.Attack(fling, tierFling, 0f, 30f, 90f, 0f), 6.5f);
            Kit.Order(p);
            Strike.Feet(p, sting, 10f);
        }

        private static void BroodKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData spray = attacks[0], clutch = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            var spines = new System.Collections.Generic.List<int>();
            // Three spines at -16, 0.01 and 16, passed as one array to Kit.Shot together with 3
            // and 0.02.
            foreach (float az in new[] { -16f, 0.01f, 16f })
                spines.Add(Kit.AddEffect(p, BelMoraFx.BroodSpine, false, false, 13f, 12f, az));
            exSpriteAnimClip sprayClip = Kit.Shot(sh, "Spray", "ModBroodSpray", 3, voice, 0.02f, spines.ToArray()).Build();
            exSpriteAnimClip clutchClip = Still(sh, "Clutch", "ModBroodClutch").Ev(4, "BelClutch")
                .EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(spray, sprayClip, 1.5f, 40f, 100f, 30f));
            Kit.SetSpecial(p, Kit.Attack(clutch, clutchClip, 0f, 30f, 150f, 30f), 7f);
            Kit.Order(p);
            Strike.Feet(p, sting, 12f);
            // Same null guard as the spine eggs: BroodEggFx keeps its previous clips if the sheet
            // is not found.
            SpriteSheet eggSheet = SpriteSheets.Get("FxBelBroodEgg");
            if (eggSheet != null) { BroodEggFx.SlowClip = Looped(eggSheet, "PulseSlow", "ModBelEggSlow"); BroodEggFx.FastClip = Looped(eggSheet, "PulseFast", "ModBelEggFast"); }
        }

        private static void MatriarchKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData thrust = attacks[0], plant = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int hit = Kit.AddEffect(p, BelMoraFx.TridentThrust, true, true, 15f, 10f);
            int shard = Kit.AddEffect(p, BelMoraFx.CoralShard, false, false, 22f, 12f);
            // The coral shard is appended at position 3 on top of the melee hit, so one thrust
            // fires both effects.
            exSpriteAnimClip thrustClip = Kit.Melee(sh, "Thrust", "ModMatriarchThrust", voice, 3f, hit, 30f).Ev(3, "AnimAttack", shard).Build();
            exSpriteAnimClip plantClip = Still(sh, "Plant", "ModMatriarchPlant").Ev(3, "BelLanes")
                .EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(thrust, thrustClip, 1.6f, 18f, 40f));
            Kit.SetSpecial(p, Kit.Attack(plant, plantClip, 0f, 20f, 140f, 0f), 7.5f);
            Kit.Order(p);
            Strike.Feet(p, sting, 12f);
            MatriarchLanes.PlantLoop = Looped(sh, "PlantLoop", "ModMatriarchPlantLoop");
        }

        private static void JellyKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData lash = attacks[0], jet = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int hit = Kit.AddEffect(p, BelMoraFx.JellyLash, true, true, 13f, 7f);
            exSpriteAnimClip lashClip = Kit.Melee(sh, "Lash", "ModJellyLash", voice, 3f, hit, 30f).Build();
            // BelJet fires three times, at 1, 5 and 9, during one special, while the voice plays
            // once at 1.
            exSpriteAnimClip jetClip = Still(sh, "Jet", "ModJellyJet").Ev(1, "BelJet").Ev(5, "BelJet").Ev(9, "BelJet")
                .EvO(1, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(lash, lashClip, 1.4f, 10f, 26f));
            Kit.SetSpecial(p, Kit.Attack(jet, jetClip, 0f, 10f, 60f, 0f), 6.5f);
            Kit.Order(p);
            Strike.Feet(p, sting, 12f);
        }

        private static void GulperKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData scoop = attacks[0], unhinge = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int hit = Kit.AddEffect(p, BelMoraFx.GulperScoop, true, true, 14f, 5f);
            exSpriteAnimClip scoopClip = Kit.Melee(sh, "Scoop", "ModGulperScoop", voice, 3f, hit, 40f).Build();
            // Uses its own builder rather than Still, so input is stopped at 3 instead of at 0,
            // and BelGulp fires at 4.
            exSpriteAnimClip unhingeClip = new ClipBuilder(sh, "Unhinge", "ModGulperUnhinge").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimInputOff")
                .Ev(4, "BelGulp").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(scoop, scoopClip, 1.3f, 10f, 26f));
            Kit.SetSpecial(p, Kit.Attack(unhinge, unhingeClip, 0f, 14f, 52f, 0f), 7f);
            Kit.Order(p);
            Strike.Feet(p, sting, 10f);
            GulperSwallow.FullIdle = Looped(sh, "IdleFull", "ModGulperIdleFull");
            GulperSwallow.FullRun = Looped(sh, "RunFull", "ModGulperRunFull");
            GulperSwallow.GagClip = Looped(sh, "Gag", "ModGulperGag");
        }

        private static void HagKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData bite = attacks[0], spew = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int hit = Kit.AddEffect(p, BelMoraFx.HagRasp, true, true, 16f, 6f);
            var globs = new System.Collections.Generic.List<int>();
            // Three globs at -18, 0.01 and 18, fired together by Kit.Shot with 4 and 0.04.
            foreach (float az in new[] { -18f, 0.01f, 18f })
                globs.Add(Kit.AddEffect(p, BelMoraFx.HagGlob, false, false, 17f, 1f, az));
            exSpriteAnimClip biteClip = Kit.Melee(sh, "Bite", "ModHagBite", voice, 3f, hit, 60f).Build();
            exSpriteAnimClip spewClip = Kit.Shot(sh, "Spew", "ModHagSpew", 4, voice, 0.04f, globs.ToArray()).Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(bite, biteClip, 1.3f, 12f, 30f));
            Kit.SetSpecial(p, Kit.Attack(spew, spewClip, 0f, 30f, 100f, 0f), 7f);
            Kit.Order(p);
            Strike.Feet(p, sting, 8f);
            HagKnot.KnotClip = new ClipBuilder(sh, "Knot", "ModHagKnot").Once().Build();
        }

        private static void KrakenKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData slam = attacks[0], erupt = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int hit = Kit.AddEffect(p, BelMoraFx.KrakenSlam, true, true, 15f, 3f);
            exSpriteAnimClip slamClip = Kit.Melee(sh, "Slam", "ModKrakenSlam", voice, 3f, hit, 20f).Build();
            exSpriteAnimClip eruptClip = Still(sh, "Erupt", "ModKrakenErupt").Ev(3, "BelKrakenErupt")
                .EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(slam, slamClip, 1.6f, 12f, 28f));
            Kit.SetSpecial(p, Kit.Attack(erupt, eruptClip, 0f, 0f, 130f, 0f), 7f);
            Kit.Order(p);
            Strike.Feet(p, sting, 10f);
            KrakenArms.OpenIdle = Looped(sh, "IdleOpen", "ModKrakenIdleOpen");
            KrakenArms.OpenRun = Looped(sh, "RunOpen", "ModKrakenRunOpen");
            // The FxTentacle sheet is optional. When it is found, KrakenArmFx gets one looping
            // sway clip and two one-shot clips with no events; otherwise those fields keep their
            // previous values.
            SpriteSheet tent = SpriteSheets.Get("FxTentacle");
            if (tent != null)
            {
                KrakenArmFx.SwayClip = Looped(tent, "Sway", "ModKrakenArmSway");
                KrakenArmFx.SwatClip = new ClipBuilder(tent, "Swat", "ModKrakenArmSwat").Once().Build();
                KrakenArmFx.SinkClip = new ClipBuilder(tent, "Sink", "ModKrakenArmSink").Once().Build();
            }
        }

        private static void BelltowerKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData crush = attacks[0], march = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int hit = Kit.AddEffect(p, BelMoraFx.BelltowerCrush, true, true, 19f, 5f);
            exSpriteAnimClip crushClip = Kit.Melee(sh, "Crush", "ModBelltowerCrush", voice, 3f, hit, 40f).Build();
            // BelMarch and the voice fire at 3, one step after input is stopped at 2.
            exSpriteAnimClip marchClip = new ClipBuilder(sh, "Peals", "ModBelltowerPeals").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(3, "BelMarch").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(crush, crushClip, 1.4f, 12f, 30f));
            Kit.SetSpecial(p, Kit.Attack(march, marchClip, 0f, 20f, 80f, 0f), 7f);
            Kit.Order(p);
            Strike.Feet(p, sting, 8f);
        }

        private static void ColossusKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData hammer = attacks[0], budding = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int hit = Kit.AddEffect(p, BelMoraFx.ColossusSlam, true, true, 17f, 4f);
            // Two Bud effects spawn on Self at mirrored offsets (-18, 4) and (18, -4). Both are
            // attached at position 4, with 0.08 as the extra argument on the second.
            int buds = Kit.AddEffect(p, BelMoraFx.Bud, false, false, -18f, 4f, 0f, float.NaN,
                DamageEffectData.eSpawnPoint.Self);
            int bud2 = Kit.AddEffect(p, BelMoraFx.Bud, false, false, 18f, -4f, 0f, float.NaN,
                DamageEffectData.eSpawnPoint.Self);
            exSpriteAnimClip hammerClip = Kit.Melee(sh, "Hammer", "ModColossusHammer", voice, 3f, hit, 20f).Build();
            exSpriteAnimClip budClip = Still(sh, "Budding", "ModColossusBudding")
                .Ev(4, "AnimAttack", buds).Ev(4, "AnimAttack", bud2, 0.08f)
                .EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(hammer, hammerClip, 1.6f, 12f, 30f));
            Kit.SetSpecial(p, Kit.Attack(budding, budClip, 0f, 20f, 120f, 0f), 7f);
            Kit.Order(p);
            Strike.Feet(p, sting, 10f);
            ColossusGarden.OpenIdle = Looped(sh, "IdleOpen", "ModColossusIdleOpen");
            ColossusGarden.OpenRun = Looped(sh, "RunOpen", "ModColossusRunOpen");
        }

        private static void ChampionKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData uppercut = attacks[0], haymaker = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int sting = Strike.Mark(p);
            int hit = Kit.AddEffect(p, BelMoraFx.ChampionUpper, true, true, 12f, 10f);
            int hay = Kit.AddEffect(p, BelMoraFx.Haymaker, true, true, 16f, 8f);
            exSpriteAnimClip uppercutClip = Kit.Melee(sh, "Uppercut", "ModChampionUppercut", voice, 3f, hit, 40f).Build();
            // The only Still-based special here that moves: AnimMove 120 starts with the haymaker
            // hit at 5 and stops at 6.
            exSpriteAnimClip haymakerClip = Still(sh, "Haymaker", "ModChampionHaymaker")
                .EvF(5, "AnimMove", 120f, 0f).Ev(5, "AnimAttack", hay)
                .EvO(5, "AnimSound", voice).Ev(6, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(uppercut, uppercutClip, 1.4f, 8f, 24f));
            Kit.SetSpecial(p, Kit.Attack(haymaker, haymakerClip, 0f, 8f, 30f, 0f), 6.5f);
            Kit.Order(p);
            Strike.Feet(p, sting, 14f);
            ChampionRounds.RestClip = Looped(sh, "Rest", "ModChampionRest");
        }

        /// <summary>
        /// The customize callback shared by all 21 definitions. It registers Brine as a death
        /// spawn, calls Strike.DeathAtFeet and sets the pack's hit splat on the player.
        /// </summary>
        private static void LeaveBrine(GameObject go, Player p)
        {
            Kit.AddDeathSpawn(p, BelMoraFx.Brine);
            Strike.DeathAtFeet(p);
            BelArt.UseHitSplat(p, BelMoraFx.HitSplat);
        }

        /// <summary>
        /// Passed to DeityFactory.Register in Register. startingMonsters lists the three evolveCost
        /// 0 ids.
        /// </summary>
        public static readonly GodDef God = new GodDef
        {
            name = "Bel'Mora",
            text = "Tides leave brine: slows hero",
            flavour = "The bell sank with the town.\nIt rings at high tide.",
            winText = "THE BELL FALLS SILENT",
            portraitArt = "DeityBelMora",
            startingMonsters = new[] { "BellUrchin", "Lurefish", "BarnacleCrab" },
        };

        /// <summary>
        /// Set only by Register. Until then it is null, and IsBelMora returns false.
        /// </summary>
        private static Deity s_deity;

        public static void Register()
        {
            // Runs before the loop below reads BelMoraFx.BarnaclePlate and BarnacleBreak.
            BelMoraFx.Build();
            foreach (MonsterDef d in Monsters)
            {
                // A fresh traits object per definition, so a behaviour added for one id is not
                // shared with another. TryGetValue adds at most one behaviour.
                var traits = new BelMoraTraits();
                if (Quirks.TryGetValue(d.id, out Type quirk)) traits.behaviours.Add(quirk);
                // Only BarnacleCrab gets plates: a maximum of 1, plus the plate and plate-break
                // effects.
                if (d.id == "BarnacleCrab")
                {
                    traits.maxPlates = 1;
                    traits.plateFx = BelMoraFx.BarnaclePlate;
                    traits.plateBreakFx = BelMoraFx.BarnacleBreak;
                }
                // Traits for every definition are registered under PrefabName before any monster
                // is built in the next pass.
                MonsterTraits.Register(d.PrefabName, traits);
            }
            foreach (MonsterDef d in Monsters) MonsterFactory.Build(d);
            // LinkEvolutions receives the whole list only after every definition has gone through
            // MonsterFactory.Build.
            MonsterFactory.LinkEvolutions(Monsters);
            // Each call to Register adds another subscription to AttackSpawned.
            MonsterEvents.AttackSpawned += OnAttackSpawned;
            s_deity = DeityFactory.Register(God);
            Strike.KeepAllScales();
            BelTide.Ensure();
            HeroStrikes.Install();
            // Keeps the current portrait delegate so the new one can fall back to it. Gold tier
            // with this deity returns the DeityGoldIdolBelMora Idle clip. Every other case goes to
            // the previous delegate, or returns null if there was none. Calling Register again
            // would wrap this wrapper.
            Func<SlotTier, Deity, exSpriteAnimClip> prev = SlotGods.PortraitFor;
            SlotGods.PortraitFor = (tier, god) =>
                tier == SlotTier.Gold && IsBelMora(god)
                    ? SlotArt.Clip("DeityGoldIdolBelMora", "Idle")
                    : (prev == null ? null : prev(tier, god));
        }

        private static bool IsBelMora(Deity d)
        {
            // True only when both deities are non-null and are either the same object or share
            // GetName.
            return d != null && s_deity != null && (d == s_deity || d.GetName() == s_deity.GetName());
        }

        private static void OnAttackSpawned(Player owner, GameObject fx, GameObject template)
        {
            // Skips the component lookup when owner or fx is null, and does nothing when the owner
            // has no BelBehaviour. The template is passed through unchanged.
            BelBehaviour b = owner != null && fx != null ? owner.GetComponent<BelBehaviour>() : null;
            if (b != null) b.OnAttackSpawned(fx, template);
        }
    }
}
