/*
 * Defines the seven-monster Gilded Secret family as data, builds it, and checks the result. Each
 * MonsterDef in Monsters names a base prefab, stats, the ids it evolves into, and two hooks. The
 * kit hook rewrites the player's attack list and special. The customize hook (Gild, or Books for
 * the Treasurer) receives the built object and player. Register builds every form once and fills
 * MonsterFactory.Built, GoldSecret.TreeIds and GoldSecret.StarterId. CheckTree reads those same
 * results, plus the GoldFx templates, and reports each problem through its bad callback instead of
 * throwing.
 */
namespace CrawlFurther.Content.Secrets {
  using System.Collections.Generic;
  using UnityEngine;
  using CrawlFurther.Art;
  using CrawlFurther.Content.Gods.Vhorrul;
  using CrawlFurther.Monsters;
  using CrawlFurther.Util;

  // the Gilded Secret family: a Mimic starter and its evolution tree of
  // seven monsters (one starter, two middle forms, four final forms).
  public static class GoldSecretPack {
    /// <summary>
    /// Serves as the starter's id and art name, and CheckTree looks the starter up in
    /// MonsterFactory.Built by this key.
    /// </summary>
    public const string Starter = "GoldMimic";
    /// <summary>
    /// Guards Register so it builds everything at most once per process.
    /// </summary>
    static bool s_done;
    /// <summary>
    /// The tree is starter to GoldWarden and GoldRegent, GoldWarden to GoldWyrm and GoldVault, and
    /// GoldRegent to GoldSovereign and GoldTreasurer. Costs go 0, 2.5 and 4.5 by tier. CheckTree
    /// expects this exact branching and these exact costs, so changing either means changing its
    /// tables too.
    /// </summary>
    public static readonly List<MonsterDef> Monsters = new List<MonsterDef> {
      new MonsterDef {
        id = Starter, art = Starter, basePrefab = "EnemyGnome",
        health = 4f, evolveCost = 0f,
        evolveTo = new[] { "GoldWarden", "GoldRegent" },
        kit = MimicKit, customize = Gild
      },
      new MonsterDef {
        id = "GoldWarden", art = "GoldWarden", basePrefab = "EnemyOrc",
        health = 6.5f, speedMult = 0.9f, evolveCost = 2.5f,
        evolveTo = new[] { "GoldWyrm", "GoldVault" },
        kit = WardenKit, customize = Gild
      },
      new MonsterDef {
        id = "GoldRegent", art = "GoldRegent", basePrefab = "EnemyWitch",
        health = 5.5f, evolveCost = 2.5f,
        evolveTo = new[] { "GoldSovereign", "GoldTreasurer" },
        kit = RegentKit, customize = Gild
      },
      new MonsterDef {
        id = "GoldWyrm", art = "GoldWyrm", basePrefab = "EnemyCapraDemon",
        health = 13f, speedMult = 0.9f, evolveCost = 4.5f,
        kit = WyrmKit, customize = Gild
      },
      new MonsterDef {
        id = "GoldVault", art = "GoldVault", basePrefab = "EnemyTroll",
        health = 13.5f, speedMult = 0.8f, evolveCost = 4.5f,
        kit = VaultKit, customize = Gild
      },
      new MonsterDef {
        id = "GoldSovereign", art = "GoldSovereign", basePrefab = "EnemyPriestess",
        health = 12.5f, evolveCost = 4.5f,
        kit = SovereignKit, customize = Gild
      },
      new MonsterDef {
        id = "GoldTreasurer", art = "GoldTreasurer", basePrefab = "EnemySkeletonPope",
        health = 12.5f, evolveCost = 4.5f,
        kit = TreasurerKit, customize = Books
      },
    };

    // a cast: a wind-up, then AnimMoveStop at the release frame.
    static ClipBuilder Cast(SpriteSheet sh, string anim, string clip, int release) {
      // Input-stop events sit one frame before release, clamped at zero. For example, release 4
      // stops input at frame 3 and movement at 4, while release 0 puts all of them on frame 0.
      return new ClipBuilder(sh, anim, clip).Once()
        .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
        .Ev(Mathf.Max(0, release - 1), "AnimInputMultiplyStop")
        .Ev(Mathf.Max(0, release - 1), "AnimInputOff")
        .Ev(release, "AnimMoveStop");
    }

