/*
 * Defines a seven-monster evolution tree, then builds and validates it. Each MonsterDef names a
 * base prefab, health, evolution targets, a kit method that replaces the attacks and special with
 * gold effects and animation clips, and a customize hook. Register builds every def through
 * MonsterFactory once, links evolutions, and publishes the built prefab names and starter id in
 * GoldSecret. CheckTree reads that published state and MonsterFactory.Built, so it only gives
 * meaningful results after Register. It walks the tree from the starter and reports every shape,
 * cost, visibility or build problem through the bad callback.
 */
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CrawlFurther.Content.Secrets
{
    /// <summary>The Gilded Secret tree: its monsters, their kits and the tree's checks.</summary>
    public static class GoldSecretPack
    {
        /// <summary>
        /// Starter serves as the starter's def id, its art key and its lookup key in
        /// MonsterFactory.Built. Register publishes the literal "ModGoldMimic" as the starter id,
        /// and CheckTree compares that literal with the built object's name, so the two must stay
        /// in step.
        /// </summary>
        public const string Starter = "GoldMimic";

        /// <summary>
        /// s_done is set once Register starts and is never reset, so later calls return without
        /// rebuilding or clearing GoldSecret.TreeIds.
        /// </summary>
        private static bool s_done;

        /// <summary>A clip that frees facing at once, stops input just before
        /// the release frame and stops movement on it.</summary>
        private static ClipBuilder Cast(SpriteSheet sh, string anim, string clip,
            int release)
        {
            // Input events go one frame before the release frame, clamped at 0, and the movement
            // stop lands on the release frame itself. For release 4 that puts
            // AnimInputMultiplyStop and AnimInputOff on frame 3 and AnimMoveStop on 4. For release
            // 0 all three land on frame 0.
            return new ClipBuilder(sh, anim, clip).Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(Mathf.Max(0, release - 1), "AnimInputMultiplyStop")
                .Ev(Mathf.Max(0, release - 1), "AnimInputOff")
                .Ev(release, "AnimMoveStop");
        }

        /// <summary>
        /// Every kit method follows the same order. It reads the first existing attack and the
        /// special as templates, registers effects to get their indices, builds clips that fire
        /// those indices, then replaces the attacks and special and sets attack order and
        /// Strike.Feet.
        /// </summary>
        private static void MimicKit(Player p, SpriteSheet sh)
        {
            List<AttackData> atk = Kit.Attacks(p);
            AttackData bite = atk[0], spr = Kit.Special(p);
            Object voice = Kit.Voice(p);
            int strike = Strike.Mark(p);
            int snap = Kit.AddEffect(p, GoldFx.MimicSnap, true, true,
                9f, 6f);
            int spring = Kit.AddEffect(p, GoldFx.MimicSpring, true, true,
                10f, 7f);
            // The Feign clip runs once and is chained with Lurk (2) and Spring (1), so frame
            // numbers count across the joined clips. Input and movement stop on frame 0 and the
            // feign state covers frames 1 to 11. Frame 11 moves with 90, frame 12 fires the spring
            // effect with the voice, and frame 14 stops movement.
            ClipBuilder sprS = new ClipBuilder(sh, "Feign", "ModGoldMimicPlayDead")
                .Once().Then("Lurk", 2).Then("Spring", 1)
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(1, "GoldFeignOn").Ev(11, "GoldFeignOff")
                .EvF(11, "AnimMove", 90f, 0f)
                .Ev(12, "AnimAttack", spring, 0f)
                .EvO(12, "AnimSound", voice, 0f)
                .Ev(14, "AnimMoveStop").Ev(-1, "AnimRun");
            // The template attack is already held in bite, so clearing the list leaves only the
            // new snap attack (plus angled variants) as this monster's attacks.
            atk.Clear();
            AttackData snapAtk = Kit.Attack(bite, Kit.Melee(sh, "Snap",
                "ModGoldMimicSnap", voice, 3f, snap, 60f).Build(), 1.2f, 8f, 22f);
            // Angled variants reuse the same voice, effect index and 60 value as the base snap.
            // Each gets a clip named "ModGoldMimic" plus the angle name that Angles passes in,
            // with 40 as the final argument.
            AimedMelee.Angles(snapAtk, sh, "Snap", (a) =>
                Kit.Melee(sh, a, "ModGoldMimic" + a, voice, 3f, snap, 60f).Build(), 40f);
            atk.Add(snapAtk);
            // The special keeps the original special as its template but swaps in the feign clip.
            // The trailing value differs per monster, from 5.5 here to 7.5 for the vault and
            // treasurer.
            Kit.SetSpecial(p, Kit.Attack(spr, sprS.Build(), 0f, 0f, 60f, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Default, -1f);
            Strike.Feet(p, strike, 7f);
        }

        /// <summary>
        /// The warden's melee swing uses an effect registered with two true flags less than the
        /// others' melee effects. Its special is a three-shot Shackle clip firing the KeyShot
        /// effect.
        /// </summary>
        private static void WardenKit(Player p, SpriteSheet sh)
        {
            List<AttackData> atk = Kit.Attacks(p);
            AttackData sw = atk[0], flurry = Kit.Special(p);
            Object voice = Kit.Voice(p);
            int strike = Strike.Mark(p);
            // GoldFx.KeySwing: the ring swings, 5 units of reach.
            int swing = Kit.AddEffect(p, GoldFx.KeySwing, true, false,
                5f, 5f);
            int shot = Kit.AddEffect(p, GoldFx.KeyShot, false, false,
                12f, 14f);
            ClipBuilder claw = Kit.Melee(sh, "Swing", "ModGoldWardenSwing", voice,
                3f, swing, 40f);
            // The Shot clip gets 3 as its count argument and a 0 spacing value before the single
            // shot effect index. The treasurer passes 0.03 there instead.
            ClipBuilder volley = Kit.Shot(sh, "Shackle", "ModGoldWardenShackle",
                3, voice, 0f, shot);
            atk.Clear();
            atk.Add(Kit.Attack(sw, claw.Build(), 1.4f, 12f, 30f));
            Kit.SetSpecial(p, Kit.Attack(flurry, volley.Build(), 0f, 40f, 110f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Default, -1f);
            Strike.Feet(p, strike, 14f);
        }

        /// <summary>
        /// Both the regent's basic attack and its special are ranged. The Decree special spawns its
        /// seal at the weapon target rather than relative to the caster.
        /// </summary>
        private static void RegentKit(Player p, SpriteSheet sh)
        {
            List<AttackData> atk = Kit.Attacks(p);
            AttackData bolt = atk[0], con = Kit.Special(p);
            Object voice = Kit.Voice(p);
            int strike = Strike.Mark(p);
            // GoldFx.Bolt: a gold bolt, 15 units at 14.5 a second.
            int bo = Kit.AddEffect(p, GoldFx.Bolt, false, false, 15f, 14.5f);
            // GoldFx.Seal: the decree's seal beneath the paws.
            int seal = Kit.AddEffect(p, GoldFx.Seal,
                spawn: DamageEffectData.eSpawnPoint.WeaponTarget);
            ClipBuilder shot = Kit.Shot(sh, "Bolt", "ModGoldRegentBolt", 3,
                voice, 0f, bo);
            // Decree disables input and movement on frame 0 and fires the seal and the voice
            // together on frame 4.
            ClipBuilder storm = new ClipBuilder(sh, "Decree", "ModGoldRegentDecree")
                .Once().Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(4, "AnimAttack", seal, 0f).EvO(4, "AnimSound", voice, 0f)
                .Ev(-1, "AnimRun");
            atk.Clear();
            atk.Add(Kit.Attack(bolt, shot.Build(), 1.3f, 40f, 110f, 40f));
            Kit.SetSpecial(p, Kit.Attack(con, storm.Build(), 0f, 30f, 140f, 30f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Default, -1f);
            Strike.Feet(p, strike, 14.5f);
        }

        /// <summary>
        /// The wyrm pairs a melee maul with a breath special built on Cast, which releases on frame
        /// 4.
        /// </summary>
        private static void WyrmKit(Player p, SpriteSheet sh)
        {
            List<AttackData> atk = Kit.Attacks(p);
            AttackData bite = atk[0], fire = Kit.Special(p);
            Object voice = Kit.Voice(p);
            int strike = Strike.Mark(p);
            // GoldFx.WyrmMaul: the maw closes, presses ahead, 24 units.
            int maw = Kit.AddEffect(p, GoldFx.WyrmMaul, true, true,
                24f, 7f);
            List<int> fans = new List<int>();
            // Three MoltenGlob effects are registered with offsets of -18, 0.01 and 18 as their
            // last argument. This gives the breath a three-way fan, and their indices are kept in
            // order in fans.
            foreach (float o in new[] { -18f, 0.01f, 18f })
            {
                fans.Add(Kit.AddEffect(p, GoldFx.MoltenGlob, false, false,
                    25f, 1f, o));
            }
            ClipBuilder claw = Kit.Melee(sh, "Maul", "ModGoldWyrmMaul", voice,
                3f, maw, 50f);
            ClipBuilder breath = Cast(sh, "Breath", "ModGoldWyrmBreath", 4);
            foreach (int f in fans)
            {
                // Every glob fires on frame 4, with the delay scaled by its position in fans. With
                // three distinct indices the delays come out as 0, 0.05 and 0.1, so the fan
                // spreads out slightly in time.
                breath.Ev(4, "AnimAttack", f, 0.05f * fans.IndexOf(f));
            }
            breath.EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun");
            atk.Clear();
            atk.Add(Kit.Attack(bite, claw.Build(), 1.5f, 14f, 36f));
            Kit.SetSpecial(p, Kit.Attack(fire, breath.Build(), 0f, 30f, 110f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Default, -1f);
            Strike.Feet(p, strike, 8f);
        }

        private static void VaultKit(Player p, SpriteSheet sh)
        {
            List<AttackData> atk = Kit.Attacks(p);
            AttackData slam = atk[0], pay = Kit.Special(p);
            Object voice = Kit.Voice(p);
            int strike = Strike.Mark(p);
            // GoldFx.VaultSlam: a slow slam, 15 units along the aim, 4 in.
            int seat = Kit.AddEffect(p, GoldFx.VaultSlam, true, true,
                15f, 4f);
            // GoldFx.Quake: the ground ripping under the front paws, 17 out.
            int quake = Kit.AddEffect(p, GoldFx.Quake, false, false,
                17f, 0.01f);
            // The slam clip gets a second attack event on frame 4 that spawns the quake alongside
            // the melee effect already wired in by Kit.Melee.
            ClipBuilder claw = Kit.Melee(sh, "Slam", "ModGoldVaultSlam", voice,
                4f, seat, 20f).Ev(4, "AnimAttack", quake, 0f);
            // The Payout special fires the GoldPayout event rather than an effect index, so its
            // result depends on whatever handles that event name.
            ClipBuilder skim = new ClipBuilder(sh, "Payout", "ModGoldVaultPayout")
                .Once().Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(4, "GoldPayout")
                .EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun");
            atk.Clear();
            atk.Add(Kit.Attack(slam, claw.Build(), 1.8f, 14f, 34f));
            Kit.SetSpecial(p, Kit.Attack(pay, skim.Build(), 0f, 0f, 60f, 0f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Default, -1f);
            Strike.Feet(p, strike, 12f);
        }

        private static void SovereignKit(Player p, SpriteSheet sh)
        {
            List<AttackData> atk = Kit.Attacks(p);
            AttackData smite = atk[0], alms = Kit.Special(p);
            Object voice = Kit.Voice(p);
            int strike = Strike.Mark(p);
            // The Smite clip fires the bolt through Kit.Melee and adds the SmiteFx effect on frame
            // 3. The Kneel special spawns at the weapon target on frame 4.
            int bolt = Kit.AddEffect(p, GoldFx.Smite, true, true,
                21f, 6f);
            // GoldFx.SmiteFx: the forepaw's fire.
            int fx = Kit.AddEffect(p, GoldFx.SmiteFx, false, false,
                23f, 0.01f);
            int kneel = Kit.AddEffect(p, GoldFx.Kneel,
                spawn: DamageEffectData.eSpawnPoint.WeaponTarget);
            ClipBuilder gesture = Kit.Melee(sh, "Smite", "ModGoldSovereignSmite",
                voice, 3f, bolt, 40f).Ev(3, "AnimAttack", fx, 0f);
            ClipBuilder kneels = new ClipBuilder(sh, "Kneel", "ModGoldSovereignKneel")
                .Once().Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(4, "AnimAttack", kneel, 0f).EvO(4, "AnimSound", voice, 0f)
                .Ev(-1, "AnimRun");
            atk.Clear();
            atk.Add(Kit.Attack(smite, gesture.Build(), 1.5f, 14f, 34f));
            Kit.SetSpecial(p, Kit.Attack(alms, kneels.Build(), 0f, 20f, 130f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Default, -1f);
            Strike.Feet(p, strike, 10f);
        }

        /// <summary>
        /// The treasurer fires three Quill effects at offsets -12, 0.01 and 12 in one Shot clip,
        /// passing the whole fans array with a 0.03 spacing value. Its special's sound event falls
        /// on frame 6, one frame after the mark.
        /// </summary>
        private static void TreasurerKit(Player p, SpriteSheet sh)
        {
            List<AttackData> atk = Kit.Attacks(p);
            AttackData impost = atk[0], audit = Kit.Special(p);
            Object voice = Kit.Voice(p);
            int strike = Strike.Mark(p);
            List<int> fans = new List<int>();
            foreach (float o in new[] { -12f, 0.01f, 12f })
            {
                fans.Add(Kit.AddEffect(p, GoldFx.Quill, false, false,
                    12f, 21f, o));
            }
            // GoldFx.Mark: the ledger's stamp.
            int mark = Kit.AddEffect(p, GoldFx.Mark,
                spawn: DamageEffectData.eSpawnPoint.WeaponTarget);
            ClipBuilder volley = Kit.Shot(sh, "Quills", "ModGoldTreasurerQuills",
                3, voice, 0.03f, fans.ToArray());
            ClipBuilder burst = new ClipBuilder(sh, "Audit", "ModGoldTreasurerAudit")
                .Once().Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(5, "AnimAttack", mark, 0f).EvO(6, "AnimSound", voice, 0f)
                .Ev(-1, "AnimRun");
            atk.Clear();
            atk.Add(Kit.Attack(impost, volley.Build(), 1.5f, 40f, 110f, 40f));
            Kit.SetSpecial(p, Kit.Attack(audit, burst.Build(), 0f, 20f, 140f, 30f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Default, -1f);
            Strike.Feet(p, strike, 21f);
        }

        /// <summary>
        /// Gild is the shared customize hook. It applies Strike.DeathAtFeet and gives the player
        /// the gold hit splat through the Vhorrul god art helper.
        /// </summary>
        private static void Gild(GameObject go, Player p)
        {
            Strike.DeathAtFeet(p);
            Content.Gods.Vhorrul.GodArt.UseHitSplat(p, GoldFx.HitSplat);
        }

        /// <summary>
        /// Books applies Gild and then writes 1.2 into m_maxDamagePerHit on the Health component
        /// through Util.R. A prefab without Health only gets Gild.
        /// </summary>
        private static void Books(GameObject go, Player p)
        {
            Gild(go, p);
            Health h = go.GetComponent<Health>();
            if (h != null)
            {
                Util.R.Set(h, "m_maxDamagePerHit", 1.2f);
            }
        }

        /// <summary>
        /// The tree runs from GoldMimic to GoldWarden and GoldRegent, from GoldWarden to GoldWyrm
        /// and GoldVault, and from GoldRegent to GoldSovereign and GoldTreasurer. Evolution costs
        /// are 0, 2.5 and 4.5 by tier, the values CheckTree expects, and the four finals list no
        /// evolveTo. Only GoldTreasurer uses Books instead of Gild.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            new MonsterDef { id = Starter, art = Starter,
                basePrefab = "EnemyGnome", health = 4,
                evolveCost = 0f, evolveTo = new[] { "GoldWarden", "GoldRegent" },
                kit = MimicKit, customize = Gild },
            new MonsterDef { id = "GoldWarden", art = "GoldWarden",
                basePrefab = "EnemyOrc", health = 6.5f, speedMult = 0.9f,
                evolveCost = 2.5f, evolveTo = new[] { "GoldWyrm", "GoldVault" },
                kit = WardenKit, customize = Gild },
            new MonsterDef { id = "GoldRegent", art = "GoldRegent",
                basePrefab = "EnemyWitch", health = 5.5f,
                evolveCost = 2.5f, evolveTo = new[] { "GoldSovereign", "GoldTreasurer" },
                kit = RegentKit, customize = Gild },
            new MonsterDef { id = "GoldWyrm", art = "GoldWyrm",
                basePrefab = "EnemyCapraDemon", health = 11.5f, speedMult = 0.9f,
                evolveCost = 4.5f,
                kit = WyrmKit, customize = Gild },
            new MonsterDef { id = "GoldVault", art = "GoldVault",
                basePrefab = "EnemyTroll", health = 12f, speedMult = 0.8f,
                evolveCost = 4.5f,
                kit = VaultKit, customize = Gild },
            new MonsterDef { id = "GoldSovereign", art = "GoldSovereign",
                basePrefab = "EnemyPriestess", health = 11f,
                evolveCost = 4.5f,
                kit = SovereignKit, customize = Gild },
            new MonsterDef { id = "GoldTreasurer", art = "GoldTreasurer",
                basePrefab = "EnemySkeletonPope", health = 10.5f,
                evolveCost = 4.5f,
                kit = TreasurerKit, customize = Books },
        };

        public static void Register()
        {
            // Because the flag is set before any building, a second call returns at once even if
            // the first call's builds failed.
            if (s_done)
            {
                return;
            }
            s_done = true;
            GoldFx.Build();
            foreach (MonsterDef m in Monsters)
            {
                MonsterFactory.Build(m);
            }
            // Evolutions are linked only after every def has gone through MonsterFactory.Build, so
            // each target can be resolved when the links are made.
            MonsterFactory.LinkEvolutions(Monsters);

            // TreeIds is rebuilt from scratch, and only defs that appear in MonsterFactory.Built
            // are added, by PrefabName. A failed build therefore shows up as a short list, and
            // CheckTree reports it against the expected 7.
            GoldSecret.TreeIds.Clear();
            foreach (MonsterDef m in Monsters)
            {
                if (MonsterFactory.Built.ContainsKey(m.id))
                {
                    GoldSecret.TreeIds.Add(m.PrefabName);
                }
            }
            // StarterId stays null when the starter failed to build. The log line then prints
            // MISSING in its place.
            GoldSecret.StarterId = MonsterFactory.Built.ContainsKey(Starter)
                ? "ModGoldMimic" : null;

            Strike.KeepAllScales();
            Plugin.Log.LogInfo("Gilded Secret: " + GoldSecret.TreeIds.Count
                + " monsters, starter " + (GoldSecret.StarterId ?? "MISSING"));
        }

        /// <summary>
        /// CheckTree reports each problem through bad, adds every reached tree monster to the
        /// caller's reached set, and ends with a single note listing their names. statueItems may
        /// be null, in which case the statue check is skipped.
        /// </summary>
        public static void CheckTree(System.Action<string> bad, System.Action<string> note,
            HashSet<Player> reached, List<SpawnItem> statueItems)
        {
            Player start;
            if (!MonsterFactory.Built.TryGetValue(Starter, out start) || start == null)
            {
                bad("gold secret: starter GoldMimic was not built");
                return;
            }
            if (GoldSecret.StarterId != start.gameObject.name)
            {
                bad("gold secret: GoldSecret.StarterId is " + (GoldSecret.StarterId ?? "null"));
            }
            List<List<Player>> tiers = new List<List<Player>>();
            tiers.Add(new List<Player> { start });
            Dictionary<Player, Player> owner = new Dictionary<Player, Player>();
            // The walk makes two passes, deriving tier 2 from tier 1 and tier 3 from tier 2 via
            // GetEvolveTo. A null result counts as no evolutions.
            for (int tier = 0; tier < 2; tier++)
            {
                List<Player> next = new List<Player>();
                foreach (Player src in tiers[tier])
                {
                    Player[] to = src.GetEvolveTo() ?? new Player[0];
                    // Anything other than two distinct targets is reported, but the walk still
                    // continues. Null targets are counted in the length and then skipped below.
                    if (to.Length != 2 || to[0] == to[1])
                    {
                        bad("gold secret: " + src.gameObject.name + " offers "
                            + to.Length + " evolutions, must be 2 different");
                    }
                    foreach (Player dst in to)
                    {
                        if (dst == null)
                        {
                            continue;
                        }
                        Player other;
                        // The owner map catches a monster offered by two parents. The duplicate is
                        // still added to next, so the tier count check below reports it as well.
                        if (owner.TryGetValue(dst, out other))
                        {
                            bad("gold secret: " + dst.gameObject.name
                                + " is offered by two monsters");
                        }
                        else
                        {
                            owner[dst] = src;
                        }
                        next.Add(dst);
                    }
                }
                tiers.Add(next);
            }
            // Expected sizes follow a binary tree of 1, 2 and 4 per tier. Costs are only compared
            // for tiers 2 and 3, allowing a 0.01 tolerance: a tier 3 monster with 4.49 passes,
            // while 4.6 is reported.
            int[] counts = { 1, 2, 4 };
            float[] costs = { 0f, 2.5f, 4.5f };
            List<string> names = new List<string>();
            for (int t = 0; t < 3; t++)
            {
                if (tiers[t].Count != counts[t])
                {
                    bad("gold secret: T" + (t + 1) + " has " + tiers[t].Count
                        + ", want " + counts[t]);
                }
                foreach (Player m in tiers[t])
                {
                    reached.Add(m);
                    names.Add(m.gameObject.name);
                    if (!GoldSecret.TreeIds.Contains(m.gameObject.name))
                    {
                        bad("gold secret: " + m.gameObject.name + " missing from GoldSecret.TreeIds");
                    }
                    if (t > 0 && Mathf.Abs(Util.R.Get<float>(m, "m_evolveCost") - costs[t]) > 0.01f)
                    {
                        bad("gold secret: " + m.gameObject.name + " costs "
                            + Util.R.Get<float>(m, "m_evolveCost"));
                    }
                    if (t == 2)
                    {
                        // Final-tier monsters must offer no evolutions. They must also not be in
                        // the statue spawn items, which keeps them hidden.
                        Player[] nx = m.GetEvolveTo();
                        if (nx != null && nx.Length != 0)
                        {
                            bad("gold secret: final " + m.gameObject.name + " still evolves");
                        }
                        if (statueItems != null && statueItems.Exists(
                            (SpawnItem i) => i != null && i.m_object == m.gameObject))
                        {
                            bad("gold secret: final " + m.gameObject.name
                                + " is in the statue group (it must stay secret)");
                        }
                    }
                }
            }
            // 7 is the sum of the tier counts, 1 + 2 + 4.
            if (GoldSecret.TreeIds.Count != 7)
            {
                bad("gold secret: TreeIds has " + GoldSecret.TreeIds.Count + " entries, want 7");
            }
            // No deity may list any tree member as a starting monster. This check is matched by
            // GameObject name against TreeIds.
            foreach (Deity d in SystemDeity.GetDeities() ?? new List<Deity>())
            {
                if (d == null || d.GetStartingMonsters() == null)
                {
                    continue;
                }
                foreach (GameObject s in d.GetStartingMonsters())
                {
                    if (s != null && GoldSecret.TreeIds.Contains(s.name))
                    {
                        bad("gold secret: god " + d.GetName() + " lists " + s.name + " as a starter");
                    }
                }
            }
            // Each listed GoldFx template is checked for null, giving one report per missing
            // template.
            foreach (GameObject fx in new[] { GoldFx.MimicSnap, GoldFx.KeyShot, GoldFx.Seal,
                GoldFx.MoltenGlob, GoldFx.Payout, GoldFx.Kneel, GoldFx.Jewel, GoldFx.Mark,
                GoldFx.Interest })
            {
                if (fx == null)
                {
                    bad("gold secret: an effect template failed to build");
                }
            }
            // The indicator check also reads the third element of IndBank, so IndBank needs at
            // least three entries.
            if (GoldFx.Coins == null || GoldFx.IndBank == null || GoldFx.IndBank[2] == null
                || GoldFx.IndShackle == null || GoldFx.IndTax == null
                || GoldFx.IndGilded == null || GoldFx.IndDebt == null)
            {
                bad("gold secret: an indicator failed to build");
            }
            // The note lists names in tier order, starting with the starter.
            note("Gilded Secret: " + string.Join(", ", names.ToArray()));
        }
    }
}
