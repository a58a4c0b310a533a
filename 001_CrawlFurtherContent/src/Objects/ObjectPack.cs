/*
 * Builds the effect templates that traps spawn, declares fifteen dungeon objects (traps, toggles
 * and props) and registers each with ObjectKit. Register must build the templates before it walks
 * Defs. Defs is a lazy iterator, so each definition reads the static effect fields only when the
 * foreach reaches it, after BuildFx has filled them. The use callbacks run later, when an ObjUse
 * arrives: Warp, HealOverTime, SwapWeapon, Curse, Ward, SmashUrn and OpenBox. Ward hands the timed
 * part of its buff to the WardWait component, which waits for a locked-door fight. SelfCheck
 * reports any object, template or indicator that did not come out of registration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Logging;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Objects;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Objects
{
    // Fifteen things that do things: traps, toggles and props.
    public static class ObjectPack
    {
        // Effect moulds, built once at register time and cloned per
        // instance.
        public static GameObject Hook, Steam, TarGlob, TarPool, PendHit;
        /// <summary>
        /// Any of these stays null if its source asset or sheet could not be cloned; BuildFx skips
        /// further setup for a null template, and SelfCheck names it.
        /// </summary>
        public static GameObject RuneCharge, RuneBurst, TollWave, Dart;
        public static GameObject HookYank, WarpFlash, UrnBurst, MimicCoins;

        /// <summary>
        /// The eight compass directions in 45-degree steps, given to the Steam Vent as the angles
        /// it may aim at.
        /// </summary>
        private static readonly float[] Eight =
            { 0f, 45f, 90f, 135f, 180f, 225f, 270f, 315f };

        // The indicators a curse and a ward show.
        public static StatusOverlayDef IndCurse, IndWard;

        /// <summary>
        /// Set before anything is built, so a repeat call to Register returns at once, and a call
        /// after one that threw midway does not build again.
        /// </summary>
        private static bool s_done;

        /// <summary>
        /// Tuning values read by the templates and use callbacks below; SnareRearm, SpringTime and
        /// WardTime are the seconds passed to After, HealOverTime and the timed ward buff.
        /// </summary>
        public const float HookDamage = 0.4f;
        public const float HookRange = 80f;
        public const float SteamDamage = 0.6f;
        public const float SteamKnock = 1.8f;
        public const float TarDamage = 0.4f;
        public const float PendDamage = 1f;
        public const float RuneDamage = 1.2f;
        public const float TollDamage = 0.3f;
        public const float DartDamage = 0.6f;
        public const float SnareDamage = 0.5f;
        public const float SnareRearm = 6f;
        public const float SpringHeal = 3f;
        public const float SpringTime = 6f;
        /// <summary>
        /// Damage dealt is multiplied by 1.3 while resistance is multiplied by 1/1.3, about 0.77,
        /// so the same value both raises damage dealt and lowers resistance.
        /// </summary>
        public const float CurseMult = 1.3f;
        public const float WardTime = 15f;
        /// <summary>
        /// Charged through the Ward Shrine's costGold field, so the shrine's use carries the price.
        /// </summary>
        public const int WardCost = 30;
        public const int UrnGold = 20;
        /// <summary>
        /// Both bounds are inclusive: OpenBox calls the integer Random.Range with BoxGoldMax + 1 as
        /// the exclusive top, so a box yields 30 to 55 gold.
        /// </summary>
        public const int BoxGoldMin = 30;
        public const int BoxGoldMax = 55;
        public const int MimicGold = 15;
        public const float MimicBite = 1f;
        /// <summary>
        /// Compared against Random.value in OpenBox, so about one box opening in four turns into a
        /// mimic bite.
        /// </summary>
        public const float MimicChance = 0.25f;

        /// <summary>
        /// One buff key shared by Ward's first buff, WardWait's timed buff and its Unbuff and
        /// HasBuff checks, so all of them act on the same ward.
        /// </summary>
        internal const string WardSource = "modobjward";

        /// <summary>
        /// Short aliases for the two modifier kinds the curse and ward buffs change.
        /// </summary>
        private const PlayerModifier.eType ModDamage = PlayerModifier.eType.Damage;
        private const PlayerModifier.eType ModResist = PlayerModifier.eType.DamageResistance;

        /// <summary>
        /// The templates are built before the definitions are walked because each definition reads
        /// the static template fields when Defs constructs it. Each registration has its own
        /// try/catch, so a failing object logs its id and the rest still register. The final count
        /// reads ObjectKit.Built as a whole, which can include objects registered outside this
        /// pack.
        /// </summary>
        public static void Register()
        {
            if (s_done)
                return;
            s_done = true;
            BuildFx();
            // Defs yields lazily, so a definition that throws while being built stops the loop
            // itself, not just one registration.
            foreach (ObjectDef od in Defs())
            {
                try { ObjectKit.Register(od); }
                catch (Exception e) { Plugin.Log.LogError("ObjectPack " + od.id + ": " + e); }
            }
            Strike.KeepAllScales();
            Plugin.Log.LogInfo("ObjectPack: " + ObjectKit.Built.Count + " objects registered so far");
        }

        /// <summary>
        /// Each template is cloned from an existing game asset by name and reskinned from a mod
        /// sprite sheet. Each setup block runs only when the clone came back non-null. Order
        /// matters in two places: TarPool is built before TarGlob because the glob spawns the pool,
        /// and RuneBurst before RuneCharge because the charge chains into the burst. A null earlier
        /// template is passed on as null.
        /// </summary>
        private static void BuildFx()
        {
            // Looked up by name: goo becomes the status the tar pool zone applies, and dazed is
            // passed to the toll wave.
            Status goo = FxFactory.GetStatus("StatusLavaSteveGoo");
            Status dazed = FxFactory.GetStatus("StatusDizzy");
            Hook = FxKit.Projectile("ModObjHook", "DFXTrapProjectile1", "FxObjHook", "Fly",
                210f, 208f / 546f, HookDamage, 0.05f, null, 1f, 0f, 0f, true, true);
            if (Hook != null)
            {
                FxFactory.StripChildren(Hook);
                Strike.ArtAt(Hook, "FxObjHook", 12, 7);
                // The spawn hook is keyed by the template, so it runs for every instance spawned
                // from Hook; it reuses an ObjHookFx already on the instance instead of adding a
                // second one, then arms it.
                FxFactory.OnSpawn[Hook] = i =>
                    (i.GetComponent<ObjHookFx>() ?? i.AddComponent<ObjHookFx>()).Arm();
            }
            HookYank = FxKit.Visual("ModObjHookYank", "FxObjHook", "Yank");
            if (HookYank != null)
            {
                // Centres the yank sprite on its position by anchoring it mid-centre with no
                // offset.
                exSprite ys = HookYank.GetComponent<exSprite>();
                if (ys != null)
                {
                    ys.anchor = exPlane.Anchor.MidCenter;
                    ys.offset = Vector2.zero;
                }
            }
            Steam = FxKit.TimedHit("ModObjSteam", "TrollGroundPoundBigShockwave",
                "FxObjSteam", "Blast", 1, 5, SteamDamage, SteamKnock);
            if (Steam != null)
            {
                // Ground art and a collider sized to the blast, followed by the effect settings
                // for the steam template.
                Strike.Ground(Steam, "FxObjSteam", 4, 15, 36f, 10f);
                Strike.Collider(Steam, 36f, 10f, 20f, 0f);
                FxFactory.SetEffect(Steam, true, 0f, 0f, 0f, null, null, false, null, true);
            }
            // a pocket of tar: growing, hurting, then gone
            TarPool = FxFactory.Clone("LavaEffectLongerReworkZone", "ModObjTarPool");
            if (TarPool != null)
            {
                SpriteSheet tar = SpriteSheets.Get("FxObjTar");
                exSpriteAnimClip life = new ClipBuilder(tar, "Pool", "ModObjTarPoolLife")
                    .Once().Then("Fade", 1).Ev(1, "AnimDamageOn").Ev(-3, "AnimDamageOff").Build();
                FxFactory.Reskin(TarPool, life, tar);
                FxFactory.SetEffect(TarPool, true, 0f, 0f, 0f, null, null, null, 1f, null);
                // The pool applies the goo status to whoever stands in its zone, which is what
                // slows the hero.
                FxFactory.SetStatusZone(TarPool, goo, true, false);
                FxKit.NoTint(TarPool);
                Strike.Ground(TarPool, "FxObjTar", 16, 7, 24f, 9f);
            }
            // The glob passes TarPool both as its follow-on effect and as its contact effect, so a
            // pool is left where the glob lands; this is why TarPool must be built first.
            TarGlob = FxFactory.Clone("webBall", "ModObjTarGlob");
            if (TarGlob != null)
            {
                SpriteSheet tar = SpriteSheets.Get("FxObjTar");
                exSpriteAnimClip glob = new ClipBuilder(tar, "Fly", "ModObjTarGlobFly")
                    .Repeat(4).Once().Build();
                FxFactory.Reskin(TarGlob, glob, tar);
                FxFactory.SetEffect(TarGlob, true, 0f, 0f, 0f, TarPool, null, null, null, false);
                FxFactory.SetMotion(TarGlob, 180f, 20f, 8f, null, 50f, 0f, true, 0.2f, true, -1f);
                FxFactory.SetDamage(TarGlob, TarDamage, -1f, 0.2f, null, -1f, -1f, true, null, true);
                FxFactory.SetContacts(TarGlob, true, TarPool, false);
                Strike.ArtAt(TarGlob, "FxObjTar", 16, 13);
                FxKit.NoTint(TarGlob);
            }
            // the pendulum's blade
            PendHit = FxFactory.Clone("DFX_InvisibleFloorSpikes", "ModObjPendulumCut");
            if (PendHit != null)
            {
                FxFactory.SetEffect(PendHit, false, 0.22f, 0f, 0f, null, null, false, null, false);
                FxFactory.SetDamage(PendHit, PendDamage, 0f, 0.9f, null, -1f, -1f, true, true, true);
                Strike.HitBox(PendHit, 24f, 8f, 0f, 0f);   // the swing reach
            }
            // a rune plate: the charge plays first, then a ring of fire
            // bursts out and hurts what is close
            RuneBurst = FxKit.TimedHit("ModObjRuneBurst", "TrollGroundPoundBigShockwave",
                "FxObjRune", "Burst", 1, 4, RuneDamage, 0.8f);
            if (RuneBurst != null) Strike.Ground(RuneBurst, "FxObjRune", 22, 14, 36f, 16f);
            // The charge is inert and takes RuneBurst as its follow-on, so the plate spawns only
            // the charge and the ring of fire comes after it.
            RuneCharge = FxKit.Inert("ModObjRuneCharge", "FxObjRune", "Charge", true,
                0f, RuneBurst, null);
            if (RuneCharge != null) Strike.ArtAt(RuneCharge, "FxObjRune", 22, 14);
            // the toll bell's wave
            TollWave = FxKit.TimedHit("ModObjTollWave", "TrollGroundPoundBigShockwave",
                "FxObjToll", "Wave", 1, 5, TollDamage, 0.4f, dazed);
            if (TollWave != null) Strike.Ground(TollWave, "FxObjToll", 36, 18, 60f, 28f);
            // Built like the hook projectile from the same trap source, with dart art, speed and
            // damage; ScatterIdol fires three of these.
            Dart = FxKit.Projectile("ModObjDart", "DFXTrapProjectile1", "FxObjDart", "Fly",
                190f, 0.9f, DartDamage, 0.2f, null, 1f, 0f, 0f, true, true);
            if (Dart != null)
            {
                FxFactory.StripChildren(Dart);
                Strike.ArtAt(Dart, "FxObjDart", 8, 4);
            }
            // teleport flashes at both stones
            WarpFlash = FxKit.Visual("ModObjWarpFlash", "FxObjWarp", "Flash");
            if (WarpFlash != null) Strike.ArtAt(WarpFlash, "FxObjWarp", 12, 36);
            // the smashed urn; the box's coins
            UrnBurst = FxKit.Visual("ModObjUrnBurst", "FxObjUrn", "Burst");
            if (UrnBurst != null) Strike.ArtAt(UrnBurst, "FxObjUrn", 14, 26);
            // Used on both outcomes of OpenBox, the mimic bite and the normal opening.
            MimicCoins = FxKit.Visual("ModObjMimicCoins", "FxObjMimic", "Coins");
            if (MimicCoins != null) Strike.ArtAt(MimicCoins, "FxObjMimic", 18, 32);
            // the cursed altar's mark and the ward shrine's figure
            IndCurse = ModStatus.Indicator("ModIndObjCurse", "FxObjIndCurse", "Loop", 1f);
            IndWard = ModStatus.Indicator("ModIndObjWard", "FxObjIndWard", "Loop", -4f,
                OverlayAt.Column);
        }


        // a cast's one effect, drawn at a point of the object body
        private static ObjEffect Fx(GameObject fx, int frame, float x, float y,
            float angle = 0f, float delay = 0f)
        {
            return new ObjEffect { fx = fx, frame = frame, x = x, y = y,
                angle = angle, delay = delay };
        }
        /// <summary>
        /// Effects are appended in the order given; calling with no effects gives an attack that
        /// only plays its animation and cooldown.
        /// </summary>
        private static ObjTrapAttack Attack(string anim, float cooldown, params ObjEffect[] fx)
        {
            ObjTrapAttack a = new ObjTrapAttack { anim = anim, cooldown = cooldown };
            a.effects.AddRange(fx);
            return a;
        }
        // effects rest on the object's floor
        private const float Floor = -7.5f;

        // ---- the fifteen -----------------------------------------------

        private static IEnumerable<ObjectDef> Defs()
        {
            // One hook cast per attack on a 2.5 second cooldown; at most one winch per floor.
            yield return new ObjectDef
            {
                id = "ChainHook", name = "Chain Winch",
                art = "ObjChainHook", kind = ObjKind.Trap,
                vault = "An iron winch that reels in what its hook catches",
                tip1 = "Hook: drags the hero back to the winch",
                tip2 = "Aim with movement. Long reach, slow reload",
                attacks = { Attack("Action", 2.5f, Fx(Hook, 1, 2f, Floor)) },
                snap = 7.5f, difficulty = 1.2f, enterArrowY = 18f,
                bodySize = new Vector2(12f, 4f), bodyY = 1f,
                spawn = new ObjSpawn { weight = 8f, minFloor = 1,
                    rooms = ObjRoom.CrossingNonBoss, place = ObjPlace.Floor, maxPerFloor = 1 },
            };
            // The angles array limits the vent to the eight directions in Eight.
            yield return new ObjectDef
            {
                id = "SteamVent", name = "Steam Vent",
                art = "ObjSteamVent", kind = ObjKind.Trap,
                vault = "A boiler grate full of scalding steam",
                tip1 = "Blast: a scalding jet and a hard shove",
                tip2 = "Aims in eight directions",
                attacks = { Attack("Action", 2f, Fx(Steam, 1, 4f, Floor)) },
                angles = Eight, difficulty = 1f, enterArrowY = 14f,
                bodySize = new Vector2(16f, 4f), bodyY = 1f,
                spawn = new ObjSpawn { weight = 8f, minFloor = 1,
                    rooms = ObjRoom.DenWarren, place = ObjPlace.Any, env = ObjEnv.Caved },
            };
            // Fires one tar glob; the pool it leaves is what does the lasting harm.
            yield return new ObjectDef
            {
                id = "TarSpout", name = "Tar Spout",
                art = "ObjTarSpout", kind = ObjKind.Trap,
                vault = "A pot of boiling tar",
                tip1 = "Glob: leaves a pool of tar where it lands",
                tip2 = "The pool slows the hero",
                attacks = { Attack("Action", 3f, Fx(TarGlob, 1, 6f, Floor)) },
                snap = 15f, difficulty = 1f, enterArrowY = 18f,
                bodySize = new Vector2(12f, 4f), bodyY = 1f,
                spawn = new ObjSpawn { weight = 7f, minFloor = 2,
                    rooms = ObjRoom.DenWarren, place = ObjPlace.Floor },
            };
            // Two attacks with the same blade hit at frame 3, one per swing animation. The blade's
            // own body is kept small and the customize hook adds the two posts that block
            // movement.
            yield return new ObjectDef
            {
                id = "Pendulum", name = "Pendulum Blade",
                art = "ObjPendulum", kind = ObjKind.Trap,
                vault = "A crescent blade on a gallows frame",
                tip1 = "Swing: a heavy blade under the frame",
                tip2 = "Swings back the other way",
                attacks = { Attack("SwingL", 1.2f, Fx(PendHit, 3, 0f, Floor)),
                            Attack("SwingR", 1.2f, Fx(PendHit, 3, 0f, Floor)) },
                aims = false,
                difficulty = 1.3f, enterArrowY = 27f,
                node = new Vector2(0f, 7f),
                // the blade swings across the floor, so the body sits high
                bodySize = new Vector2(4f, 3f), bodyY = 0.5f,
                spawn = new ObjSpawn { weight = 6f, minFloor = 2,
                    rooms = ObjRoom.Fountain, place = ObjPlace.Open },
                customize = PendulumPosts,
            };
            // The only cast is the charge at frame 0; the burst that hurts comes from the charge's
            // chained follow-on.
            yield return new ObjectDef
            {
                id = "RunePlate", name = "Rune Plate",
                art = "ObjRunePlate", kind = ObjKind.Trap,
                vault = "A floor plate carved with fire runes",
                tip1 = "Rune: a pause, then a ring of fire",
                tip2 = "The fire rings the plate",
                attacks = { Attack("Action", 3f, Fx(RuneCharge, 0, 0f, Floor)) },
                aims = false, difficulty = 1.2f, enterArrowY = 8f,
                bodySize = Vector2.zero,            // no body
                spawn = new ObjSpawn { weight = 7f, minFloor = 1,
                    rooms = ObjRoom.Fountain, place = ObjPlace.Open, env = ObjEnv.Carved },
            };
            // The longest cooldown of the traps, 4.5 seconds, for a wave that dazes as well as
            // hurts.
            yield return new ObjectDef
            {
                id = "TollBell", name = "Toll Bell",
                art = "ObjTollBell", kind = ObjKind.Trap,
                vault = "A cracked bronze bell. Its toll rattles skulls",
                tip1 = "Toll: dazes a hero close by",
                tip2 = "Ring it as the hero comes close",
                attacks = { Attack("Action", 4.5f, Fx(TollWave, 1, 0f, Floor)) },
                aims = false, difficulty = 1.5f, enterArrowY = 24f,
                bodySize = new Vector2(10f, 4f), bodyY = 1f,
                spawn = new ObjSpawn { weight = 6f, minFloor = 2,
                    rooms = ObjRoom.Grave, place = ObjPlace.Open },
            };
            // Three darts from the same point at -16, 0 and 16 degrees of added angle, giving a
            // fan 32 degrees wide.
            yield return new ObjectDef
            {
                id = "ScatterIdol", name = "Scatter Idol",
                art = "ObjScatterIdol", kind = ObjKind.Trap,
                vault = "A grinning stone head that spits bone darts",
                tip1 = "Spit: three bone darts in a fan",
                tip2 = "Aim with movement",
                attacks = { Attack("Action", 1.6f,
                        Fx(Dart, 2, 3f, Floor, -16f),
                        Fx(Dart, 2, 3f, Floor, 0f),
                        Fx(Dart, 2, 3f, Floor, 16f)) },
                snap = 15f, difficulty = 1.4f, enterArrowY = 22f,
                bodySize = new Vector2(8f, 4f), bodyY = 1f,
                spawn = new ObjSpawn { weight = 7f, minFloor = 2,
                    rooms = ObjRoom.CrossingNonBoss, place = ObjPlace.Floor },
            };
            // On a catch, the snare plays Snap and is marked spent. It then hurts the user and
            // roots them, using ModStatus.Root when it exists and otherwise the game's
            // stuck-to-floor status. After SnareRearm seconds it rearms with the Reset animation.
            // The object is captured in a local, so the delayed call needs only the snare.
            ObjectDef snareDef = new ObjectDef
            {
                id = "IronSnare", name = "Iron Snare",
                art = "ObjIronSnare", kind = ObjKind.Toggle,
                vault = "Steel jaws hidden in the dust",
                tip1 = "Step in: it bites and holds you",
                tip2 = "Catches heroes and monsters, then resets",
                users = ObjUser.Enemies, uses = 0, rearm = 1f,
                touchRadius = 5f, offDuringFight = false,
                useSound = "SoundPropAction", bodySize = Vector2.zero, bounce = false,
                spawn = new ObjSpawn { weight = 8f, minFloor = 1,
                    rooms = ObjRoom.Burrow, place = ObjPlace.Any, maxPerFloor = 2 },
                onUse = u =>
                {
                    u.obj.Play("Snap");
                    u.obj.Spent();
                    u.Hurt(SnareDamage, false);
                    u.Status(ModStatus.Root ?? FxFactory.GetStatus("StatusStuckToFloor"), "modobjsnare");
                    // after the catch: 6s sprung, then it resets
                    ModObject snare = u.obj;
                    snare.After(SnareRearm, () => snare.Rearm("Reset"));
                },
            };
            // Snap and Reset are one-shot animations; the then table names what plays after each,
            // holding the Sprung pose after a catch and going back to Idle after the reset.
            snareDef.once.Add("Snap");
            snareDef.once.Add("Reset");
            snareDef.then["Snap"] = "Sprung";
            snareDef.then["Reset"] = "Idle";
            yield return snareDef;
            // Spawned as a pair. canUse requires a partner that is active in the scene, so a lone
            // or hidden stone does nothing when stepped on.
            yield return new ObjectDef
            {
                id = "WarpStone", name = "Warp Stones",
                art = "ObjWarpStone", kind = ObjKind.Toggle,
                vault = "Two sister stones",
                tip1 = "Step on a stone to appear on its twin",
                tip2 = "Heroes and monsters. A short wait to go back",
                users = ObjUser.Enemies, uses = 0, rearm = 1.5f,
                touchRadius = 5f, offDuringFight = false,
                useSound = "SoundPropActivate", bodySize = Vector2.zero, bounce = false,
                spawn = new ObjSpawn { weight = 6f, minFloor = 2,
                    rooms = ObjRoom.CrossingRoom, place = ObjPlace.Open, pair = true },
                canUse = u => u.obj != null && u.obj.partner != null
                    && u.obj.partner.gameObject.activeInHierarchy,
                onUse = Warp,
            };
            // One use; ObjectKit.Run starts the coroutine that heals 3 over 6 seconds.
            yield return new ObjectDef
            {
                id = "MendSpring", name = "Mending Spring",
                art = "ObjMendSpring", kind = ObjKind.Prop,
                vault = "A mossy basin of cold spring water",
                tip1 = "Drink: heal over time",
                tip2 = "One drink, for the hero, outside a fight",
                users = ObjUser.Hero, actionText = "DRINK", uses = 1,
                useSound = "SoundPropActivate", useBox = new Vector2(30f, 22f),
                bodySize = new Vector2(14f, 5f),
                spawn = new ObjSpawn { weight = 9f, minFloor = 2,
                    rooms = ObjRoom.Chapel, place = ObjPlace.Open },
                onUse = u => ObjectKit.Run(HealOverTime(u.Body, SpringHeal, SpringTime)),
            };
            // canUse requires a player, because SwapWeapon ends by calling u.player.ChangeWeapon.
            yield return new ObjectDef
            {
                id = "WeaponRack", name = "Weapon Rack",
                art = "ObjWeaponRack", kind = ObjKind.Prop,
                vault = "A rack of old arms nobody came back for",
                tip1 = "Swap for a random weapon of like worth",
                tip2 = "It may be a little worse, or a lot better",
                users = ObjUser.Hero, actionText = "SWAP", uses = 1,
                useSound = "SoundPropActivate", useBox = new Vector2(30f, 22f),
                bodySize = new Vector2(16f, 4f),
                spawn = new ObjSpawn { weight = 6f, minFloor = 2,
                    rooms = ObjRoom.Chapel, place = ObjPlace.Open },
                canUse = u => u.player != null,
                onUse = SwapWeapon,
            };
            // One offering sets both curse buffs and the curse mark; see Curse.
            yield return new ObjectDef
            {
                id = "CursedAltar", name = "Cursed Altar",
                art = "ObjCursedAltar", kind = ObjKind.Prop,
                vault = "A black altar under a horned skull",
                tip1 = "Deal more damage, and take more",
                tip2 = "Lasts the rest of the floor. One offering",
                users = ObjUser.Hero, actionText = "OFFER", uses = 1,
                useSound = "SoundPropActivate", useBox = new Vector2(30f, 22f),
                bodySize = new Vector2(16f, 5f),
                spawn = new ObjSpawn { weight = 5f, minFloor = 3,
                    rooms = ObjRoom.Religious, place = ObjPlace.Open },
                onUse = u => Curse(u),
            };
            // Costs WardCost gold per prayer and is kept out of Sanctum rooms even where the room
            // kind would allow it.
            yield return new ObjectDef
            {
                id = "WardShrine", name = "Ward Shrine",
                art = "ObjWardShrine", kind = ObjKind.Prop,
                vault = "A wayside shrine. One coin, one blessing",
                tip1 = "Pay gold to take less damage",
                tip2 = "Lasts into your next fight",
                users = ObjUser.Hero, actionText = "PRAY", uses = 1, costGold = WardCost,
                useSound = "SoundPropActivate", useBox = new Vector2(30f, 22f),
                bodySize = new Vector2(12f, 4f),
                spawn = new ObjSpawn { weight = 6f, minFloor = 2,
                    rooms = ObjRoom.CrossingRoom, notRooms = ObjRoom.Sanctum, place = ObjPlace.Open },
                onUse = u => Ward(u),
            };
            // Usable when there is no player data, or the user is not the hero, or the doors are
            // open. A hero therefore cannot smash it during a locked-door fight, while a ghost can
            // at any time.
            yield return new ObjectDef
            {
                id = "SpiritUrn", name = "Spirit Urn", art = "ObjSpiritUrn",
                kind = ObjKind.Prop,
                vault = "A sealed funeral urn, humming with ectoplasm",
                tip1 = "Ghosts: smash it to fill your ectoplasm",
                tip2 = "The hero can smash it first for gold",
                users = ObjUser.Both, actionText = "SMASH", uses = 1,
                offDuringFight = false, useSound = "SoundPropAction", bounce = true,
                useBox = new Vector2(26f, 20f), bodySize = new Vector2(8f, 4f),
                spawn = new ObjSpawn { weight = 8f, minFloor = 1,
                    rooms = ObjRoom.Graveyard, place = ObjPlace.Any, maxPerFloor = 2 },
                canUse = u => u.pd == null || !u.pd.IsHero || !ModUtil.DoorsLocked(),
                onUse = u => SmashUrn(u),
            };
            // Box opening; a mimic plays Bite, and the then table makes Spent follow it.
            ObjectDef boxDef = new ObjectDef
            {
                id = "Strongbox", name = "Strongbox", art = "ObjStrongbox",
                kind = ObjKind.Prop,
                vault = "An iron-bound box of coin. Now and then it bites",
                tip1 = "Open: a pile of gold",
                tip2 = "Some are mimics: they bite, then spit up gold",
                users = ObjUser.Hero, actionText = "OPEN", uses = 1,
                useSound = "SoundPropActivate", useBox = new Vector2(28f, 20f),
                bodySize = new Vector2(14f, 4f),
                spawn = new ObjSpawn { weight = 8f, minFloor = 1,
                    rooms = ObjRoom.Treasure, place = ObjPlace.Any, maxPerFloor = 2 },
                onUse = u => OpenBox(u),
            };
            boxDef.once.Add("Bite");
            boxDef.then["Bite"] = "Spent";
            yield return boxDef;
        }

        // ---- trap and prop bodies ----------------------------------------

        // two colliders either side of the pendulum's swing
        private static void PendulumPosts(GameObject go)
        {
            Transform body = go.transform.Find("Body");
            if (body == null)
                return;
            BoxCollider[] have = body.GetComponents<BoxCollider>();
            if (have.Length >= 2)
                return;
            BoxCollider left = have.Length != 0 ? have[0] : body.gameObject.AddComponent<BoxCollider>();
            left.size = new Vector3(4f, 3f, 150f);
            left.center = new Vector3(-9.5f, 0.5f, 0f);
            BoxCollider right = body.gameObject.AddComponent<BoxCollider>();
            right.size = new Vector3(4f, 3f, 150f);
            right.center = new Vector3(9.5f, 0.5f, 0f);
        }

        // ---- toggles ------------------------------------------------------

        // Linked stones: step on one, appear at the other, with a flash at
        // both and a short wait before stepping back through.
        private static void Warp(ObjUse u)
        {
            ModObject other = u.obj.partner;
            GameObject body = u.Body;
            if (other == null || body == null)
                return;
            Vector2 here = (Vector2)u.obj.transform.position, there = (Vector2)other.transform.position;
            if (WarpFlash != null)
            {
                SystemPool.Spawn(WarpFlash, here);
                SystemPool.Spawn(WarpFlash, there);
            }
            ModUtil.Teleport(body, there + new Vector2(0f, -1f));
            other.HoldOff(u.pd.Id, 1.5f);
            other.Play("Use");
            ObjectKit.PlaySound("SoundPropActivate", other.transform);
        }

        // ---- props --------------------------------------------------------

        // heals in one-second ticks; stops when the body dies or leaves
        private static IEnumerator HealOverTime(GameObject who, float total, float seconds)
        {
            if (who == null)
                yield break;
            Health health = who.GetComponent<Health>();
            if (health == null)
                yield break;
            ModInd.Heal(who);
            ModInd.Regen(who, true);
            int ticks = Mathf.RoundToInt(seconds);
            for (int i = 0; i < ticks; i++)
            {
                yield return new WaitForSeconds(seconds / ticks);
                if (who == null || health == null || !health.IsAlive() || !who.activeInHierarchy)
                    break;
                health.Heal(total / ticks);
            }
            // Runs after a normal finish and after a break, so the regen indicator is cleared
            // unless the object itself is gone.
            if (who != null)
                ModInd.Regen(who, false);
        }

        // a different weapon costing no less than 80% of the current one
        // and at most 60 more; else the first different weapon found
        private static void SwapWeapon(ObjUse u)
        {
            WeaponData current = u.pd.GameData.GetWeaponData();
            float cost = current != null ? current.GetBaseCost() : 0f;
            string currentName = current != null ? current.GetDisplayName() : string.Empty;
            SpawnGroup group = null;
            // Any exception from the group lookup leaves group null, and the swap returns without
            // changing anything.
            try { group = SystemLevel.GetWeaponsGroup(); }
            catch { }
            if (group == null)
                return;
            WeaponData pick = null;
            WeaponData fallback = null;
            for (int tries = 0; tries < 40 && pick == null; tries++)
            {
                GameObject candidate = group.GetObject();
                Weapon weapon = candidate != null ? candidate.GetComponent<Weapon>() : null;
                if (weapon == null)
                    continue;
                WeaponData data = new WeaponData();
                data.Init(weapon);
                if (data.GetDisplayName() == currentName)
                    continue;
                if (fallback == null)
                    fallback = data;
                float price = data.GetBaseCost();
                if (price >= cost * 0.8f && price <= cost + 60f)
                    pick = data;
            }
            pick = pick ?? fallback;
            if (pick == null)
                return;
            u.player.ChangeWeapon(pick);
        }

        /// <summary>
        /// The damage buff's end callback clears both the might and curse indicators, so the
        /// resistance buff carries no callback of its own. Body is captured so the callback can
        /// still check whether it exists when the buff ends.
        /// </summary>
        private static void Curse(ObjUse u)
        {
            PlayerData pd = u.pd;
            GameObject body = u.Body;
            ObjectKit.Buff(pd, "modobjcurse_dmg", ModDamage, CurseMult, 0f, () =>
            {
                if (body != null)
                {
                    ModInd.Might(body, false, 0f);
                    ModInd.Set(body, IndCurse, false, 0f);
                }
            });
            ObjectKit.Buff(pd, "modobjcurse_res", ModResist, 1f / CurseMult, 0f, null);
            if (body != null)
            {
                ModInd.Might(body, true, 0f);
                ModInd.Set(body, IndCurse, true, 0f);
            }
        }

        /// <summary>
        /// Sets the untimed ward buff and indicator now, then enables WardWait to swap in the timed
        /// WardTime buff once a fight begins. An existing WardWait on the body is reused and
        /// re-enabled, which restarts its wait.
        /// </summary>
        private static void Ward(ObjUse u)
        {
            GameObject body = u.Body;
            ObjectKit.Buff(u.pd, WardSource, ModResist, 2f, 0f, () =>
            {
                if (body != null)
                    ModInd.Set(body, IndWard, false, 0f);
            });
            if (body == null)
                return;
            ModInd.Set(body, IndWard, true, 0f);
            WardWait wait = body.GetComponent<WardWait>() ?? body.AddComponent<WardWait>();
            wait.pd = u.pd;
            wait.body = body;
            wait.enabled = true;
        }

        /// <summary>
        /// A ghost is given 999 ectoplasm, and only the amount actually gained is shown. For
        /// example, going from 40 to 100 shows 60, and nothing is shown when the ectoplasm is
        /// already full. A hero gets UrnGold instead. The urn is marked spent in both cases.
        /// </summary>
        private static void SmashUrn(ObjUse u)
        {
            Vector2 at = u.obj.transform.position;
            if (UrnBurst != null)
                SystemPool.Spawn(UrnBurst, at);
            if (u.IsGhost)
            {
                float before = u.pd.Ectoplasm;
                u.Ecto(999f);
                int gained = Mathf.RoundToInt(u.pd.Ectoplasm - before);
                if (gained > 0)
                    u.Say(gained.ToString(), NumberTone.Gain);
            }
            else
            {
                u.Gold(UrnGold);
                u.Say(UrnGold.ToString(), NumberTone.Gain);
            }
            u.obj.Spent();
        }

        /// <summary>
        /// On a mimic roll the box bites, deals MimicBite damage, still pays MimicGold and shows it
        /// with the warning tone, then returns before the normal payout. Otherwise it pays a random
        /// 30 to 55 gold.
        /// </summary>
        private static void OpenBox(ObjUse u)
        {
            Vector2 at = u.obj.transform.position;
            if (UnityEngine.Random.value < MimicChance)
            {
                u.obj.Play("Bite");
                u.Hurt(MimicBite, false);
                u.Gold(MimicGold);
                if (MimicCoins != null)
                    SystemPool.Spawn(MimicCoins, at);
                u.Say(MimicGold.ToString(), NumberTone.Warn);
                return;
            }
            int gold = UnityEngine.Random.Range(BoxGoldMin, BoxGoldMax + 1);
            u.Gold(gold);
            if (MimicCoins != null)
                SystemPool.Spawn(MimicCoins, at);
            u.Say(gold.ToString(), NumberTone.Gain);
        }

        /// <summary>
        /// Runs ObjectKit's own check, then reports each of the fifteen ids missing from
        /// ObjectKit.Built, each null template and any null indicator. The id list has to match the
        /// ids in Defs, or a built object would be reported as missing.
        /// </summary>
        public static void SelfCheck(Action<string> bad)
        {
            ObjectKit.SelfCheck(bad);
            string[] ids =
            {
                "ChainHook", "SteamVent", "TarSpout", "Pendulum", "RunePlate", "TollBell",
                "ScatterIdol", "IronSnare", "WarpStone", "MendSpring", "WeaponRack",
                "CursedAltar", "WardShrine", "SpiritUrn", "Strongbox"
            };
            foreach (string id in ids)
            {
                if (!ObjectKit.Built.ContainsKey(id))
                    bad("object " + id + " was not built");
            }
            Dictionary<string, GameObject> effects = new Dictionary<string, GameObject>
            {
                { "Hook", Hook },
                { "Steam", Steam },
                { "TarGlob", TarGlob },
                { "TarPool", TarPool },
                { "PendHit", PendHit },
                { "RuneCharge", RuneCharge },
                { "RuneBurst", RuneBurst },
                { "TollWave", TollWave },
                { "Dart", Dart },
                { "HookYank", HookYank },
                { "WarpFlash", WarpFlash },
                { "UrnBurst", UrnBurst },
                { "MimicCoins", MimicCoins },
            };
            foreach (KeyValuePair<string, GameObject> e in effects)
            {
                if (e.Value == null)
                    bad("object effect " + e.Key + " missing");
            }
            if (IndCurse == null || IndWard == null)
                bad("object indicators missing");
        }

        // Holds the ward until the hero's next fight starts, then runs it
        // for WardTime seconds.
        private class WardWait : MonoBehaviour
        {
            public PlayerData pd;
            public GameObject body;
            private bool m_started;

            /// <summary>
            /// Resets the phase each time the component is enabled, so a second prayer waits for a
            /// new fight.
            /// </summary>
            private void OnEnable()
            {
                m_started = false;
            }

            private void Update()
            {
                if (pd == null || !pd.IsHero)
                {
                    ObjectKit.Unbuff(pd, WardSource);
                    if (body != null)
                        ModInd.Set(body, IndWard, false, 0f);
                    enabled = false;
                    return;
                }
                if (m_started)
                {
                    if (!ObjectKit.HasBuff(pd, WardSource))
                        enabled = false;
                    return;
                }
                // The doors being locked is the sign that a fight has begun; until then the
                // untimed buff from Ward stays in place.
                if (!ModUtil.DoorsLocked())
                    return;
                GameObject target = body;
                // Uses the same WardSource key as Ward's untimed buff, now with a WardTime
                // duration of 15 seconds.
                ObjectKit.Buff(pd, WardSource, ModResist, 2f, WardTime, () =>
                {
                    if (target != null)
                        ModInd.Set(target, IndWard, false, 0f);
                });
                if (target != null)
                {
                    // The indicator is cleared first and then set again with WardTime, so the ward
                    // figure now shows the timed ward.
                    ModInd.Set(target, IndWard, false, 0f);
                    ModInd.Set(target, IndWard, true, WardTime);
                }
                m_started = true;
            }
        }
    }
}