    // GoldMimic: the starter. It feigns death, then springs; its main attack
    // is an aimed snapping bite.
    static void MimicKit(Player p, SpriteSheet sh) {
      // The first entry and the special are read before kit.Clear below, so they stay usable as
      // templates for Kit.Attack after the list is emptied.
      List<AttackData> kit = Kit.Attacks(p);
      AttackData melee = kit[0];
      AttackData feign = Kit.Special(p);
      Object voice = Kit.Voice(p);
      // The value from Strike.Mark is held until the closing Strike.Feet call, so the two calls
      // bracket all the attack changes in this method.
      int feet = Strike.Mark(p);
      // AddEffect returns an index, and AnimAttack events refer to effects by that index, so each
      // effect must be added before any clip that fires it.
      int snap = Kit.AddEffect(p, GoldFx.MimicSnap, true, true, 9f, 6f, 0f);
      int spring = Kit.AddEffect(p, GoldFx.MimicSpring, true, true, 10f, 7f, 0f);
      // Frame trace: input and movement stop on 0, feign starts on 1, then on 11 feign ends and a
      // move starts. The spring effect and voice fire on 12, and movement stops on 14.
      ClipBuilder spr = new ClipBuilder(sh, "Feign", "ModGoldMimicPlayDead")
        .Once()
        .Then("Lurk", 2)
        .Then("Spring", 1)
        .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
        .Ev(1, "GoldFeignOn").Ev(11, "GoldFeignOff")
        .EvF(11, "AnimMove", 90f, 0f)
        .Ev(12, "AnimAttack", spring, 0f).EvO(12, "AnimSound", voice, 0f)
        .Ev(14, "AnimMoveStop").Ev(-1, "AnimRun");
      // After this the starter has a single basic attack, the aimed bite.
      kit.Clear();
      AttackData bite = Kit.Attack(melee,
        Kit.Melee(sh, "Snap", "ModGoldMimicSnap", voice, 3, snap, 60f).Build(),
        1.2f, 8f, 22f);
      // Every angle variant reuses the snap effect and voice, and its clip name is "ModGoldMimic"
      // followed by the angle's animation name.
      AimedMelee.Angles(bite, sh, "Snap", a => Kit.Melee(sh, a, "ModGoldMimic" + a, voice, 3, snap, 60f).Build(), 40f);
      kit.Add(bite);
      // The feign clip is built only here, after all its events were chained above.
      Kit.SetSpecial(p, Kit.Attack(feign, spr.Build(), 0f, 0f, 60f, 0f), 5.5f);
      Kit.Order(p, Attacks.eAttackOrderType.AlwaysMove);
      Strike.Feet(p, feet, 7f);
    }

    // GoldWarden: three key swings, the last one also flinging a key; the
    // special shoots a shackle.
    static void WardenKit(Player p, SpriteSheet sh) {
      List<AttackData> kit = Kit.Attacks(p);
      AttackData base1 = kit[0];
      AttackData fling = Kit.Special(p);
      Object voice = Kit.Voice(p);
      int feet = Strike.Mark(p);
      // ky is shared by all three swings. chain serves both the third swing (frame 4) and the
      // shackle special.
      int ky = Kit.AddEffect(p, GoldFx.KeySwing, true, false, 5f, 5f, 0f);
      int chain = Kit.AddEffect(p, GoldFx.KeyShot, false, false, 12f, 14f, 0f);
      // The three combo steps share base1. The second has no voice and plays 1.1 times faster; the
      // third plays 0.9 times as fast and also fires chain.
      AttackData a1 = Kit.Attack(base1,
        Kit.Melee(sh, "Swing", "ModGoldWardenSwing", voice, 3, ky, 40f).Build(),
        0.4f, 12f, 32f);
      AttackData a2 = Kit.Attack(base1,
        Kit.Melee(sh, "Swing", "ModGoldWardenSwing2", null, 3, ky, 50f).Speed(1.1f).Build(),
        0.4f, 12f, 34f);
      AttackData a3 = Kit.Attack(base1,
        Kit.Melee(sh, "Swing", "ModGoldWardenFling", voice, 3, ky, 80f).Speed(0.9f).Ev(4, "AnimAttack", chain, 0f).Build(),
        1.9f, 12f, 60f);
      AttackData shackle = Kit.Attack(fling,
        Kit.Shot(sh, "Shackle", "ModGoldWardenShackle", 3, voice, 0f, chain).Build(),
        0f, 40f, 110f, 0f);
      // The list is left with exactly three entries, in a1, a2, a3 order.
      kit.Clear();
      kit.Add(a1);
      kit.Add(a2);
      kit.Add(a3);
      Kit.SetSpecial(p, shackle, 6f);
      Kit.Order(p, Attacks.eAttackOrderType.MaintainDistance, 0.6f);
      Strike.Feet(p, feet, 14f);
    }

