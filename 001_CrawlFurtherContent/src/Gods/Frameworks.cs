/*
 * Registers this content's hit effects and unlock challenges, and checks at load that the assets
 * and list orderings it relies on are in place. FrameworkChecks.SelfCheck does not stop at the
 * first problem: it reports each unmet need as a message through the bad callback and carries on.
 * It also installs the god slot editor when none is set. ImpactThemes.Register and
 * SlotChallenges.Register add entries to the shared ImpactFx and Unlocks tables.
 * SlotChallenges.SelfCheck only passes once Register has added all six challenges.
 */
using System;
using CrawlFurther.Content.Ghosts;
using CrawlFurther.Content.Heroes;
using CrawlFurther.Gods;
using CrawlFurther.Heroes;
using CrawlFurther.Monsters;
using CrawlFurther.UI;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods {
  // --- every framework's need, checked at load ------------------------------
  public static class FrameworkChecks {
    /// <summary>
    /// Each failed test becomes one message to bad, so a single call can report several problems at
    /// once.
    /// </summary>
    public static void SelfCheck(Action<string> bad) {
      // slot art: the silver / gold idol clips and their locked frames
      SlotArt.SelfCheck(bad);
      if (SlotArt.Clip("DeitySilverIdol", "Idle") == null ||
          SlotArt.Clip("DeityGoldIdol", "Idle") == null)
        bad("slot art missing: DeitySilverIdol / DeityGoldIdol");
      if (SlotArt.Clip("DeitySilverIdol", "Locked") == null ||
          SlotArt.Clip("DeityGoldIdol", "Locked") == null)
        bad("slot art: idol Locked anims");

      // the challenge register
      UI.UnlockHooks.SelfCheck(bad);
      CustomGod.SelfCheck(bad);
      // This check also sets up state: it fills the god editor only when it is still null, so an
      // editor assigned earlier is kept.
      if (SlotEditors.God == null)
        SlotEditors.God = p => CustomGodEditor.For(p);

      // the counting panes' silver / gold clamp: silver & gold slots LAST
      int hs = SlotCompat.HeroRegular, gs = SlotCompat.GhostRegular;
      // Only the last two origins may have a non-Regular tier, and no Regular origin may sit at
      // index hs or later. With 10 origins, a Silver at index 7 is reported, and so is a Regular
      // at index hs.
      for (int i = 0; i < HeroClasses.All.Count; i++) {
        var t = HeroClasses.All[i].tier;
        if (t != SlotTier.Regular && i < HeroClasses.All.Count - 2)
          bad("origin list: " + t + " slot at " + i + " is not one of the last two");
        if (t == SlotTier.Regular && i >= hs)
          bad("origin list: a normal origin after the silver / gold slots");
      }
      // Same ordering rule for ghost forms, with each form's tier taken from SlotCompat.GhostTier.
      for (int i = 0; i < GhostPack.Forms.Count; i++) {
        var t = SlotCompat.GhostTier(GhostPack.Forms[i]);
        if (t != SlotTier.Regular && i < GhostPack.Forms.Count - 2)
          bad("ghost list: " + t + " slot at " + i + " is not one of the last two");
        if (t == SlotTier.Regular && i >= gs)
          bad("ghost list: a normal form after the silver / gold slots");
      }
      if (SlotArt.Clip("ModSpellPip", "Idle") == null ||
          SlotArt.Clip("ModBothPip", "Idle") == null)
        bad("origin spell / both pips missing");
    }
  }

  // THE FRAMEWORK'S FX TABLES -----------------------------------------------
  public static class ImpactThemes {
    /// <summary>
    /// Each call passes a theme key, the impact effect name, and then the names the theme covers;
    /// every list starts with the key itself. The last four themes cover only their own key.
    /// </summary>
    public static void Register() {
      ImpactFx.AddTheme("Vh", "FxCommonImpactVh",
        "Vh", "Ash", "Candle", "Cinder", "Ember", "Lantern", "Wax", "Wick",
        "Tallow", "Moth", "Soul");
      ImpactFx.AddTheme("Bel", "FxCommonImpactBel",
        "Bel", "Bell", "Brine", "Cannon", "Coral", "Hook", "Peal", "SongNote",
        "Spine", "Splash", "Tentacle", "WaterBolt", "Wave", "Whirlpool", "Anchor", "Tide");
      ImpactFx.AddTheme("Oss", "FxCommonImpactOss",
        "Oss", "Bone", "Halo", "Marrow", "Saint", "Skull", "SpikeRing", "Grave");
      ImpactFx.AddTheme("Syl", "FxCommonImpactSyl",
        "Syl", "EggSac", "Gall", "Maggot", "Poison", "Pollen", "Root", "Seed",
        "Spore", "Thorn", "Briar");
      ImpactFx.AddTheme("Umb", "FxCommonImpactUmb",
        "Umb", "Darkness", "Decoy", "Echo", "Mirror", "Reflect", "Shadow", "Swap");
      ImpactFx.AddTheme("Jinx", "FxCommonImpactJinx",
        "Jinx", "Card", "Coin", "Confetti", "Die", "Dice", "FateMark", "FireRing",
        "Hoop", "JuggleBall", "KnifeRain", "Orb", "Reel", "Tarot", "Wheel", "WildCard");
      ImpactFx.AddTheme("Zhk", "FxCommonImpactZhk", "Zhk");
      ImpactFx.AddTheme("Krn", "FxCommonImpactKrn", "Krn");
      ImpactFx.AddTheme("Ysv", "FxCommonImpactYsv", "Ysv");
      ImpactFx.AddTheme("Wpn", "FxCommonImpactWpn", "Wpn");
    }
  }

  // Two permanent challenges each for the origin, the idol and the ghost pane.
  public static class SlotChallenges {
    /// <summary>
    /// Adds a Silver and a Gold challenge for each of the Hero, God and Ghost lists. Each one ties
    /// a tracked stat name to a target count and the slot it unlocks.
    /// </summary>
    public static void Register() {
      Add("Hero", SlotTier.Silver, "SLAYER",   "Kill 400 monsters as the hero", "HeroKills",   400, "SILVER ORIGIN");
      Add("Hero", SlotTier.Gold,   "CHAMPION", "Win 5 games",                   "HeroWins",       5, "GOLD ORIGIN");
      Add("God",  SlotTier.Silver, "SHEPHERD", "Evolve your monsters 60 times", "Evolutions",    60, "SILVER IDOL");
      Add("God",  SlotTier.Gold,   "PANTHEON", "Evolve 20 different final forms","FinalForms",    20, "GOLD IDOL");
      Add("Ghost",SlotTier.Silver, "HAUNTER",  "Gather 1000 ectoplasm as a ghost","Ectoplasm", 1000, "SILVER GHOST");
      Add("Ghost",SlotTier.Gold,   "USURPER",  "Slay the hero 40 times as a monster","HeroesSlain", 40,"GOLD GHOST");
    }
    static void Add(string list, SlotTier tier, string title, string text,
                    string stat, int target, string slot) {
      // The id comes from Unlocks.IdFor(list, tier), so SelfCheck can find each challenge from the
      // same pair without knowing its title.
      Unlocks.Add(new UnlockDef {
        id = Unlocks.IdFor(list, tier), title = title, text = text,
        stat = stat, target = target, slot = slot, tier = tier,
      });
    }
    /// <summary>
    /// Checks all six list and tier pairs. If Register was never run, it reports six missing
    /// challenges.
    /// </summary>
    public static void SelfCheck(Action<string> bad) {
      foreach (var b in new[] {"Hero", "God", "Ghost"})
        foreach (var t in new[] { SlotTier.Silver, SlotTier.Gold })
          if (Unlocks.Find(Unlocks.IdFor(b, t)) == null)
            bad("Unlocks: no challenge " + Unlocks.IdFor(b, t));
    }
  }
}
