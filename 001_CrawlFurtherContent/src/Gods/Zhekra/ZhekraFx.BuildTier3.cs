/*
 * Builds the tier 3 templates and the larva minion spawners. BuildTier3 reads AcidPool from
 * BuildTier2 and the statuses from Build, so it has to run after both. Two loops create the
 * indexed Bubble and FossilBall families, and their OnSpawn callbacks push a per-iteration value
 * into the components they add. That value is copied into a local declared inside the loop body,
 * because a C# for-loop variable is a single shared variable and a lambda capturing it would see
 * its final value. BuildLarva is public and separate, and takes the minion prefabs from its
 * caller.
 */
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Art;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public static partial class ZhekraFx
    {
        // ---- tier 3 attacks ------------------------------------------

        public static GameObject AcidRain, Pheromone, JellyBead, Droplet, ZipHit, Mist,
            Reap, ScissorHit, ReflexCut, Reach, Clamp, Pit, SandFlick, FlickHit,
            Dirt, Slam, SwarmCloud, Drip, Lance, CarryShadow, Drill, PumpBead, Ram,
            EggDart, ImplantBurst, Gore, BullHit, GlueShell,
            GlueField, Spot, Pinch, StagButt, TossLand, Shove, CrackEmpty,
            CrackBrood;
        public static GameObject LarvaHatch, LarvaEgg, LarvaFree, GrublingSpawner;
        public static GameObject[] Bubble = new GameObject[3], FossilBall = new GameObject[4];

        static void BuildTier3()
        {
            // ---- long runs -----------------------------------------------

            AcidRain = Drop("ModZhkAcidRain", "FxZhkAcidRain", 11, 40, 1.1f, Acid, AcidPool);
            Pheromone = Vis("ModZhkPheromone", "FxZhkPheromone", "Play", 38, 22);
            JellyBead = Vis("ModZhkJellyBead", "FxZhkJelly", "Bead", 2, 2, true, 0.22f);
            // Droplet is the projectile each bubble ring releases. The ring callback below reads
            // this field when a pop spawns, not when the callback is registered.
            Droplet = Dart("ModZhkDroplet", "FxZhkDroplet", "Fly",
                4, 2, 150f, 0.45f, 0.5f, 0.2f, Acid, 0.5f);

            // Bubble darts for 2, 4 and 6 droplets: each pops into a ring
            // that releases that many droplets.
            for (int i = 0; i < 3; i++)
            {
                // i = 0, 1 and 2 give 2, 4 and 6 droplets. The same number becomes the name
                // suffix, giving ModZhkBubble2, ModZhkBubble4 and ModZhkBubble6.
                int drops = 2 + 2 * i;
                var pop = FxKit.Inert("ModZhkBubblePop" + drops, "FxZhkBubblePop", "Play",
                    true, 0f);
                if (pop != null)
                {
                    Strike.ArtAt(pop, "FxZhkBubblePop", 15, 16);
                    FxFactory.OnSpawn[pop] = obj =>
                    {
                        // The callback reuses an existing ZhkRingFx or adds one, then sets the
                        // projectile and count for this pop.
                        var ring = obj.GetComponent<ZhkRingFx>() ?? obj.AddComponent<ZhkRingFx>();
                        ring.projectile = Droplet;
                        ring.count = drops;
                    };
                }
                // The pop is built first because the dart names it both as what it leaves at the
                // end of its 1.8 life and as its contact spawn. If the pop came back null, the
                // dart is still built with a null spawn.
                var dart = Dart("ModZhkBubble" + drops, "FxZhkBubble", "Fly",
                    9, 6, 60f, 1.8f, 1f, 0.3f, Acid, 1f, false);
                if (dart != null)
                {
                    FxFactory.SetEffect(dart, false, 1.8f, 0f, 0f, pop, null, null, null, false);
                    FxFactory.SetContacts(dart, true, pop);
                }
                Bubble[i] = dart;
            }

            // aimed: false keeps this hit out of the AimedMelee.Rotating wrap that the default
            // Body strikes get.
            ZipHit = Body("ModZhkZipHit", 1.2f, 0.3f, 1f, 0.3f, 22f, 22f, aimed: false);

            Mist = FxKit.TimedHit("ModZhkMist", "skydropExplode", "FxZhkSpiracleMist",
                "Play", 1, 7, 0.01f, 0f, Acid, 1f, 0.3f, 1f, null, false);
            Strike.Ground(Mist, "FxZhkSpiracleMist", 9, 11, 16f, 12f);

            Reap = Body("ModZhkReap", 1.2f, 0f, 0.8f, 0.15f, 20f, 20f, Acid, 0.5f);

            ScissorHit = Body("ModZhkScissor", 1.3f, 0f, 0.9f, 0.15f, 12f, 14f);

            ReflexCut = Body("ModZhkReflexCut", 0.8f, 0f, 0.6f, 0.12f, 16f, 16f, aimed: false);

            // ---- zones and fields ----------------------------------------

            Reach = Vis("ModZhkReach", "FxZhkReach", "Loop", 30, 30, true);

            Clamp = Melee("ModZhkClamp", 1.3f, 0.6f, 16f, 12f, Bleed, 0.4f);

            Pit = Vis("ModZhkPit", "FxZhkPit", "Loop", 33, 15, true, 5f);

            SandFlick = Vis("ModZhkSandFlick", "FxZhkSandFlick", "Play", 10, 14);
            FlickHit = Body("ModZhkFlickHit", 0.3f, 0f, 0f, 0.1f, 14f, 14f, aimed: false);

            Dirt = Vis("ModZhkDirt", "FxZhkDirt", "Play", 23, 9);
            Slam = Body("ModZhkSlam", 1.2f, 0f, 1.2f, 0.18f, 22f, 18f);

            // SwarmCloud is built as a slow, long-lived dart (speed 55, life 3) with rotation off.
            // It then gets its own SetDamage call with Mark, a SetContacts call with false and
            // null, and a 14 by 12 collider from Strike.Collider.
            SwarmCloud = Dart("ModZhkSwarmCloud", "FxZhkSwarmCloud", "Loop",
                9, 13, 55f, 3f, 0.5f, 0.1f, Mark, 1f, false);
            if (SwarmCloud != null)
            {
                FxFactory.SetDamage(SwarmCloud, 0.5f, 0.5f, 0.1f, Mark, 1f, -1f, true, null, true);
                FxFactory.SetContacts(SwarmCloud, false, null, false);
                Strike.Collider(SwarmCloud, 14f, 12f, 0f, 6f);
            }
            Drip = Vis("ModZhkDrip", "FxZhkDrip", "Life", 7, 3);
            if (Drip != null)
                FxFactory.OnSpawn[Drip] = i => { if (i.GetComponent<ZhkResinFx>() == null) i.AddComponent<ZhkResinFx>(); };

            // ---- strikes and contacts ------------------------------------

            Lance = Melee("ModZhkLance", 1.2f, 0.8f, 14f, 10f, Daze, 0.3f);
            CarryShadow = Vis("ModZhkCarryShadow", "FxZhkCarry", "Loop", 7, 3, true);

            Drill = Melee("ModZhkDrill", 1.2f, 0.6f, 16f, 14f, Bleed, 0.3f);
            PumpBead = Vis("ModZhkPumpBead", "FxZhkPump", "Bead", 2, 2, true, 0.2f);
            Ram = Melee("ModZhkRam", 1.2f, 1.2f, 14f, 16f);

            EggDart = Dart("ModZhkEggDart", "FxZhkEggDart", "Fly",
                11, 3, 200f, 0.8f, 0.6f, 0.2f, Implant);
            ImplantBurst = Vis("ModZhkImplantBurst", "FxZhkImplantBurst", "Play", 11, 11);

            Gore = Body("ModZhkGore", 1.4f, 0f, 1.8f, 0.18f, 20f, 20f);
            BullHit = Body("ModZhkBullHit", 1.2f, 0f, 1.6f, 0.15f, 20f, 18f);

            // GlueField must exist before GlueShell below, which passes it as the object to leave.
            GlueField = Zone("ModZhkGlueField", "FxZhkGlueField", 16, 7, 28f, 10f,
                Slow, resin: false);
            GlueShell = Drop("ModZhkGlueShell", "FxZhkGlueShell", 12, 43, 1f, Slow,
                GlueField);
            Spot = Vis("ModZhkSpot", "FxZhkSpot", "Loop", 6, 12, true, 0.6f);
            Pinch = Body("ModZhkPinch", 1.4f, 0f, 0.9f, 0.12f, 10f, 12f);

            StagButt = Melee("ModZhkStagButt", 0.6f, 0.8f, 12f, 10f);

            // TossLand passes null where the other timed hits in this file pass a status.
            TossLand = FxKit.TimedHit("ModZhkTossLand", "skydropExplode", "FxZhkTossLand",
                "Play", 0, 2, 0.6f, 0.4f, null, 1f, 0f, 1f, null, false);
            Strike.Ground(TossLand, "FxZhkTossLand", 24, 12, 18f, 10f);
            Shove = Body("ModZhkShove", 1.3f, 0f, 1.8f, 0.15f, 20f, 18f);

            CrackEmpty = FxKit.TimedHit("ModZhkCrackEmpty", "skydropExplode",
                "FxZhkFossilCrack", "Play", 0, 3, 0.5f, 0.4f, Root, 1f, 0f, 1f, null, false);
            Strike.Ground(CrackEmpty, "FxZhkFossilCrack", 17, 18, 24f, 14f);
            // CrackEmpty and CrackBrood share one sheet and grid position. CrackEmpty is a timed
            // hit with Root, while CrackBrood is only a visual.
            CrackBrood = Vis("ModZhkCrackBrood", "FxZhkFossilCrack", "Play", 17, 18);

            // Each fossil ball arms its own brood row when spawned.
            for (int i = 0; i < 4; i++)
            {
                int brood = i;
                // Ball i arms brood row i, so FossilBall[2] calls Arm(2). All four slots are
                // filled, and a slot holds null only if Dart returned null.
                var bolt = Dart("ModZhkFossilBall" + i, "FxZhkFossilBall", "Fly" + i,
                    16, 16, 150f, 1.2f, 1f, 0.8f, null, 1f, false);
                if (bolt != null)
                    FxFactory.OnSpawn[bolt] = obj =>
                        (obj.GetComponent<ZhkFossilFx>() ?? obj.AddComponent<ZhkFossilFx>()).Arm(brood);
                FossilBall[i] = bolt;
            }
        }

        /// <summary>
        /// Builds the larva and grubling minion spawners.
        /// </summary>
        public static void BuildLarva(GameObject larva, GameObject grubling)
        {
            // Each group is skipped when its prefab is null, which leaves those spawner fields
            // unchanged.
            if (larva != null)
            {
                // LarvaHatch and LarvaEgg share the FxZhkEgg sheet with different animations,
                // while LarvaFree passes no sheet or animation.
                LarvaHatch = FxKit.MinionSpawner("ModZhkLarvaHatch", larva, "FxZhkEgg", "Hatch", 0.5f);
                LarvaEgg = FxKit.MinionSpawner("ModZhkLarvaEgg", larva, "FxZhkEgg", "Life", 0.5f);
                LarvaFree = FxKit.MinionSpawner("ModZhkLarvaFree", larva, null, null, 0.3f);
            }
            if (grubling != null)
                GrublingSpawner = FxKit.MinionSpawner("ModZhkGrublingSpawner",
                    grubling, null, null, 0.05f);
        }
    }
}