    // GoldRegent: Bolt, Bolt, and a finishing Decree bolt; the special seals.
    static void RegentKit(Player p, SpriteSheet sh) {
      List<AttackData> kit = Kit.Attacks(p);
      AttackData base1 = kit[0];
      AttackData decree = Kit.Special(p);
      Object voice = Kit.Voice(p);
      int feet = Strike.Mark(p);
      int boltFx = Kit.AddEffect(p, GoldFx.Bolt, false, false, 15f, 14.5f, 0f);
      // The seal spawns at the monster's position rather than at the caster, and the special fires
      // it on frame 4.
      int seal = Kit.AddEffect(p, GoldFx.Seal, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.MonsterPosition);
      AttackData b1 = Kit.Attack(base1,
        Kit.Shot(sh, "Bolt", "ModGoldRegentBolt", 3, voice, 0f, boltFx).Build(),
        0.45f, 40f, 110f, 40f);
      // two angled bolt copies
      Kit.AddEffect(p, GoldFx.Bolt, false, false, 15f, 14.5f, -16f);
      Kit.AddEffect(p, GoldFx.Bolt, false, false, 15f, 14.5f, 16f);
      AttackData b2 = Kit.Attack(base1,
        Kit.Shot(sh, "Bolt", "ModGoldRegentBolt2", 3, null, 0f, boltFx).Speed(1.15f).Build(),
        0.45f, 40f, 110f, 40f);
      // the final shot is a finisher that seals
      int boltFatal = Kit.AddEffect(p, FxKit.Finisher(GoldFx.Bolt, "ModGoldBoltDecree",
        1.5f, 1.1f, null, 1f, GoldFx.Seal, 0.8f, null, 18f), false, false, 15f, 14.5f, 0f);
      // The finisher bolt plays at 0.85 speed with a longer first value (1.9 against 0.45).
      AttackData b3 = Kit.Attack(base1,
        Kit.Shot(sh, "Bolt", "ModGoldRegentDecreeBolt", 3, voice, 0f, boltFatal).Speed(0.85f).Build(),
        1.9f, 40f, 105f, 40f);
      // Input and movement stop on frame 0, so the caster holds still until the seal fires.
      AttackData sealed1 = Kit.Attack(decree,
        new ClipBuilder(sh, "Decree", "ModGoldRegentDecree").Once()
          .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
          .Ev(4, "AnimAttack", seal, 0f).EvO(4, "AnimSound", voice, 0f)
          .Ev(-1, "AnimRun")
          .Build(),
        0f, 30f, 140f, 30f);
      kit.Clear();
      kit.Add(b1);
      kit.Add(b2);
      kit.Add(b3);
      Kit.SetSpecial(p, sealed1, 6.5f);
      Kit.Order(p, Attacks.eAttackOrderType.MaintainDistance, 0.6f);
      Strike.Feet(p, feet, 14.5f);
    }

    // GoldWyrm: three mauls, the last one spitting a molten glob; the special
    // breathes three globs in a spread.
    static void WyrmKit(Player p, SpriteSheet sh) {
      List<AttackData> kit = Kit.Attacks(p);
      AttackData strike = kit[0];
      AttackData breath = Kit.Special(p);
      Object voice = Kit.Voice(p);
      int feet = Strike.Mark(p);
      int bite = Kit.AddEffect(p, GoldFx.WyrmMaul, true, true, 24f, 7f, 0f);
      List<int> globs = new List<int>();
      // Three globs are aimed at -18, 0.01 and 18. globs[1], the middle one, is also the glob that
      // the third maul spits.
      foreach (float dir in new[] { -18f, 0.01f, 18f })
        globs.Add(Kit.AddEffect(p, GoldFx.MoltenGlob, false, false, 25f, 1f, dir));
      AttackData a1 = Kit.Attack(strike,
        Kit.Melee(sh, "Maul", "ModGoldWyrmMaul", voice, 3, bite, 50f).Build(),
        0.45f, 14f, 38f);
      AttackData a2 = Kit.Attack(strike,
        Kit.Melee(sh, "Maul", "ModGoldWyrmMaul2", null, 3, bite, 60f).Speed(1.1f).Build(),
        0.45f, 14f, 40f);
      AttackData a3 = Kit.Attack(strike,
        Kit.Melee(sh, "Maul", "ModGoldWyrmSpit", voice, 3, bite, 90f).Speed(0.9f).Ev(4, "AnimAttack", globs[1], 0f).Build(),
        2.1f, 14f, 54f);
      ClipBuilder sp = Cast(sh, "Breath", "ModGoldWyrmBreath", 4);
      // The breath fires all three globs on the release frame, offset by i times 0.05, so 0, 0.05
      // and 0.1.
      for (int i = 0; i < globs.Count; i++) sp.Ev(4, "AnimAttack", globs[i], i * 0.05f);
      sp.EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun");
      kit.Clear();
      kit.Add(a1);
      kit.Add(a2);
      kit.Add(a3);
      Kit.SetSpecial(p, Kit.Attack(breath, sp.Build(), 0f, 30f, 110f, 0f), 7f);
      Kit.Order(p, Attacks.eAttackOrderType.MaintainDistance, 0.6f);
      Strike.Feet(p, feet, 8f);
    }

    // GoldVault: three slams with quakes; the special is a payout.
    static void VaultKit(Player p, SpriteSheet sh) {
      List<AttackData> kit = Kit.Attacks(p);
      AttackData slam = kit[0];
      AttackData payout = Kit.Special(p);
      Object voice = Kit.Voice(p);
      int feet = Strike.Mark(p);
      int hit = Kit.AddEffect(p, GoldFx.VaultSlam, true, true, 15f, 4f, 0f);
      // quake shares the slam's frame 4 in all three slams.
      int quake = Kit.AddEffect(p, GoldFx.Quake, false, false, 17f, 0.01f, 0f);
      ClipBuilder s1 = Kit.Melee(sh, "Slam", "ModGoldVaultSlam", voice, 4, hit, 20f);
      s1.Ev(4, "AnimAttack", quake, 0f);
      AttackData a1 = Kit.Attack(slam, s1.Build(), 0.5f, 14f, 36f);
      // the rumble adds a second, wider quake
      int wideQuake = Kit.AddEffect(p, GoldFx.Quake, false, false, 44f, 0.01f, 0f);
      AttackData a2 = Kit.Attack(slam,
        Kit.Melee(sh, "Slam", "ModGoldVaultSlam2", null, 4, hit, 25f).Speed(1.1f)
          .Ev(4, "AnimAttack", quake, 0f).Build(),
        0.5f, 14f, 38f);
      // The rumble fires quake on frame 4, then wideQuake on frame 5 with a 0.1 offset.
      AttackData a3 = Kit.Attack(slam,
        Kit.Melee(sh, "Slam", "ModGoldVaultRumble", voice, 4, hit, 30f).Speed(0.85f)
          .Ev(4, "AnimAttack", quake, 0f).Ev(5, "AnimAttack", wideQuake, 0.1f).Build(),
        2.4f, 14f, 60f);
      // This clip sends a GoldPayout event instead of AnimAttack, so it uses no effect index.
      AttackData jackpot = Kit.Attack(payout,
        new ClipBuilder(sh, "Payout", "ModGoldVaultPayout").Once()
          .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
          .Ev(4, "GoldPayout").EvO(4, "AnimSound", voice, 0f)
          .Ev(-1, "AnimRun")
          .Build(),
        0f, 0f, 60f, 0f);
      kit.Clear();
      kit.Add(a1);
      kit.Add(a2);
      kit.Add(a3);
      Kit.SetSpecial(p, jackpot, 7.5f);
      Kit.Order(p, Attacks.eAttackOrderType.MaintainDistance, 0.65f);
      Strike.Feet(p, feet, 12f);
    }

    // GoldSovereign: three smites, the judgement adding a second, wider
    // effect; the special makes targets kneel.
    static void SovereignKit(Player p, SpriteSheet sh) {
      List<AttackData> kit = Kit.Attacks(p);
      AttackData smite = kit[0];
      AttackData kneel = Kit.Special(p);
      Object voice = Kit.Voice(p);
      int feet = Strike.Mark(p);
      int bolt = Kit.AddEffect(p, GoldFx.Smite, true, true, 21f, 6f, 0f);
      // dwell follows each smite one frame after the hit frame.
      int dwell = Kit.AddEffect(p, GoldFx.SmiteFx, false, false, 23f, 0.01f, 0f);
      // Kneel spawns at the monster's position and is fired only by the special.
      int kneelHit = Kit.AddEffect(p, GoldFx.Kneel, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.MonsterPosition);
      ClipBuilder h1 = Kit.Melee(sh, "Smite", "ModGoldSovereignSmite", voice, 3, bolt, 40f);
      h1.Ev(3, "AnimAttack", dwell, 0f);
      AttackData a1 = Kit.Attack(smite, h1.Build(), 0.45f, 14f, 36f);
      int dwell2 = Kit.AddEffect(p, GoldFx.SmiteFx, false, false, 46f, 0.01f, 0f);
      AttackData a2 = Kit.Attack(smite,
        Kit.Melee(sh, "Smite", "ModGoldSovereignSmite2", null, 3, bolt, 50f).Speed(1.1f)
          .Ev(3, "AnimAttack", dwell, 0f).Build(),
        0.45f, 14f, 38f);
      // The judgement fires dwell on frame 3 and the wider dwell2 on frame 4, 0.12 later.
      AttackData a3 = Kit.Attack(smite,
        Kit.Melee(sh, "Smite", "ModGoldSovereignJudgement", voice, 3, bolt, 60f).Speed(0.9f)
          .Ev(3, "AnimAttack", dwell, 0f).Ev(4, "AnimAttack", dwell2, 0.12f).Build(),
        2.1f, 14f, 60f);
      AttackData kn = Kit.Attack(kneel,
        new ClipBuilder(sh, "Kneel", "ModGoldSovereignKneel").Once()
          .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
          .Ev(4, "AnimAttack", kneelHit, 0f).EvO(4, "AnimSound", voice, 0f)
          .Ev(-1, "AnimRun")
          .Build(),
        0f, 20f, 130f, 0f);
      kit.Clear();
      kit.Add(a1);
      kit.Add(a2);
      kit.Add(a3);
      Kit.SetSpecial(p, kn, 7f);
      Kit.Order(p, Attacks.eAttackOrderType.MaintainDistance, 0.6f);
      Strike.Feet(p, feet, 10f);
    }

    // GoldTreasurer: quill volleys, the last one with a finishing quill that
    // marks; the special is an audit.
    static void TreasurerKit(Player p, SpriteSheet sh) {
      List<AttackData> kit = Kit.Attacks(p);
      AttackData decree = kit[0];
      AttackData tribute = Kit.Special(p);
      Object voice = Kit.Voice(p);
      int feet = Strike.Mark(p);
      List<int> quills = new List<int>();
      // The three quill angles are -12, 0.01 and 12. The final volley keeps the outer two and
      // swaps the middle one for entryFatal.
      foreach (float dir in new[] { -12f, 0.01f, 12f })
        quills.Add(Kit.AddEffect(p, GoldFx.Quill, false, false, 12f, 21f, dir));
      int mark = Kit.AddEffect(p, GoldFx.Mark, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.MonsterPosition);
      AttackData a1 = Kit.Attack(decree,
        Kit.Shot(sh, "Quills", "ModGoldTreasurerQuills", 3, voice, 0.03f, quills.ToArray()).Build(),
        0.45f, 40f, 110f, 40f);
      List<int> spread = new List<int>();
      foreach (float dir in new[] { -28f, -14f, 0.01f, 14f, 28f })
        spread.Add(Kit.AddEffect(p, GoldFx.Quill, false, false, 12f, 21f, dir));
      AttackData a2 = Kit.Attack(decree,
        Kit.Shot(sh, "Quills", "ModGoldTreasurerQuills2", 3, null, 0.03f, spread.ToArray()).Speed(1.15f).Build(),
        0.45f, 40f, 110f, 40f);
      // the middle quill of the final volley is a finisher that marks
      int entryFatal = Kit.AddEffect(p, FxKit.Finisher(GoldFx.Quill, "ModGoldQuillEntry",
        1.6f, 1.3f, null, 1f, GoldFx.Mark, 0.8f, null, 18f), false, false, 12f, 21f, 0f);
      // This volley is slower, at 0.85 speed, with a 0.04 spacing instead of 0.03.
      AttackData a3 = Kit.Attack(decree,
        Kit.Shot(sh, "Quills", "ModGoldTreasurerEntry", 3, voice, 0.04f, quills[0], entryFatal, quills[2]).Speed(0.85f).Build(),
        2f, 35f, 100f, 40f);
      // The mark fires on frame 5 and the voice one frame later, on 6.
      AttackData review = Kit.Attack(tribute,
        new ClipBuilder(sh, "Audit", "ModGoldTreasurerAudit").Once()
          .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
          .Ev(5, "AnimAttack", mark, 0f).EvO(6, "AnimSound", voice, 0f)
          .Ev(-1, "AnimRun")
          .Build(),
        0f, 20f, 140f, 30f);
      kit.Clear();
      kit.Add(a1);
      kit.Add(a2);
      kit.Add(a3);
      Kit.SetSpecial(p, review, 7.5f);
      Kit.Order(p, Attacks.eAttackOrderType.MaintainDistance, 0.6f);
      Strike.Feet(p, feet, 21f);
    }

    // shared by every form: death at the feet and the gold hit splat.
    static void Gild(GameObject go, Player p) {
      // Both steps act on the player, so the game object argument is unused here.
      Strike.DeathAtFeet(p);
      GodArt.UseHitSplat(p, GoldFx.HitSplat);
    }

    // the Treasurer also caps the damage it takes per hit
    static void Books(GameObject go, Player p) {
      // Gild runs first so the Treasurer keeps the shared death and splat setup.
      Gild(go, p);
      // The cap is written by field name, and only when the object has a Health component.
      Health h = go.GetComponent<Health>();
      if (h != null) R.Set(h, "m_maxDamagePerHit", TreasurerBooks.Cap);
    }

    public static void Register() {
      // The flag is set before any work is done, so a second call returns at once even if the
      // first one threw partway.
      if (s_done) return;
      s_done = true;
      // The effect templates are built before any monster, because the kits and Gild read GoldFx
      // fields.
      GoldFx.Build();
      foreach (MonsterDef m in Monsters) MonsterFactory.Build(m);
      // Links are made only after every form is built, because evolveTo names ids that appear
      // later in the list.
      MonsterFactory.LinkEvolutions(Monsters);
      GoldSecret.TreeIds.Clear();
      // TreeIds holds prefab names, not ids, and only for forms that actually built.
      foreach (MonsterDef m in Monsters)
        if (MonsterFactory.Built.ContainsKey(m.id)) GoldSecret.TreeIds.Add(m.PrefabName);
      // The literal must equal the starter's game object name, since CheckTree compares the two.
      GoldSecret.StarterId = MonsterFactory.Built.ContainsKey(Starter)
        ? "ModGoldMimic" : null;
      Strike.KeepAllScales();
      Plugin.Log.LogInfo("Gilded Secret: " + GoldSecret.TreeIds.Count
        + " monsters, starter " + (GoldSecret.StarterId ?? "MISSING"));
    }

    // Checks the built tree: its shape, evolution costs, final forms, that no
    // god offers one of its monsters as a starter, and that its effects and
    // indicators were built.
    public static void CheckTree(System.Action<string> bad, System.Action<string> note,
        HashSet<Player> reached, List<SpawnItem> statueItems) {
      // An unbuilt starter ends the check at once, because every later step walks outward from it.
      Player starter;
      if (!MonsterFactory.Built.TryGetValue(Starter, out starter) || starter == null) {
        bad("gold secret: starter " + Starter + " was not built");
        return;
      }
      if (GoldSecret.StarterId != starter.gameObject.name)
        bad("gold secret: GoldSecret.StarterId is " + (GoldSecret.StarterId ?? "null"));
      // tiers[0] is the starter. Each pass collects the evolutions of the previous tier, so after
      // two passes there are three tiers: 1, 2 and 4 monsters when the tree is intact.
      var tiers = new List<List<Player>> { new List<Player> { starter } };
      // parent records who first offered each monster, so a second offer is reported instead of
      // counted twice.
      Dictionary<Player, Player> parent = new Dictionary<Player, Player>();
      for (int t = 0; t < 2; t++) {
        List<Player> next = new List<Player>();
        foreach (Player mon in tiers[t]) {
          // A null result counts as no evolutions, so the length check reports it rather than
          // throwing.
          Player[] evos = mon.GetEvolveTo() ?? new Player[0];
          if (evos.Length != 2 || evos[0] == evos[1])
            bad("gold secret: " + mon.gameObject.name + " offers " + evos.Length
              + " evolutions, must be 2 different");
          foreach (Player e in evos) {
            // Null entries are skipped but still count toward evos.Length, so a null slot passes
            // the count check and shows up later as a short tier.
            if (e == null) continue;
            if (parent.ContainsKey(e)) bad("gold secret: " + e.gameObject.name
              + " is offered by two monsters");
            else parent[e] = mon;
            next.Add(e);
          }
        }
        tiers.Add(next);
      }
      // Expected tier sizes and evolve costs line up with the costs set in Monsters.
      int[] count = { 1, 2, 4 };
      float[] costs = { 0f, 2.5f, 4.5f };
      List<string> lineage = new List<string>();
      for (int t = 0; t < 3; t++) {
        if (tiers[t].Count != count[t])
          bad("gold secret: T" + (t + 1) + " has " + tiers[t].Count + ", want " + count[t]);
        foreach (Player p in tiers[t]) {
          // Every monster found is added to the caller's reached set, whatever problems it has.
          reached.Add(p);
          lineage.Add(p.gameObject.name);
          if (!GoldSecret.TreeIds.Contains(p.gameObject.name))
            bad("gold secret: " + p.gameObject.name + " missing from GoldSecret.TreeIds");
          // The starter's cost is not checked. Others may differ by up to 0.01, so a stored 2.5049
          // passes.
          if (t > 0 && Mathf.Abs(R.Get<float>(p, "m_evolveCost") - costs[t]) > 0.01f)
            bad("gold secret: " + p.gameObject.name + " costs " + R.Get<float>(p, "m_evolveCost"));
          if (t == 2) {
            // Final forms may have no evolutions, or a null result.
            Player[] evos = p.GetEvolveTo();
            if (evos != null && evos.Length != 0)
              bad("gold secret: final " + p.gameObject.name + " still evolves");
            // A null statueItems skips this check.
            if (statueItems != null && statueItems.Exists(i => i != null && i.m_object == p.gameObject))
              bad("gold secret: final " + p.gameObject.name + " is in the statue group (it must stay secret)");
          }
        }
      }
      // This count is checked apart from the tiers, so a built monster outside the walked tree
      // still shows up here.
      if (GoldSecret.TreeIds.Count != 7) bad("gold secret: TreeIds has "
          + GoldSecret.TreeIds.Count + " entries, want 7");
      // no god may offer a monster of this family as a starter
      foreach (Deity d in SystemDeity.GetDeities() ?? new List<Deity>()) {
        if (d == null || d.GetStartingMonsters() == null) continue;
        // The check compares game object names with TreeIds, which holds the prefab names gathered
        // in Register.
        foreach (GameObject g in d.GetStartingMonsters())
          if (g != null && GoldSecret.TreeIds.Contains(g.name))
            bad("gold secret: god " + d.GetName() + " lists " + g.name + " as a starter");
      }
      // Each listed template must be non-null after GoldFx.Build.
      foreach (GameObject fxGo in new[] { GoldFx.MimicSnap, GoldFx.KeyShot, GoldFx.Seal,
          GoldFx.MoltenGlob, GoldFx.Payout, GoldFx.Kneel, GoldFx.Jewel, GoldFx.Mark, GoldFx.Interest })
        if (fxGo == null) bad("gold secret: an effect template failed to build");
      // For the bank indicator, the check also requires its third slot.
      if (GoldFx.Coins == null || GoldFx.IndBank == null || GoldFx.IndBank[2] == null
          || GoldFx.IndShackle == null || GoldFx.IndTax == null || GoldFx.IndGilded == null
          || GoldFx.IndDebt == null)
        bad("gold secret: an indicator failed to build");
      // The lineage lists names tier by tier, starter first.
      note("Gilded Secret: " + string.Join(", ", lineage.ToArray()));
    }
  }
}
