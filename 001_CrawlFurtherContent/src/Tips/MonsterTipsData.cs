/*
 * Fills a set of static lookup tables once, in the static constructor, and answers queries from
 * them afterwards. Tips maps a monster key to its tip record. Alias sends a variant key to a key
 * that has its own record. Group gives the family of each of the mod's monsters, and Vault with
 * VaultOrder holds lore entries in the order they were first added. The constructor loads the base
 * game's records and aliases first, then AddGenerated loads the mod's records and lore, with every
 * write going through four small helpers that replace by key. TryGet is the read side: it follows
 * at most one alias step and then looks in Tips.
 */
using System.Collections.Generic;
using CrawlFurther.UI;

namespace CrawlFurther.Content.Tips
{
    // The bestiary, in C#.
    //
    // Keys name a monster's model: "EnemyGnome", "BossHydra/TrapA",
    // "ModBlobGel". Several records can share a key.
    //
    // Passive lines separate their lines with \n.
    //
    // Gaps stay a gap. A monster the bestiary doesn't know shows nothing, so
    // there is no fallback key here.
    public static class MonsterTipsData
    {
        /// <summary>
        /// The main table, from model key to tip record. In this code it is written only by T,
        /// which G also calls. Static field initializers run in textual order before the static
        /// constructor body, so this table and the others already exist when the constructor's
        /// first T call writes to them. The default string comparer is ordinal and case-sensitive,
        /// so a lookup of "enemygnome" does not find the "EnemyGnome" record.
        /// </summary>
        public static readonly Dictionary<string, MonsterTip> Tips = new Dictionary<string, MonsterTip>();

        // A key that shows another monster's tip. Never chained.
        public static readonly Dictionary<string, string> Alias = new Dictionary<string, string>();

        /// <summary>
        /// Marker passed as the special or passive text of records that have nothing there. It
        /// holds the same characters as the plain "none" literals in the base-game records, so both
        /// spellings store the same value. Longer texts such as "none, aim with movement" are
        /// different strings and do not compare equal to it.
        /// </summary>
        private const string None = "none";

        // The family each of the mod's own monsters belongs to.
        public static readonly Dictionary<string, string> Group = new Dictionary<string, string>();

        // Lore entries: key to name and description line, in the order first added.
        public static readonly Dictionary<string, KeyValuePair<string, string>> Vault = new Dictionary<string, KeyValuePair<string, string>>();
        /// <summary>
        /// Holds Vault's keys in first-insertion order. Dictionary makes no promise about the order
        /// it enumerates in, so listing lore entries in a fixed order needs this separate list. V
        /// appends a key only when the key is new to Vault, so while V is the only writer each key
        /// appears here exactly once.
        /// </summary>
        public static readonly List<string> VaultOrder = new List<string>();

        /// <summary>
        /// Stores one tip record under key. passive defaults to null, so a call that gives only
        /// attack and special stores a null passive. Every base-game record and every boss-part
        /// record in the static constructor relies on that default.
        /// </summary>
        private static void T(string key, string name, string attack, string special, string passive = null)
        {
            // Writes by indexer rather than Add. A second T call with the same key replaces the
            // first record instead of throwing ArgumentException. Inside the static constructor
            // that exception would surface as a TypeInitializationException and leave the class
            // unusable, so with the indexer the last call for a key simply wins.
            Tips[key] = new MonsterTip(name, attack, special, passive);
        }

        /// <summary>
        /// Points key at sameAs without checking that sameAs has a record in Tips or that it is not
        /// itself an alias. TryGet follows only one step, so sameAs must name a key with its own
        /// record. A target that is missing, or that is only another alias, makes TryGet return
        /// false for key.
        /// </summary>
        private static void A(string key, string sameAs)
        {
            // Replaces on a repeated key, so the last A call for a key decides where it points.
            Alias[key] = sameAs;
        }

        /// <summary>
        /// Adds a record for one of the mod's own monsters and files it under a family name. Unlike
        /// T, passive has no default here, so every G call states its passive, including an
        /// explicit null.
        /// </summary>
        private static void G(string group, string key, string name, string attack, string special, string passive)
        {
            // Goes through T, so mod records land in the same Tips table as base-game records and
            // TryGet finds them in exactly the same way.
            T(key, name, attack, special, passive);
            // Group is written only here, so in this code a key has a family only if it was loaded
            // through G. Base-game keys and alias keys have none. If G is given the same key
            // twice, the key ends up in the family of the later call.
            Group[key] = group;
        }

        /// <summary>
        /// Adds or updates a lore entry. The name and the description line are stored together as
        /// one KeyValuePair, with the name as Key and the line as Value. The entry is kept apart
        /// from Tips, so a lore name is never read from the tip record.
        /// </summary>
        private static void V(string key, string name, string line)
        {
            // This check has to run before the write on the next line. After that write the key
            // would always be present, and nothing would ever be appended. Re-adding a key
            // therefore keeps its first position: a second V("ModSpinewalker", ...) would replace
            // the text but leave that key first in VaultOrder.
            if (!Vault.ContainsKey(key)) VaultOrder.Add(key);
            // Indexer assignment replaces the pair for an existing key instead of throwing, so a
            // repeated V call updates the text without touching VaultOrder.
            Vault[key] = new KeyValuePair<string, string>(name, line);
        }

        /// <summary>
        /// Runs once, before the first use of any static member of the class, and loads every
        /// table. Because all writes replace by key, call order matters only when a key repeats,
        /// and then the later call wins. A base-game key repeated inside AddGenerated would
        /// therefore take the mod's text. A calls do not depend on order, since A never checks its
        /// target when it runs.
        /// </summary>
        static MonsterTipsData()
        {
            // The base game.
            T("EnemyGnome",                        "Gnome",                   "Lunge in and stab up close",            "Drop a bear trap that snaps shut on the hero");
            // Each base-game record is key, display name, attack text and special text. None of
            // the calls in this block pass a passive, so every one of them stores T's null
            // default.
            T("EnemyGoblin",                       "Goblin",                  "Throw a fast dagger",                   "Toss a bomb that explodes and stuns");
            // The two shaman keys share the attack text but keep separate records, because their
            // names and specials differ. An alias shares the whole record, so it would have shown
            // the other shaman's name and special.
            T("EnemyForestShaman_Shield",          "Shield Shaman",           "Blow a fast dart",                      "Drop a spiked shield that knocks the hero back");
            T("EnemyForestShaman_Turret",          "Totem Shaman",            "Blow a fast dart",                      "Plant a totem turret that lasts a while");
            // Display text may contain punctuation such as a hyphen or a comma. Only the key is
            // matched on lookup. Name and texts are stored exactly as written.
            T("EnemyOrc",                          "Orc",                     "Two-hit sword combo",                   "Dodge roll, invulnerable while rolling");
            T("EnemyTroll",                        "Troll",                   "Heave a boulder that shakes the ground","Ground pound that leaves the hero dizzy");
            T("EnemySmallDragon",                  "Dragon",                  "Spit a fireball",                       "Breathe a long stream of fire");
            T("EnemyCapraDemon",                   "Capra Demon",             "Fast claw combo, the last hit slams down","Long charge along the dotted line, stuns");
            T("EnemyGiantRat_Fireball",            "Giant Rat",               "Leaping bite",                          "Spit a fireball that rolls along the floor");
            T("EnemyRatman",                       "Ratman",                  "Claw swipe",                            "Slash, then throw a fast blade");
            // The display name does not have to follow the key's wording. Records are told apart
            // only by key, so the name is free text.
            T("EnemySatyrWarrior",                 "Satyr Archer",            "Hold to aim, release a very fast arrow","Invulnerable dash");
            T("EnemyWildShaman",                   "Wild Shaman",             "Throw a small rolling fireball",        "Throw a rat ball that hatches a tiny rat");
            T("EnemyMinotaur",                     "Minotaur",                "Heavy axe swing",                       "Charge along the dotted line, stuns on hit");
            // The two spider variants repeat the same attack text and still need their own
            // records, because their names and specials differ. Their challenge keys further down
            // are aliases to exactly these two keys.
            T("EnemyGiantSpider_Standard",         "Giant Spider",            "Quick bite",                            "Run and lay a web trail that roots the hero");
            T("EnemyGiantSpider_SpitWebs",         "Web Spitter",             "Quick bite",                            "Spit five web balls that root the hero");
            T("EnemyScorpion",                     "Scorpion",                "Fast lunging pincer",                   "Spit goo that sticks the hero to the floor");
            T("EnemyDemonSnake",                   "Demon Snake",             "Spit two bouncing fireballs",           "One big bouncing fireball that stuns");
            T("EnemyDemonMouth",                   "Demon Mouth",             "Slide forward biting, leaves poison goo","Spit an egg that hatches a little mouth");
            T("EnemyDemonLord",                    "Demon Lord",              "Fly up and crash down in a stunning shockwave","Charge and grab the hero for big damage");
            T("EnemyDemonQueen",                   "Demon Queen",             "Rapid fireballs",                       "Throw three bombs that land in a line");
            // The three tadpole variants share a name pattern but no whole record: the first two
            // share only the attack, and the giant has a different attack too. So none of them can
            // be an alias of another.
            T("EnemyStingerTadpole_Standard",      "Stinger Tadpole",         "Fire a slow spear",                     "Dive under and dash, invulnerable");
            T("EnemyStingerTadpole_GroundSpears",  "Spear Tadpole",           "Fire a slow spear",                     "Dive dash that leaves spike holes behind");
            T("EnemyStingerTadpole_Giant",         "Giant Tadpole",           "Lash out with its tongue",              "Dive dash that leaves a line of spikes");
            T("EnemyMindflayer_Teleport",          "Mindflayer",              "Tentacle lash",                         "Teleport, hurting what is at both ends");
            T("EnemyOctopusHead",                  "Octopus Head",            "Heavy tentacle lash",                   "Send a tentacle line along the floor, stuns");
            T("EnemyBirdAbomination",              "Bird Abomination",        "Slam down, shockwaves stun and spread", "Charge and grab the hero");
            // Blobfish and Giant Blobfish are separate keys with separate records. Only
            // EnemyBlobfishChallenge is later aliased to EnemyBlobfish, so the giant's record is
            // reached only by its own key.
            T("EnemyBlobfish",                     "Blobfish",                "Chomp that stuns",                      "Slide forward leaving a trail of harmful slime");
            T("EnemyFishWizard",                   "Fish Wizard",             "Cast a fireball",                       "Place a turret that shoots bubbles for a while");
            T("EnemyGiantBlobfish",                "Giant Blobfish",          "Huge chomp that stuns",                 "Invulnerable dodge roll");
            T("EnemyTentacleGlutton",              "Tentacle Glutton",        "Dash through the hero biting, leaves ink","Big bite that stuns");
            T("EnemyTinyFish",                     "Tiny Fish",               "Blow a bouncing bubble",                "Invulnerable slide that leaves poison goo");
            // The flying-eye variants all share the special "Invulnerable dash" but differ in name
            // or attack, so each needs its own record. The exact repeated text has no special
            // meaning to the code.
            T("EnemyFlyingEye_Dodge",              "Flying Eye",              "Cry a tear shot",                       "Invulnerable dash");
            T("EnemyEyeBaby",                      "Eye Baby",                "Cry a tear shot",                       "Dash, leaving a rune that heals monsters");
            T("EnemyFlyingEye_Rapidfire",          "Rapid-fire Eye",          "Fire a long stream of small tears",     "Invulnerable dash");
            T("EnemyFlyingEye_Red",                "Red Eye",                 "Fire a laser beam, turn slowly to sweep it","Invulnerable dash");
            T("EnemyFlyingEyeBomber",              "Bomber Eye",              "Shoot an eyeball that explodes",        "Invulnerable dash");
            T("EnemyBeholder",                     "Beholder",                "Hold a long eye beam that pushes the hero back","Dash bite that stuns");
            T("EnemyEyelessBeast",                 "Eyeless Beast",           "Your floating eye fires a burst of bolts","Long invulnerable dodge");
            T("EnemyGargoyle",                     "Gargoyle",                "Throw a stone bolt",                    "Turn to stone: invulnerable, blocks hits");
            T("EnemyForestSprite",                 "Forest Sprite",           "Hop back, leaving a puddle that slows", "Suck the hero in toward you");
            // Ghost Girl and Dark Ghost Girl differ in both attack and special, so the dark
            // variant is a full record of its own rather than an alias.
            T("EnemyGhostGirl",                    "Ghost Girl",              "Fling your floating flame, steer with move","Place a rune that heals monsters in it");
            T("EnemyGhostGirl_Dark",               "Dark Ghost Girl",         "Fling your dark flame, steer with move","Fire a zap that chains forward three times");
            T("EnemyWitch",                        "Witch",                   "Bouncing magic zap",                    "Zap that turns the hero into a frog");
            T("EnemyFacelessShaman",               "Faceless Shaman",         "Bouncing orb that bursts on the floor", "Teleport, invulnerable");
            T("EnemyPrincess",                     "Princess",                "Hold to aim, release a fast zap",       "Place a rune that doubles monster damage");
            T("EnemyPriestess",                    "Priestess",               "Cast a big bouncing rune that stuns",   "Teleport, invulnerable");
            T("EnemyGhoul",                        "Ghoul",                   "Spit goo that leaves slowing puddles",  "Raise a zombie from the ground");
            T("EnemyMushroom",                     "Mushroom",                "Burrow (unhittable), leaving poison goo","Launch a spore that grows a little mushroom");
            // The two slime monks differ in name, attack and special, so each has a full record
            // under its own suffixed key.
            T("EnemySlimeMonk_Mushroom",           "Mushroom Monk",           "Spread a pool of poison slime",         "Throw a heavy rune");
            T("EnemySlimeMonk_Ice",                "Ice Monk",                "Speed burst, leaving a trail of ice spikes","Throw an ice rune");
            T("EnemySkeleton",                     "Skeleton",                "Sword swipe",                           "Throw a bouncing bone");
            // The two skeleton-archer variants share the attack text word for word but have
            // different names and specials, so they are stored as two records.
            T("EnemySkeletonArcher_Shockwave",     "Skeleton Archer",         "Hold to aim, release a fast arrow",     "Stomp a big shockwave that knocks back");
            T("EnemySkeletonArcher_Flame",         "Flame Archer",            "Hold to aim, release a fast arrow",     "Fire two flaming arrows that stun");
            T("EnemySkeletonPirate",               "Skeleton Pirate",         "Lunging cutlass slash",                 "Raise a guard that blocks hits for a moment");
            T("EnemySkeletonMage",                 "Skeleton Mage",           "Rapid magic bolts",                     "Spread a ring of harmful slime");
            T("EnemySkeletonPope",                 "Skeleton Pope",           "Fire a homing orb",                     "Homing orb plus a burst of poison smoke");
            T("EnemySkeletonGiantShield",          "Giant Shield Skeleton",   "Heavy sword strike that stuns",         "Block with the shield, then throw the sword");
            T("EnemyDarkServant",                  "Dark Servant",            "Claw swipe",                            "Hop back and throw a dark bolt");
            T("EnemyDarkHaunt",                    "Dark Haunt",              "Strafe and fire three bolts",           "Fast invulnerable dash");
            T("EnemyDarkExecutioner_Boomerang",    "Dark Executioner",        "Huge axe strike that stuns",            "Throw the axe, it comes back like a boomerang");
            T("EnemyDarkGuardian",                 "Dark Guardian",           "Three-hit combo ending in a shockwave", "Giant hands burst up from the floor");
            T("EnemyIRSman",                       "Taxman",                  "Throw paperwork that stuns the hero",   "Fire a long red-tape beam");
            T("EnemyGaben",                        "Gaben",                   "Rising uppercut that launches the hero","Transform: stunning blast, then knife combo");
            T("EnemyMimic",                        "Mimic",                   "Scatter gold coins as bait",            "Huge bite that stuns");
            // Strong Gnome has exactly the Goblin's attack and special text but is stored under
            // its own key. Its display name differs, and an alias to EnemyGoblin would have shown
            // the name "Goblin".
            T("EnemyStrongGnome",                  "Strong Gnome",            "Throw a fast dagger",                   "Toss a bomb that explodes and stuns");
            T("EnemyMiniWilderbeast",              "Mini Wildebeest",         "Claw swipe",                            "Hop back and throw a bolt");

            // Small support monsters. "none" says there is genuinely nothing.
            T("EnemyFodderMushroom",               "Little Mushroom",         "Burrow (unhittable), leaving poison goo","none");
            // In the support monsters, as in the block's first record, the special is the literal
            // "none" and the passive is left out, so each still gets T's null passive.
            T("EnemyTinyRatFodder",                "Tiny Rat",                "Leaping bite",                          "none");
            T("EnemyFodderDemonMouth",             "Little Mouth",            "Slide forward biting, leaves poison goo","none");
            T("EnemyFodderZombie",                 "Zombie",                  "Slow claw swipe",                       "none");
            // One attack text can describe two moves, joined by a comma and "or". The text is
            // stored as given and nothing here splits it.
            T("EnemyFodderEyeBaby",                "Little Eye",              "Tear shot, or a dash that leaves a healing rune","none");
            // Both slime sizes keep their own record because the names differ. The eight coloured
            // slime keys and the three tutorial slime keys below are aliases to one of these two.
            T("EnemySlimeMedium",                  "Slime",                   "Spit three small slime blobs",          "none");
            T("EnemySlimeLarge",                   "Big Slime",               "Spit three small slime blobs",          "none");
            // Same display name and attack as EnemySkeletonPope, but the special is "none". So it
            // is a separate record rather than an alias, which would have shown the homing-orb
            // special.
            T("EnemyTutorialSkeletonPope",         "Skeleton Pope",           "Fire a homing orb",                     "none");

            // Monsters with no special at all.
            T("EnemyHydraHeadA",                   "Fire Head",               "Aim and breathe a stream of fire",      "none");
            // The hydra heads as plain monsters. The BossHydra/Trap keys below carry their own
            // records, and the fire head's attack text is not the same in both places ("a stream"
            // against "a long stream").
            T("EnemyHydraHeadB",                   "Frost Head",              "Spit frost globs that linger on the floor","none");
            T("EnemyHydraHeadC",                   "Goo Head",                "Spit goo that leaves burning puddles",  "none");
            T("EnemyCageDemon",                    "Cage Demon",              "A short swing (unused monster, no damage)","none");
            T("EnemyHunchback",                    "Hunchback",               "A short swing (unused monster, no damage)","none");
            // Ends the block of monsters with "none" as their special. As with the other base
            // records, the passive is left to T's null default.
            T("EnemyTentacleBoss_Bomber",          "Kourok Bomber",           "Swell up and burst in a stunning blast","none");

            // An alias key gets no name or text of its own. Looking up EnemyBlobfishChallenge
            // returns the EnemyBlobfish record itself, display name included. Every target in this
            // block is a key that T gave its own record above, which TryGet's single-step rule
            // requires.
            A("EnemyBlobfishChallenge",            "EnemyBlobfish");
            A("EnemyGiantSpider_StandardChallenge","EnemyGiantSpider_Standard");
            A("EnemyGiantSpider_SpitWebsChallenge","EnemyGiantSpider_SpitWebs");
            // A tutorial key that shares the full record of the regular monster, special included.
            // Contrast EnemyTutorialSkeletonPope, which needed different text and so got its own
            // record.
            A("EnemyTutorialBirdAbomination",      "EnemyBirdAbomination");
            A("EnemyTutorialDarkHaunt",            "EnemyDarkHaunt");
            // Three tutorial slime keys all point at the same medium-slime record, so each of them
            // is shown with the name "Slime".
            A("EnemyTutorialGreenSlime",           "EnemySlimeMedium");
            A("EnemyTutorialGreenSlimeFinal",      "EnemySlimeMedium");
            A("EnemyTutorialGreenSlimeRound2",     "EnemySlimeMedium");
            // Builds eight alias keys by string concatenation. For "2Red" the two calls register
            // "EnemySlime2RedMedium" and "EnemySlime2RedLarge", which point at the medium and
            // large base records. The built text must match the looked-up key character for
            // character, since comparison is ordinal and case-sensitive.
            foreach (string colour in new[] { "1Blue", "2Red", "3Green", "4Yellow" })
            {
                // Each colour's medium key points straight at EnemySlimeMedium, a key with its own
                // record, so TryGet resolves it in its single alias step.
                A("EnemySlime" + colour + "Medium", "EnemySlimeMedium");
                // The large counterpart points at EnemySlimeLarge, so a large coloured slime shows
                // "Big Slime" rather than "Slime".
                A("EnemySlime" + colour + "Large",  "EnemySlimeLarge");
            }

            // BurriedStatue is the game's own spelling.
            T("BossHydra/TrapA",                    "Ghidraak - Fire Head",    "Aim and breathe a long stream of fire","none, aim with movement");
            // These keys contain a slash. The dictionary treats each one as a single whole string
            // and nothing here splits it, so only the full "BossHydra/TrapB" text finds this
            // record. The special is the longer "none, aim with movement" text, not the None
            // marker.
            T("BossHydra/TrapB",                    "Ghidraak - Frost Head",   "Spit frost globs that linger on the floor","none, aim with movement");
            T("BossHydra/TrapC",                    "Ghidraak - Goo Head",     "Spit goo that leaves burning puddles",  "none, aim with movement");
            // Kourok's parts use the same slash-keyed form. They are unrelated to
            // EnemyTentacleBoss_Bomber, which is an ordinary key with its own record above.
            T("BossTentacleBlob/TentacleL",         "Kourok - Left Tentacle",  "Lob a bubble that traps the hero",      "none, aim with movement");
            T("BossTentacleBlob/TentacleR",         "Kourok - Right Tentacle", "Throw slime bombs that leave harmful goo","none, aim with movement");
            T("BossTentacleBlob/Eye",               "Kourok - Eye",            "Fire a sweeping eye beam",              "none, aim with movement");
            // The Tezekcal parts are registered out of numeric order: P1, P2, P4, P5, P8, P3, P7,
            // P6, P9. This has no effect on lookup, which is by exact key. The head's special is
            // its own text, "none, wait for the head to recharge", unlike the other parts.
            T("BossBurriedStatue_P1",               "Tezekcal - Head",         "Steer the crosshair, drop a heavy bomb","none, wait for the head to recharge");
            T("BossBurriedStatue_P2",               "Tezekcal - Left Arm",     "Stab the floor, stuns on hit",          "none, aim with movement");
            T("BossBurriedStatue_P4",               "Tezekcal - Right Arm",    "Slap the floor, stuns on hit",          "none, aim with movement");
            T("BossBurriedStatue_P5",               "Tezekcal - Left Leg",     "Stomp the floor, stuns on hit",         "none, aim with movement");
            T("BossBurriedStatue_P8",               "Tezekcal - Right Leg",    "Stomp the floor, stuns on hit",         "none, aim with movement");
            // The high and low hands share the attack and special text word for word and differ
            // only in key and name. Each still needs its own record.
            T("BossBurriedStatue_P3",               "Tezekcal - High Hand",    "Fire a beam of magic from the hand",    "none, aim with movement");
            T("BossBurriedStatue_P7",               "Tezekcal - Low Hand",     "Fire a beam of magic from the hand",    "none, aim with movement");
            T("BossBurriedStatue_P6",               "Tezekcal - Orb Spout",    "Roll an orb that leaves a barrier behind","none, aim with movement");
            T("BossBurriedStatue_P9",               "Tezekcal - Spitter",      "Shoot short-range bolts",               "none, aim with movement");
            // Registers five keys, BossBurriedStatue_SummonedArm1 up to
            // BossBurriedStatue_SummonedArm5, because n runs from 1 to 5 inclusive. All five
            // records hold identical text.
            for (int n = 1; n <= 5; n++)
            {
                // Passes None explicitly as the special. The passive still comes from T's null
                // default.
                T("BossBurriedStatue_SummonedArm" + n, "Tezekcal - Summoned Arm", "Fire one bolt, then you are let go", None);
            }

            // The mod's own monsters.
            AddGenerated();
        }

        /// <summary>
        /// Resolves a key in two steps. First, if the key is in Alias it is replaced by its target.
        /// Then the result is looked up in Tips. For example, "EnemySlime3GreenLarge" becomes
        /// "EnemySlimeLarge" and returns the "Big Slime" record. "EnemyGnome" has no alias and is
        /// found directly. A key in neither table returns false.
        /// </summary>
        public static bool TryGet(string key, out MonsterTip tip)
        {
            // Declared without a value. TryGetValue's out parameter assigns it before it is read.
            string same;
            // Follows one alias step at most: the new key is not checked against Alias again. The
            // null check comes first because Dictionary.TryGetValue throws ArgumentNullException
            // for a null key. A null key therefore skips both lookups and falls through to the
            // false return.
            if (key != null && Alias.TryGetValue(key, out same)) key = same;
            // A hit returns the stored record for the resolved key. If an alias led to a key with
            // no record, the original key is not tried in Tips, so the lookup fails.
            if (key != null && Tips.TryGetValue(key, out tip)) return true;
            // An out parameter must be assigned on every path, so a miss sets default(MonsterTip).
            // The false return is what callers must test, since there is no fallback key.
            tip = default(MonsterTip);
            return false;
        }

        /// <summary>
        /// Loads the mod's records and lore entries. The static constructor calls it last, after
        /// the base game and its aliases, so on any clash these calls win. Every key given here
        /// starts with "Mod", so none of them coincide with the Enemy and Boss keys above.
        /// </summary>
        private static void AddGenerated()
        {
            // Belmora.
            G("belmora", "ModAbyssKraken",        "Abyss Kraken",        "Two arm slams, then arms crash ahead and aside",     "Arms burst under the hero and from brine; they root",  "With three arms up, your head is open\nYou heal in brine");
            // Belmora records. Each passive holds two display lines joined by \n, and every record
            // in this family ends with the same second line. Splitting the Abyss Kraken passive on
            // \n gives "With three arms up, your head is open" and "You heal in brine". The first
            // argument, "belmora", is the value Group stores for each key.
            G("belmora", "ModAnemoneBoxer",       "Anemone Boxer",       "One-two twice, then a flurry that ends in a sting",  "Hop in with poison jabs",                              "After every punch you hop back out of reach\nYou heal in brine");
            G("belmora", "ModAnemoneColossus",    "Anemone Colossus",    "Two pincer hammers, then one that plants a bud",     "Flick two anemone buds by the hero: they sting",       "In brine your garden opens and stings all round\nYou heal in brine");
            // The text may say "melee" or give a range. It is display text only; nothing in this
            // class reads ranges from it.
            G("belmora", "ModBarnacleCrab",       "Barnacle Crab",       "Heavy claw pinch, melee",                            "Shell up and gain a plate",                            "You scuttle sideways faster: circle in\nYou heal in brine");
            G("belmora", "ModBellDiver",          "Bell Diver",          "Two anchor slams, then a drop that pools brine",     "Chain hook: reels the hero in on a hit",               "A missed hook anchors: you haul yourself to it\nYou heal in brine");
            G("belmora", "ModBellHermit",         "Bell Hermit",         "Two claw crushes, then a crush that rings a peal",   "Bell down: take far less damage, hits ring out",       "Brine fills your bell; Bell Down pours it out\nYou heal in brine");
            G("belmora", "ModBellUrchin",         "Bell Urchin",         "Curl up and roll at the hero; may bleed",            "Fire a ring of spines all round you",                  "In brine your tube feet grip: no knockback\nYou heal in brine");
            G("belmora", "ModBelltowerHermit",    "Belltower Hermit",    "Two claw snaps, then two peals roll out ahead",      "Five peals march out to the hero; may stun",           "A peal in brine rings through it: stuns all in it\nYou heal in brine");
            G("belmora", "ModBrineLamprey",       "Brine Lamprey",       "Two rasps, then a dart whose second bite bleeds",    "Lunge along the floor",                                "A lunge that lands latches on, then rasps again\nYou heal in brine");
            G("belmora", "ModBroodUrchin",        "Brood Urchin",        "Two sprays of spines, then one bursting all round",  "Lob eggs that burst when the tide comes",              "When the tide comes in, every egg bursts in spines\nYou heal in brine");
            G("belmora", "ModCrownOfThorns",      "Crown of Thorns",     "Lash an arm down ahead; may bleed",                  "Fling a thorn per arm left; they stick and bleed",     "Broken-off arms crawl to brine and regrow\nYou heal in brine");
            // The display name here starts with an article and the key does not. The two are
            // independent, and only the key takes part in lookups.
            G("belmora", "ModDrownedBell",        "The Drowned Bell",    "Toll: a heavy ring just ahead; may stun",            "Cast the Bell at the hero; it lands in brine",         "Bell off: faster, but hits hurt more\nYou heal in brine");
            G("belmora", "ModDrownedCaptain",     "Drowned Captain",     "Two gaff slashes, then a lunge that ends in a boot", "Grapple Swing: swing across (can't be hit), boot",     "A hero you haul or kick into brine is held under\nYou heal in brine");
            // A record may describe a state in its passive ("Full pouch") that appears in neither
            // attack nor special. The three texts are stored separately and never checked against
            // each other.
            G("belmora", "ModGulperEel",          "Gulper Eel",          "Two scoops, then a lunge that spills brine",         "Unhinge, then swallow the hero whole and spit him",    "Full pouch: slow and vulnerable\nYou heal in brine");
            G("belmora", "ModJellySiren",         "Jelly Siren",         "Two long lashes, then three tentacles in a fan",     "Jet Pulse: circle the hero; the trail grows long",     "Your long tentacles trail behind: they sting\nYou heal in brine");
            G("belmora", "ModLurefish",           "Lurefish",            "Snap forward and bite, short range",                 "Cast your lure: tug the hero in, then bite",           "Hold back: a brighter lure tugs from further away\nYou heal in brine");
            G("belmora", "ModReefChampion",       "Reef Champion",       "Two uppercuts, then a rush ending in a dizzy one",   "Haymaker: wind up, one punch that knocks far back",    "Now and then the bell rings: rest, heal, speed up\nYou heal in brine");
            // The shared second passive line is repeated by hand in every call of this family.
            // Changing it means editing each record, since no constant holds it.
            G("belmora", "ModSaltSiren",          "Salt Siren",          "Two water bolts, then a wave that rolls at him",     "Song: tug the hero to you, brine wells under him",     "Your song drags nearby brine pools to the hero\nYou heal in brine");
            G("belmora", "ModSlimeHag",           "Slime Hag",           "Knot-tying bites; the third lunges and spits slime", "Spew slime that slows the hero's shots",               "A bite that lands wraps you up, then tears free\nYou heal in brine");
            G("belmora", "ModSpinewalker",        "Spinewalker",         "Two stilt stabs, then a stride spearing further on", "Drop spined eggs that burst as he nears",              "Your eggs drift after the hero in brine\nYou heal in brine");
            // Last record of the Belmora family. Group now holds "belmora" for all twenty keys
            // passed in this block.
            G("belmora", "ModTideMatriarch",      "Tide Matriarch",      "Two thrusts with a coral shard, then a wave",        "Riptide Lanes: currents from brine carry him to you",  "No brine near? You call the tide in early\nYou heal in brine");

            // Bosses.
            G("bosses", "ModBossLeviathan/TrapA",        "Leviathan - Brine Head",       "Aim a long jet of brine; may slow the hero",           "none, aim with movement", null);
            // Boss parts get the family "bosses" and an explicit null passive, which matches the
            // null that T's default gives the base-game boss parts. Their specials are the longer
            // "none, aim with movement" text, not None.
            G("bosses", "ModBossLeviathan/TrapB",        "Leviathan - Hook Head",        "Spit globs; the hooks pull the hero in",               "none, aim with movement", null);
            G("bosses", "ModBossLeviathan/TrapC",        "Leviathan - Spit Head",        "Spit globs that land as slowing brine",                "none, aim with movement", null);
            // Pandemonium parts use the same slash-keyed form as the base game's boss parts, and
            // the whole string is the key.
            G("bosses", "ModBossPandemonium/Eye",        "Pandemonium - Eye",            "Sweep a golden spotlight beam",                        "none, aim with movement", null);
            G("bosses", "ModBossPandemonium/TentacleL",  "Pandemonium - Left Tentacle",  "Roll juggling balls that burst in confetti; may stun", "none, aim with movement", null);
            // Right and left tentacles are separate keys with different attack texts, and both
            // file under "bosses".
            G("bosses", "ModBossPandemonium/TentacleR",  "Pandemonium - Right Tentacle", "Throw dice that burst in confetti",                    "none, aim with movement", null);

            // Ghosts and their followers.
            G("ghosts", "ModBlobBrute",        "Brute Blob",     "Heavy lunging body slam",                              "Ghost button: Bounce, hop and land in a ring",  "Fused from two Gels. It never fuses again\nBack leaves it. Left alone, it uses its special");
            // Ghost records mix layouts. Some specials are None, and a passive may hold one line
            // or two. Here the special is None, and the passive splits at the \n that follows
            // "challenge.", giving two lines.
            G("ghosts", "ModBlobGel",          "Gel Blob",       "Lunging body slam",                                    None,                                            "The Binder's own blob, earned by its challenge.\nThe ghost button fuses Gels into bigger blobs");
            G("ghosts", "ModBlobKing",         "King Blob",      "Heavy slam that sends a ring of goo out ahead",        "Ghost button: Rain, globs fall on shadows",     "Silver and gold ghosts only. Costs more ectoplasm\nBack leaves it. Left alone, it uses its special");
            // Mote Blob also has None as its special and a two-line passive. The period before the
            // \n is part of the first line's text.
            G("ghosts", "ModBlobMote",         "Mote Blob",      "Quick lunging nip, very short range",                  None,                                            "The Gleaner's own blob, earned by its challenge.\nThey spawn in pairs");
            // Spitter Blob's passive is a single line with no \n, so splitting it gives one line.
            G("ghosts", "ModBlobSpitter",      "Spitter Blob",   "Spit goo along the floor; leaves a slowing puddle",    None,                                            "The Poltergeist's own blob, earned by its challenge");
            G("ghosts", "ModBlobTitan",        "Titan Blob",     "Crushing body slam",                                   "Ghost button: Engulf, lunge and swallow",       "Fused from three Gels. Leaves a Gel when it dies\nBack leaves it. Left alone, it uses its special");
            // The special may describe a move that kills the monster using it. It is still plain
            // text here and changes nothing in the tables.
            G("ghosts", "ModFodFusebelly",     "Fusebelly",      "Lick the hero with your burning fuse",                 "Blow: swell up and burst in a big blast (you die)", "A Kindler ghost's follower. It pops when it dies.\nThe Kindler's Attack can light it from afar");
            G("ghosts", "ModFodGargling",      "Gargling",       "Spit a stone at the hero",                             "Fan: spit three stones in a spread",            "A Mason ghost's follower: tough but barely moves.\nThe Mason's Attack makes every Gargling spit");
            G("ghosts", "ModFodKeener",        "Keener",         "Shriek a short sound wave that can slow the hero",     None,                                            "A Banshee ghost's follower: quick and fragile");
            // Shares the display name "Mimic" with the base game's EnemyMimic. Names need not be
            // unique, because records are told apart only by key.
            G("ghosts", "ModFodMimic",         "Mimic",          "Chomp the hero with your lid",                         "Spit: a spray of three coins",                  "A Miser ghost's follower. It has the health of\nevery body the Miser spent on it");
            G("ghosts", "ModFodPoppet",        "Poppet",         "Jab a pin; it can hex the hero",                       None,                                            "A Hexer ghost's follower. Hexed heroes take\nmore damage");
            G("ghosts", "ModFodRevenant",      "Revenant",       "Lunging bone claw swipe",                              None,                                            "A Sexton ghost's follower. It claws out of a grave\nwhen the hero comes near");
            // Ghost texts may name costs such as ectoplasm. That is display text only; no amount
            // is stored in these tables.
            G("ghosts", "ModGhostBanshee",     "Banshee",        "Wail (costs ectoplasm): slows a hero close by",        "Spawn a Keener",                                "On top of a body, Attack takes it over instead");
            G("ghosts", "ModGhostBinder",      "Binder",         "Take over the body you float over",                    "Spawn a blob, or a Gel once earned",            "Earned Gels fuse with the ghost button:\ntwo make a Brute, three a Titan, close to you");
            G("ghosts", "ModGhostGleaner",     "Gleaner",        "Take over the body you float over",                    "Spawn a blob, or a pair of Motes once earned",  "Ectoplasm drifts to you, and extra wisps appear.\nEach pickup is worth less than a normal one");
            // Gold Spectre and Silver Shade below share the attack and special text word for word
            // but keep separate records, because their names and passives differ.
            G("ghosts", "ModGhostGold",        "Gold Spectre",   "Take over the body you float over",                    "Spawn a slime as usual",                        "As a monster, press the ghost button\nto jump out. The body fights on for you");
            G("ghosts", "ModGhostHexer",       "Hexer",          "Throw a pin: the hero is hexed for a while",           "Spawn a Poppet",                                "Hexed heroes take more damage.\nOn top of a body, Attack takes it over instead");
            G("ghosts", "ModGhostKindler",     "Kindler",        "Light the sparking Fusebelly from afar",               "Spawn a Fusebelly bomb",                        "On top of a body, Attack takes it over instead.\nLight your nearest Fusebelly from afar");
            G("ghosts", "ModGhostMason",       "Mason",          "Every Gargling you own spits a stone",                 "Spawn a Gargling, a stone turret",              "On top of a body, Attack takes it over instead");
            // The Miser's passive continues its follower's story across the \n. The two lines are
            // stored as one string and split only where the text has the break.
            G("ghosts", "ModGhostMiser",       "Miser",          "Take over the body you float over",                    "Spend every stored body on one Mimic",          "The Mimic has that many times the health.\nCoins circle you while you hold two or more");
            G("ghosts", "ModGhostPoltergeist", "Poltergeist",    "Throw a weak hex bolt",                                "Spawn a blob, or a Spitter once earned",        "On top of a body, Attack takes it over instead");
            G("ghosts", "ModGhostSexton",      "Sexton",         "Take over the body you float over",                    "Dig a grave (one body), up to three at once",   "A Revenant claws out when the hero comes near,\nor after a while");
            // Last of the ghosts. Group holds "ghosts" for every key from Brute Blob here to
            // Silver Shade, followers included.
            G("ghosts", "ModGhostSilver",      "Silver Shade",   "Take over the body you float over",                    "Spawn a slime as usual",                        "Touch the silver orbs your monsters drop.\nWith eight, your next body goes up a tier");

            // The gold secret.
            G("goldsecret", "ModGoldMimic",      "Coffer Mimic",     "Bite with the lid to steal gold",                    "Play Dead: lie shut as a chest for a moment",         "Shut, you take little harm but lose gold\nBite hard the moment the hero comes close");
            // Filed under "goldsecret". Every passive in this family has exactly two lines, and
            // none of them share a second line.
            G("goldsecret", "ModGoldRegent",     "Gilt Regent",      "Two emerald bolts, then one that stamps a seal",     "Decree: a wax seal falls on the hero",                "Taxed, his hits feed you health\nRoyal Distance: a ripple pushes a close hero away");
            G("goldsecret", "ModGoldSovereign",  "Gilded Sovereign", "Two smites, then light strikes again further on",    "Kneel: a crown ring closes, then slams and dazes",    "Crown Jewels orbit you and soften hits\nA broken jewel flies back at him, then regrows");
            G("goldsecret", "ModGoldTreasurer",  "Grand Treasurer",  "Two throws of quills, then one that marks the floor","Audit: a ledger page falls on the hero",              "In Debt: soon he pays a share of the harm he took\nBalanced Books: no single hit can take much from you");
            // Numbers and limits in the text, such as "up to a cap", are descriptions only and are
            // not stored as values anywhere here.
            G("goldsecret", "ModGoldVault",      "Vault Colossus",   "Two ingot slams, then a quake that rolls on twice",  "Payout: a gold ring, stronger for every bar banked",  "Bank: part of each hero hit goes in, up to a cap\nEach full bar also flings an ingot at the hero");
            G("goldsecret", "ModGoldWarden",     "Vault Warden",     "Two key swings, then a lunge that flings the key",   "Shackle: throw the key on its chain to chain him",    "Chained: stray too far and he is hauled back\nStrongbox: hits from in front deal less");
            // Last of the seven "goldsecret" records.
            G("goldsecret", "ModGoldWyrm",       "Hoard Wyrm",       "Two mauls, then a lunge that spits molten gold",     "Molten Breath: globs that leave burning gold pools",  "Gilding: any hit coats the hero in gold\nMaul a gilded hero to shatter the gold for more");

            // Jinx.
            G("jinx", "ModCardSharp",          "Card Sharp",        "Deal three cursed cards",                             "Swap with the ally nearest the hero, or pop by them", "Every third deal: a fast gold Ace that dazes\nEach special flips a lucky card");
            // Jinx records. Every one that has a special ends its passive with the same second
            // line, "Each special flips a lucky card".
            G("jinx", "ModDiceImp",            "Dice Imp",          "Toss a die along the floor: it hits by the pip",      "Slam the big die: it bursts into a shard per pip",    "Roll a six and your next toss throws two dice\nEach special flips a lucky card");
            G("jinx", "ModGrandJester",        "The Grand Jester",  "Juggle bursting balls, or smash",                     "Turn the mask: swap faces in a burst of bells",       "Comedy is faster. Tragedy takes less damage\nEach special flips a lucky card");
            G("jinx", "ModJackInTheBox",       "Jack-in-the-Box",   "Spring punch: your head boxes out on its spring",     "Pop: hide in the box, spring up by the hero",         "Stand still to wind up: each wind punches harder\nEach special flips a lucky card");
            // The only non-boss G call here with a null passive, and its special is None as well,
            // so of its tip only name and attack hold text.
            G("jinx", "ModJackMinion",         "Loose Jack",        "Spring-loaded punch straight ahead",                  None,                                                  null);
            // A special may list outcomes ("heal, bomb, knife or coins"). They are part of one
            // string and nothing here parses them.
            G("jinx", "ModJinxBandit",         "One-Armed Bandit",  "Two lever slams, then two more that pay out coins",   "Three reels: heal, bomb, knife or coins",             "Hit mid-spin, the reels jam: the knives hit you\nEach special flips a lucky card");
            G("jinx", "ModJinxCardKing",       "Card King",         "Two club quakes, then one that bursts up three times","Hold a card up to throw hits back",                   "Holding court, you march on the hero, unshaken\nEach special flips a lucky card");
            G("jinx", "ModJinxCardSoldier",    "Card Soldier",      "Two pike thrusts, then a charge that heaves him off", "Deal trap cards that root the hero",                  "Aimed at, go edge-on: shots miss, swings hurt more\nEach special flips a lucky card");
            G("jinx", "ModJinxChimera",        "Big-Top Chimera",   "Two mauls, then a maul that bursts into fire",        "Leap (can't be hit), land in a ring of fire",         "Below half health your mane burns: fiery prints\nEach special flips a lucky card");
            G("jinx", "ModJinxFortuneTeller",  "Fortune Teller",    "Two crystal bolts, then a slow ball that dazes",      "A fate mark follows the hero, then seals and turns",  "Your ball shows the coming fate: red, gold or blue\nEach special flips a lucky card");
            G("jinx", "ModJinxGorgon",         "Gorgon",            "Two hair strikes, then every snake strikes at once",  "Stone stare: a beam ahead that roots the hero",       "A hero looking at you when it fires stays rooted\nEach special flips a lucky card");
            // A line may hold two sentences separated by a period. The only break that splitting
            // on \n honours is the one before the shared tail.
            G("jinx", "ModJinxHighRoller",     "High Roller",       "Two chips, then a jackpot ring. Hits raise stake",    "All In: a pot that bursts into chips per stake",      "Hit while the pot is down, you bust: dazed, no pay\nEach special flips a lucky card");
            G("jinx", "ModJinxHouseOfCards",   "House of Cards",    "Topple the top tier onto the hero",                   "Six cards circle you, then fly at the hero",          "Every hit costs a tier and makes you faster\nEach special flips a lucky card");
            G("jinx", "ModJinxLoadedDie",      "Loaded Die",        "Two slams, then two hops and slams in a row",         "Tumble onto a face: the higher, the harder you slam", "Loaded: a rolled one flips over to a six\nEach special flips a lucky card");
            G("jinx", "ModJinxNutcracker",     "Nutcracker",        "Two sabre cuts, then a march and a crunching bite",   "Lunge jaws first: hold the hero (root), bite twice",  "Now and then your key runs down: frozen, hurt more\nEach special flips a lucky card");
            G("jinx", "ModJinxOracle",         "The Oracle",        "Orbs aimed where he goes; the third casts three",     "A ghost shows your next move. Then you do it",        "Your ghost's fan is exact: same spot, aim, timing\nEach special flips a lucky card");
            G("jinx", "ModJinxPuppeteer",      "Puppeteer",         "Two puppet dances, then a rush that stabs thrice",    "Haul your allies round the hero",                     "Allies on your strings take less damage for a while\nEach special flips a lucky card");
            // The key ModJinxRoulette and the name "Ouroboros" need not match in wording. The lore
            // entry for this key further down repeats the same name.
            G("jinx", "ModJinxRoulette",       "Ouroboros",         "Two bites, then a whipping coil that dizzies",        "Bets round the hero: the called colour erupts",       "When the ball hits green: all erupt, you heal\nEach special flips a lucky card");
            G("jinx", "ModJinxSnakeEyes",      "Snake-Eyes",        "Two strikes, then a lunge with a poison bite",        "Roll two dice. Doubles roll again",                   "Crap out and you are dazed\nEach special flips a lucky card");
            G("jinx", "ModJinxTwenty",         "Natural Twenty",    "Two rams, then a tumble that lands on a crit",        "Leap and roll: a twenty bursts, a one trips you",     "Below half health you roll twice, keep the best\nEach special flips a lucky card");
            G("jinx", "ModMarionette",         "Marionette",        "Two jerked lashes, then a string that drags him in",  "Fire strings that pull the hero in",                  "After Strings you mirror the hero's steps\nEach special flips a lucky card");
            // Last of the Jinx family.
            G("jinx", "ModRingmaster",         "Ringmaster",        "Two whip cracks, then the whip cracks three ways",    "Throw a flaming hoop out and back. It may burn",      "A hoop that misses comes back for an encore\nEach special flips a lucky card");

            // Kaurn.
            G("kaurn", "ModKrnAnvilSmith",      "Anvil Smith",      "Hammer surges, then two smashes, one red-hot",        "Plant a red-hot rod and gain a plate",                "Your fresh rods are red hot: their arcs hurt more\nYour attacks store sparks for your special");
            // Kaurn records. All of them end the passive with the same second line, "Your attacks
            // store sparks for your special".
            G("kaurn", "ModKrnArcLantern",      "Arc Lantern",      "Two seeking wisps, then three fanned out wide",       "Lay a static field under the hero",                   "A wisp that misses hangs in the air as a post\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnCoilWisp",        "Coil Wisp",        "Spit a lightning mote, long range",                   "Shock ring all around you, may stun",                 "Your arcs reach much further\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnForgeColossus",   "Forge Colossus",   "Two quake slams; the third quake rolls on ahead",     "Quake: four rods rise and fence you in arcs",         "Slams heat you until you vent steam\nYour attacks store sparks for your special");
            // The parenthesised "(none: plant one)" is only part of the special's text. It is not
            // the None marker and does not compare equal to it.
            G("kaurn", "ModKrnForgemaster",     "Forgemaster",      "Two sledge swings, then two that crack the floor",    "Throw your rods round the hero (none: plant one)",    "Walk over rods to pick them up\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnFuseSapper",      "Fuse Sapper",      "Two canisters, then a fat one that vents steam",      "Lob three charges round the hero",                    "An arc from you or any Kaurn iron blows a charge\nYour attacks store sparks for your special");
            // Counts inside the text, like "six sparks, not three", are descriptions only and have
            // no matching value in these tables.
            G("kaurn", "ModKrnLeydenGolem",     "Leyden Golem",     "Two pairs of jolts, then jolts and a shock ring",     "Shock ring: fire your sparks, charge allies",         "Your jar holds six sparks, not three\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnLodeHound",       "Lodestone Hound",  "Leap in with a snapping bite",                        "Magnet howl: red collar pulls, blue collar pushes",   "Your collar flips colour after every howl\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnPolarityWarg",    "Polarity Warg",    "Paired bites, then a hunt whose last bite dazes",     "Magnetize the hero: he drags to the nearest iron",    "A hero at the iron sticks, and every arc hits him\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnRivetImp",        "Rivet Imp",        "Hammer bonk, very short range",                       "Bat hot rivets that stick in the floor as posts",     "A bonk that lands stores two sparks, not one\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnScarabMagus",     "Scarab Magus",     "Two splitting orbs, then one splitting all round",    "Let go two drifting balls that pass the hero",        "Your balls are arc ends: their arcs sweep the floor\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnSparkBeetle",     "Spark Beetle",     "Antenna zap, short-mid range",                        "Roll at the hero as ball lightning, may stun",        "Roll with three sparks: a bigger ball that stuns\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnStaticMoth",      "Static Moth",      "Two pairs of weaving darts, then a swarm of four",    "Drink rods dry: heal and store a spark each",         "With three sparks you shed sparks as you fly\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnStormHerald",     "Storm Herald",     "Two piercing lances, then one ending in a quake",     "Eye of the Storm: bolts strike in a ring round you",  "Nothing strikes close to you\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnStormOrrery",     "Storm Orrery",     "Two orbs, then three down one line",                  "Line your planets up on the hero, then fire",         "Your line turns slowly\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnStormcaller",     "Stormcaller",      "Two lightning balls, then a big one calling a bolt",  "Static Build: a bolt falls on the hero after a beat", "A hero by a rod is safe: the rod takes your bolt\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnTeslaSpire",      "Tesla Spire",      "Bolts from the rod nearest him; the third is two",    "Root: every rod near the hero fires again and again", "The rod about to fire glows blue first\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnThunderBull",     "Thunder Bull",     "Two horn hooks, then a lunge that hooks twice",       "Paw three times (studs), then charge his spot",       "Charges hit harder the further you run. Walls stun\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnVoltaicPile",     "Voltaic Pile",     "Two whip lashes, then one that cracks across",        "Surge: every arc joined to you flashes",              "Beads of current keep running along your arcs\nYour attacks store sparks for your special");
            G("kaurn", "ModKrnWireGremlin",     "Wire Gremlin",     "Two rooting staples, then one laying slowing wire",   "Hook wire: the hero is wired (an arc end) a while",   "Wired, every arc that reaches the hero zaps him\nYour attacks store sparks for your special");
            // Last of the Kaurn family. Group holds "kaurn" for all twenty-one keys in this block.
            G("kaurn", "ModKrnWireWyvern",      "Wire Wyvern",      "Two lightning beams, then a beam that sweeps across", "Ride the arcs and burst out biting",                  "Your route flashes white just before you ride\nYour attacks store sparks for your special");

            // Ossivar.
            G("ossivar", "ModBoneLancer",         "Bone Lancer",       "Two spear thrusts, then a charge that flings him",    "Throw three spears in a fan",                         "Your spears stand in the floor and snag him\nStanding spears crumble into bone piles");
            // Ossivar records have no shared tail. Bone Rat has None as its special and a
            // single-line passive with no \n.
            G("ossivar", "ModBoneRat",            "Bone Rat",          "Small snapping bite",                                 None,                                                  "Raised from a bone pile");
            // Most Ossivar passives are two lines of their own, so a change to one record affects
            // no other.
            G("ossivar", "ModCairnCrow",          "Cairn Crow",        "Diving peck",                                         "Caw: bone piles near you hop toward your kin",        "Peck a bleeding hero: a splinter falls as a pile\nBone piles crawl to you: eat one for a plate");
            G("ossivar", "ModMarrowHound",        "Marrow Hound",      "Two snapping bites; may bleed",                       "Howl: a bleed ring round you, then sprint",           "Run faster at a bleeding hero\nWhen hurt, a bone pile heals you a great deal");
            G("ossivar", "ModOssBarghest",        "Barghest",          "Pairs of rending bites, then a maul that dazes",      "Pounce (can't be hit): land past him, facing him",    "Bite him from behind to hit harder\nYour eyes flare while you are behind him");
            G("ossivar", "ModOssBoneMammoth",     "Bone Mammoth",      "Two tusk sweeps, then a stampede: its steps jolt him","Cross Quake: rear, stamp, spikes along a cross",      "Your stamp splits the floor in a cross\nEach footfall jolts the floor round your foot");
            G("ossivar", "ModOssCarrionRoc",      "Carrion Roc",       "Two diving stabs, then a dive through and back",      "Airlift: fly a friend or a pile onto the hero",       "Fly a friend to the hero and drop them on him\nThey land with a plate. Their shadow marks the spot");
            G("ossivar", "ModOssCarrionSaint",    "Carrion Saint",     "Two crows sent at him, then a pair at once",          "Murder: the whole flock bursts out at the hero",      "Your perched crows are your shots. Bones bring more\nUp to four perch, and lost ones come back");
            // The \n here splits one sentence across two display lines ("...you're faster" / "and
            // your rake always bleeds"). A break marks where a new line starts and need not end a
            // sentence.
            G("ossivar", "ModOssCarrionVulture",  "Carrion Vulture",   "Two swoops, then one through him and back",           "Plummet (can't be hit): drop on his marked spot",     "When he's below half health, you're faster\nand your rake always bleeds");
            G("ossivar", "ModOssCerberus",        "Cerberus",          "Bites of three heads, then a frenzy ending in fire",  "Three gas cones sweep in and poison",                 "Your three breaths sweep in and meet on him\nThe outer heads glow first: the way out is back");
            // Charnel Rider's passive describes a second form. The record is still just three
            // texts plus a family, with no separate entry for the form on foot.
            G("ossivar", "ModOssCharnelRider",    "Charnel Rider",     "Wide lance sweep in front",                           "Joust: gallop a long way or into a wall, then wheel", "Badly hurt, your horse falls: fight on foot\nOn foot: throw your lance, run in with a thrust");
            G("ossivar", "ModOssChurchGrim",      "Church Grim",       "Two lunging bites, then a run through that chills",   "Graveward Lunge: run through him; may bleed",         "Once, when slain, you rise from your bones\nIf he stands on your bones meanwhile, you're gone");
            // The second passive line continues the first. Like every other passive, both are
            // stored as one string split at the \n.
            G("ossivar", "ModOssCoffinBearer",    "Coffin Bearer",     "Two coffin slams, then one that knocks him flying",   "Whirl: up to three hits, then you are dizzy",         "Press again mid-whirl to let the coffin fly\nIt flies out on its chain and you skip the daze");
            G("ossivar", "ModOssGravedigger",     "Gravedigger",       "Two spade swings, then grave dirt that slows him",    "Unearth: dig two bone piles out of the floor",        "Two quick spade hits bury him to the knees\nBuried, he moves slowly for a moment");
            G("ossivar", "ModOssGravetusk",       "Gravetusk",         "Two gores, then a lunge that tosses him far",         "Charge: trampled piles burst into shards",            "Your charge bends to a bleeding hero\nPiles ahead of your charge glow before they burst");
            G("ossivar", "ModOssMarrowWyrm",      "Marrow Wyrm",       "Two long lunges, then a lunge and a neck sweep",      "Neck Lash: cock back, then sweep the arc in front",   "Piles near you give two plates, not one\nRed lines show the piles you filled with marrow");
            G("ossivar", "ModOssRazorback",       "Razorback",         "Two tusk slashes, then a lunge shearing off shards",  "Skid: fire every raised quill ahead in a fan",        "Run to raise your quills\nEach second of standing still lowers a quill");
            G("ossivar", "ModOssSpinehook",       "Spinehook",         "Two hook rakes, then a lunge that rakes twice",       "Harpoon: it bites the hero or a bone pile",           "Harpoon a bone pile and reel it in through him\nA pile reeled in to you becomes a plate");
            G("ossivar", "ModOssTombwright",      "Tombwright",        "Two mallet smashes, then two raising bone spikes",    "Raise three headstones in a line at the hero",        "Raise headstones, then mallet them over onto him\nA falling stone topples the next, then breaks to bones");
            G("ossivar", "ModOssuary",            "The Ossuary",       "Two spike rings, then spikes that ring up further on","Ribcage: six ribs burst up round him",                "Cage him in ribs. He breaks one to get out\nYou hold up to three plates: soak his way out");
            G("ossivar", "ModOssuaryPriest",      "Ossuary Priest",    "Two homing bolts, then three spread wide",            "Raise nearby bone piles as rats",                     "Bones come to you from further, and faster\nThey wait at your feet for Raise. Kin may eat them");
            // Last of the Ossivar family.
            G("ossivar", "ModRattlebones",        "Rattlebones",       "Lob your skull: it stays where it lands and bites",   "Collapse into a bone pile and heal",                  "While your skull is out, only the skull can be hit\nSwipe headless to call your skull home");

            // Silver.
            G("silver", "ModSilverAstrarch",    "The Astrarch",  "Two stars, then a big one that bursts into six",        "Join your stars: starfall hits inside them",        "Three or more stars out: you take less damage.\nLegendary silver unique: a very rare upgrade");
            // Silver records. Comet Stag's second line is shared with Moonwarden below, while the
            // Astrarch's second line differs.
            G("silver", "ModSilverCometStag",   "Comet Stag",    "Two antler gores, then a charge that tosses him",       "Comet: fly ahead, rebounding off three walls",      "Run straight for a bursting gore\nSilver unique: only from a silver ghost's orbs");
            // Moonwarden's first passive line ends with a period before the \n, as in some ghost
            // records.
            G("silver", "ModSilverMoonwarden",  "Moonwarden",    "Two glaive sweeps, then a lunge that sweeps twice",     "Moonfall: strike harder as the moon fills",         "Your moon waxes a phase at a time, New to Full.\nSilver unique: only from a silver ghost's orbs");

            // Statues.
            G("statuemon", "ModStmCaryatid",     "Caryatid",      "Two capital smashes, then a crack bursts further on",   "Raise a column under the hero; it stands a while",  "Beside one of your columns you take less damage.\nTwo columns at most; the oldest crumbles first");
            // Filed under "statuemon". These passives carry no shared tail, and two of them split
            // a sentence at the \n.
            G("statuemon", "ModStmGambit",       "Gambit",        "Two head slams, then a leap whose stamp lands twice",   "Knight's Tour: three L-shaped leaps",               "A landing on the hero puts him in check.\nSlam him while in check for checkmate");
            // Grotesque's \n falls inside a sentence ("then reform" / "with some health."). The
            // second line therefore starts in lower case.
            G("statuemon", "ModStmGrotesque",    "Grotesque",     "Two talon rakes, then a pounce that bleeds him",        "Turn to stone: no harm; hits return as shards",     "First killing blow: crumble to rubble, then reform\nwith some health. Your ember ring shows it is still to come");
            G("statuemon", "ModStmLachrymosa",   "Lachrymosa",    "Two laments, then two rakes, the second slowing",       "Lights Out: the room goes dark; none see you",      "Watched, you turn to slow stone\nUnseen, you are swift and fierce");
            // Last of the five "statuemon" records.
            G("statuemon", "ModStmSixfold",      "Sixfold Idol",  "A random weapon a swing: sword, mace, spear, flail",    "A rite of jade: Ring, Fan, Spiral or Cross",        "Your next rite's sigil glows over you when ready.\nAll four rites come once before any of them repeats");

            // Sylvene.
            G("sylvene", "ModBloomWitch",         "Bloom Witch",       "Two lances, then three that bloom into spores",       "Graft a ripe pod onto your kin and yourself",         "Graft ripe pods onto your kin's heads\nDeath drops a seed that ripens into a poison pod");
            // Sylvene records. Most passives end with "Death drops a seed that ripens into a
            // poison pod". Sprout and Shambler do not; each has a single-line passive and None as
            // its special.
            G("sylvene", "ModBrambleKnight",      "Bramble Knight",    "Thorn sweep, then a drive that plants a thorn line",  "Overgrow: four thorn patches burst up round you",     "Your sweep's tip plants a thorn patch\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModRotMother",          "The Rot Mother",    "Roots erupt under him; the third run races at him",   "Sprouting: three Sprouts burst up round the hero",    "Each pod that bursts on him heals you\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModRotfly",             "Rotfly",            "Spit a poison glob, mid range",                       "Buzz Bomb: dive, burst a poison puff, climb back",    "Spit that misses lands as a seed\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModSporeling",          "Sporeling",         "Puff a short cloud of poison spores",                 "Scatter: shake two seeds out of your cap",            "Seeds next to you ripen much faster\nDeath drops a seed that ripens into a poison pod");
            // Sprout: special None, and a one-line passive with no shared tail.
            G("sylvene", "ModSprout",             "Sprout",            "Puff a tiny poison spore cloud",                      None,                                                  "Burst up through the floor round the hero");
            G("sylvene", "ModSylBlightBellows",   "Blight Bellows",    "Two bouncing bladders, then a pair round him",        "Gas Lanes: pump three lanes of gas; turn between",    "Your bladders bounce three times, puffing gas\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModSylBloatfly",        "Bloatfly",          "Two bile retches, then a glob that bursts in five",   "Bile Rain: retch straight down on him; steer it",     "In your bile, his poison lasts longer\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModSylBriarBehemoth",   "Briar Behemoth",    "Two tusk hooks, then your bush whips round too",      "Charge; your bush swings in as you stop",             "Your dragged bush swings in when you turn or stop\nDeath drops a seed that ripens into a poison pod");
            // The passive describes a value that grows and shrinks in play. Nothing here stores
            // that value; the text is fixed.
            G("sylvene", "ModSylBriarChampion",   "Briar Champion",    "Lance thrust, may bleed",                             "Lunge: plant your feet and thrust further",           "Each hit grows your lance. Each hit taken trims it\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModSylBriarWyrm",       "Briar Wyrm",        "Mace front and back; the third flings thorns",        "Thorn Spiral: spin out thorns in two arms",           "Your mace hits in front, then behind you\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModSylCarrionLily",     "Carrion Lily",      "Bites that breathe rot; the third breathes three",    "Corpse Bloom: a wide cone of rot",                    "Planted, you heal and reach far. Uproot to move\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModSylCarrionQueen",    "Carrion Queen",     "Two stabs, then a lunging stab that heals you",       "Proboscis Dive: a long dive you steer",               "Your drone keeps dazing him: stay close\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModSylCordyceps",       "Cordyceps Saint",   "Two spine flicks, then a volley of three",            "Spines seed stalks that drag him in, then burst",     "Infect your kin: they fight on after death\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModSylGallWasp",        "Gall Wasp",         "Three needles a beat apart; the middle one sows",     "Dart through the hero, dropping two seeds",           "Your seeds ripen faster\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModSylNightshade",      "Nightshade",        "Two berries that split, then one bursting into rot",  "Shade Garden: hide your pods, plant two by him",      "Your pods go unseen a while. He has to guess\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModSylPollenMonarch",   "Pollen Monarch",    "Claps of three and five darts, then a pollen gust",   "Pollen Storm: a wide cloud ahead, and four seeds",    "Dusted, he sets off pods from further away\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModSylPuffball",        "Puffball Brute",    "Two spore slams, then a ring that rolls on ahead",    "Bounce through the hero and land in a spore ring",    "Knocked into a wall, you bounce back at him\nDeath drops a seed that ripens into a poison pod");
            // Shambler: special None, and a one-line passive. Like Sprout, it has no Death line.
            G("sylvene", "ModSylShambler",        "Shambler",          "Puff a poison spore cloud",                           None,                                                  "You stagger on a moment, then burst into seeds");
            G("sylvene", "ModSylSower",           "The Sower",         "Two seed shots, then a harvest: his pods burst",      "Strafe across his front, sowing a row of seeds",      "Seeds from one pass burst together\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModSylSporeHusk",       "Spore Husk",        "Two smashes, then a quake that shakes out seeds",     "Spore Belch: a wide cone of poison spores",           "Your smash bursts every ripe pod nearby\nDeath drops a seed that ripens into a poison pod");
            G("sylvene", "ModSylStrangler",       "Strangler Vine",    "Two bites, then a lunge whose coils hold him",        "Lasso a pod or seed near you and sling it at him",    "Lasso a pod and sling it at him\nDeath drops a seed that ripens into a poison pod");
            // Last of the Sylvene family.
            G("sylvene", "ModThornbiter",         "Thornbiter",        "Long vine whip that may bleed",                       "Root Run: roots race at the hero and root him",       "Your roots plant a seed where they stop\nDeath drops a seed that ripens into a poison pod");

            // Umbrael.
            G("umbrael", "ModArgusMoth",          "Argus Moth",        "Two eye-scale volleys, then eight scales all round",  "Scale Storm: three widening waves of scales",         "Shots near you veer into your wings, weakened\nYour basic hits echo a beat later");
            // Umbrael records. Every one with a special ends the passive with "Your basic hits
            // echo a beat later". Glimmer Decoy alone has None and a one-line passive.
            G("umbrael", "ModBristleback",        "Bristleback",       "Two lobs of caltrops, then a spray of five",          "Shake: a horseshoe of nails behind and aside",        "His shots stick in you. Your next lob throws them\nYour basic hits echo a beat later");
            G("umbrael", "ModEclipseWyrm",        "Eclipse Wyrm",      "Void head bites, then glass head, may daze",          "Eclipse: swallow your glass head",                    "Eclipse: a black disc with a burning ring\nYour basic hits echo a beat later");
            G("umbrael", "ModGlassSeraph",        "Glass Seraph",      "Two fans of ricochet feathers, then eight all round", "Prism: five feathers, each splits on a wall",         "Echoes near you bend toward him\nYour basic hits echo a beat later");
            G("umbrael", "ModGlassWidow",         "Glass Widow",       "Two leg stabs, then a lunge with a poison stab",      "Glaze Web lands on his spot a beat on, roots",        "Glazed, his next hit taken cracks for more\nYour basic hits echo a beat later");
            G("umbrael", "ModGlassmoth",          "Glassmoth",         "Two V's of scales, then five swept across in a row",  "Glitter cloud drifts at the hero and slows him",      "Echoes inside your glitter hit at full damage\nYour basic hits echo a beat later");
            G("umbrael", "ModGlimmer",            "Glimmer",           "A mirror shard that ricochets off walls",             "Two decoys flick shards, then burst",                 "Shards hit harder after a wall bounce\nYour basic hits echo a beat later");
            // Glimmer Decoy: special None, one passive line with no \n.
            G("umbrael", "ModGlimmerDecoy",       "Glimmer Decoy",     "Flick a weak mirror shard",                           None,                                                  "Bursts after a while, or when killed");
            G("umbrael", "ModGlitterswarm",       "Glitterswarm",      "Two surging bites, then a surge that bites thrice",   "Surge through the hero on a line you steer",          "Your Surge echoes along its path a beat later\nYour basic hits echo a beat later");
            G("umbrael", "ModGloamcoil",          "Gloamcoil",         "Two rearing bites, then a lunge that leaves darkness","Dash along the floor, leaving darkness pools",        "Darkness you lie in spreads\nYour basic hits echo a beat later");
            G("umbrael", "ModGloomLurker",        "Gloom Lurker",      "Lunging bite, harder from hiding, may daze",          "Breathe a darkness cloud that hides your kin",        "Keep still or stay dark to hide. Bite from hiding\nYour basic hits echo a beat later");
            G("umbrael", "ModHollowKing",         "The Hollow King",   "A great eclipse cleave",                              "Throw your crown down by the hero",                   "Throw your crown: your echoes strike there\nYour basic hits echo a beat later");
            G("umbrael", "ModHourglass",          "Hourglass",         "Two sand shards, then a heavy one that slows him",    "Rewind: soon after, snap back to your mark",          "Snap back to your mark, health and all\nYour basic hits echo a beat later");
            G("umbrael", "ModMirrorWitch",        "Mirror Witch",      "Two banking bolts, then three fanned round the room", "Set a mirror pane between you and the hero",          "Your mirror bounces your bolts and his shots\nYour basic hits echo a beat later");
            G("umbrael", "ModNailshade",          "Nailshade",         "Fling a fan of three glass nails",                    "Pin roots him, then re-form by him and rake",         "Each fan that hits throws the next one tighter\nYour basic hits echo a beat later");
            G("umbrael", "ModPendulum",           "The Pendulum",      "Heavy swings; the third goes round twice",            "Stop the Clock: he and his shots slow near you",      "Your blade swings on its own. Time it\nYour basic hits echo a beat later");
            G("umbrael", "ModSandWraith",         "Sand Wraith",       "Two fists of sand; the third drops a sand column",    "Time Out: an hourglass hangs over him",               "Your hits are held, then fall as one column\nYour basic hits echo a beat later");
            G("umbrael", "ModShadeImp",           "Shade Imp",         "Two quick claw rakes",                                "Smoke Step: blink at the hero through smoke",         "In darkness, your echoes come faster\nYour basic hits echo a beat later");
            G("umbrael", "ModSundered",           "The Sundered",      "Two sabres scissor shut ahead",                       "Rejoin: your pale half rushes home, cutting",         "Your pale half rushes back to you through him\nYour basic hits echo a beat later");
            G("umbrael", "ModTwinned",            "The Twinned",       "Front and back cuts, then both bodies lunge through", "Swap places with the hero, then cut",                 "After a swap, your cut echoes in both spots\nYour basic hits echo a beat later");
            G("umbrael", "ModUnblinking",         "The Unblinking",    "Two gaze beams, then a beam that rakes across",       "Lights Out: shut your eye; darkness falls round you", "When your eye opens, a moving hero is dazed\nYour basic hits echo a beat later");
            // Last of the Umbrael family.
            G("umbrael", "ModUndertow",           "The Undertow",      "Two venom bites; the third drags him in first",       "Lurk Beneath an ally, biting out",                    "Hide under a friend's feet and bite from there\nYour basic hits echo a beat later");

            // Vhorrul.
            G("vhorrul", "ModAshMoth",            "Ash Moth",          "Ash Puff: a drifting ash cloud that may daze",        "Flame Dive: dive ahead, bending toward fire",         "Near fire you fly faster\nYour death leaves a pyre that cools to wax");
            // Vhorrul records. Some end with the shared line "Your death leaves a pyre that cools
            // to wax", and others have two lines of their own. Records are independent, so mixing
            // the two layouts is allowed.
            G("vhorrul", "ModCandelabra",         "Candelabra",        "Two fans of five flames, then five down the middle",  "Vigil: plant and light the wax near you",             "Your flames fork in two when they cross wax\nYour death leaves a pyre that cools to wax");
            // Chandler's passive has two lines of its own and no shared tail.
            G("vhorrul", "ModChandler",           "Chandler",          "Two molten globs, then three that pool in a row",     "Pour: a line of unlit wax ahead",                     "Pour a line, wait, then shoot it: it all goes up\nThe flame runs down the line to him");
            G("vhorrul", "ModLanternWraith",      "Lantern Wraith",    "Two soul orbs, then a big one that holds him",        "Take the Light: a cone that steals his soul flame",   "Steal his soul flame: he hits softer\nYour orbs hit harder while you hold it");
            G("vhorrul", "ModMothMatron",         "Moth Matron",       "Ember Rake: leaves an ash puff that may daze",        "Moth Lamp: let loose three ember moths",              "Your moths hunt a burning hero. Else they drift\nDrifting moths light any wax they touch");
            G("vhorrul", "ModTallowColossus",     "Tallow Colossus",   "The one-two twice, then four blows, the last dazing", "Topple: rear up and fall flat on him",                "Soak up wax to grow. Fire melts your layers off\nEach layer: harder fists and a longer Topple");
            G("vhorrul", "ModTallowGrub",         "Tallow Grub",       "Wax Spit: a glob that skids and pools, and slows",    "Melt: glide as a puddle (can't be hit), then rise",   "Melt, glide your puddle under him, then rise\nFire on your puddle burns you out");
            G("vhorrul", "ModVhAshSeraph",        "Ashen Seraph",      "Two lance thrusts, then a charge that sets him afire","Ash to Ash: fires near you go out as ash clouds",     "Beat fires out: each becomes a dazing ash cloud\nThe clouds drift after him");
            G("vhorrul", "ModVhBroodMother",      "Grub Mother",       "Two head slams, then a slam that splashes wax ahead", "Brood Spit: three grublings land by the hero",        "Grubs that crawl through fire burst into flame\nDying lets three grublings loose");
            G("vhorrul", "ModVhCandleWyrm",       "Candle Wyrm",       "Two strikes, then a lunge that sets him alight",      "Wick Coil: race a ring of fire round the hero",       "Coil round him. The closed ring tightens\nYou swim in wax like the Wickworm");
            G("vhorrul", "ModVhChandelier",       "Grand Chandelier",  "Wheel: burn all round you",                           "Drip and Flare: drip a ring of wax, then light it",   "High on your chain, blades can't reach you\nYou bob low, then high, in turn");
            G("vhorrul", "ModVhFuseScorpion",     "Fuse Scorpion",     "Two claw snaps, then a lunge with a poison snap",     "Light the Fuse: a spark runs his footsteps",          "Your fuse follows his footsteps. Wax speeds it up\nThe spark bursts on him, or burns out");
            G("vhorrul", "ModVhPyreTick",         "Pyre Tick",         "Two barbed bites, then one that sprays burning blood","Ember Spray: five drops of burning blood",            "Your bite gives him fever: wax he steps on lights\nYour death leaves a pyre that cools to wax");
            G("vhorrul", "ModVhPyreWarden",       "Pyre Warden",       "Two ember rings, then one that bursts up again ahead","Stoke: the fire near him spreads in three rings",     "Pyres near you never cool\nNo fire near? Stoke lights a pyre at your feet");
            G("vhorrul", "ModVhReliquary",        "Votive Reliquary",  "Votive Fan: three flames that light wax",             "Anoint: holy oil on every kin near you",              "Anoint your kin: their next two hits burn\nAnointed, your own fan throws five flames");
            G("vhorrul", "ModVhRenderer",         "Tallow Renderer",   "Two ladle flings, then a fling and a swing back",     "Boil Over: a wave of tallow rolls ahead",             "Tip the pot and ride the wave in\nRiding, you can't be knocked back");
            G("vhorrul", "ModVhTallowSow",        "Tallow Sow",        "Two sprays of hot fat, then a gob that pools",        "Lay three wax eggs: soon each spits at the hero",     "Wallow in wax: his shots glance off your coat\nFire melts the coat. Unlit wax heals you");
            G("vhorrul", "ModVhWickHag",          "Wick Hag",          "Two hex flames, then a great one dropping fire",      "Poppet: set down a wax poppet of the hero",           "Burn his poppet and he feels it\nHex flames go for the poppet while he keeps away");
            // Wickworm's second line carries both its own rule and a shortened pyre remark ("Death
            // leaves a pyre"), rather than the shared pyre line.
            G("vhorrul", "ModVhWickworm",         "Wickworm",          "Two rearing bites, then a lunge leaving burning wax", "Drip Road: slither fast, laying wax",                 "Swim in wax unseen. Only your candles show\nLit wax burns you out. Death leaves a pyre");
            G("vhorrul", "ModWaxenKnight",        "Waxen Knight",      "Three cuts, and the overhead spills wax",             "Seal: wax over yourself, then crack off as a ring",   "Seal throws your flames out as a ring\nBurning: cuts burn, but you take more harm");
            // Last of the Vhorrul family.
            G("vhorrul", "ModWickling",           "Wickling",          "Flare Bite: a hop-lunge bite that may burn",          "Gutter Dash: sprint, leaving fire",                   "Touch fire to flare your tail up\nA flared bite hits harder and always burns");

            // Ysveld.
            G("ysveld", "ModYsvBride",            "The Winter Bride",     "Breathe a cone of frost ahead",                        "Sweep your train of snow round you",                 "An ally dies near you: widowed, two pips a hit\nThree frost pips pin the hero");
            // Ysveld records alternate between two shared second lines, "Three frost pips pin the
            // hero" and "You run faster on ice". Broodling and Geode Half have None as their
            // special and a single-line passive.
            G("ysveld", "ModYsvBroodling",        "Broodling",            "Small frost bite; fills a frost pip on the hero",      None,                                                 "Melts away after a while");
            G("ysveld", "ModYsvColossus",         "Rime Colossus",        "Two-fisted slam with a frost quake ahead",             "Pave an ice road to the hero, belly-slide down it",  "On ice: no knockback, and you hit harder\nYou run faster on ice");
            G("ysveld", "ModYsvEmpress",          "The Pale Empress",     "Two fans of five motes, then ten wheel out round you", "Blizzard drifts after the hero",                     "While you live, the blizzard comes more often\nYou run faster on ice");
            // The Geode and the Geode Half on the next line are separate keys. Group files both
            // under "ysveld", and both get lore entries further down.
            G("ysveld", "ModYsvGeode",            "The Geode",            "Dome slam",                                            "Split the seam and fire four crystals in a fan",     "At half health you split into two fast halves\nThree frost pips pin the hero");
            // Geode Half: special None, one-line passive.
            G("ysveld", "ModYsvGeodeHalf",        "Geode Half",           "Dome slam",                                            None,                                                 "Half a Geode: faster, but takes more damage");
            G("ysveld", "ModYsvGlasswing",        "Glasswing",            "Glass scythe slash",                                   "Shut yourself in glass. Three cracks break it",      "Hatch unbroken to heal\nThree frost pips pin the hero");
            G("ysveld", "ModYsvHermit",           "Shard Hermit",         "Two staff jabs, then a flurry ending in frost",        "Plant crystal spikes by the hero",                   "Inside your three crystals he keeps gaining pips\nThree frost pips pin the hero");
            G("ysveld", "ModYsvHoarclaw",         "Hoarclaw",             "Two pincer snaps, then a freezing crush",              "Seize the hero, then hurl him away",                 "Hurled across ice, he slides into the wall\nYou run faster on ice");
            G("ysveld", "ModYsvHoarmoth",         "Hoarmoth",             "Fling a fan of frost motes",                           "Wing gust that knocks the hero far back",            "Gust a hero on ice: he slides much further\nYou run faster on ice");
            // A passive line may open with a condition ("Three pips spooled:"). It is text only
            // and is not parsed.
            G("ysveld", "ModYsvLoom",             "Loom Widow",           "Silk whip cracked along the floor",                    "Spool line: eat his frost pips, heal for each",      "Three pips spooled: your next whip pins at once\nThree frost pips pin the hero");
            G("ysveld", "ModYsvLurker",           "Rime Lurker",          "Two trapdoor bites, then a lunge that holds him",      "Flick two snares by the hero. A step roots him",     "Snares on ice never melt and add two pips\nThree frost pips pin the hero");
            G("ysveld", "ModYsvMatron",           "Widow Matron",         "Rear up and impale the floor ahead",                   "Set two egg sacs by the hero; they soon hatch",      "Impale a wrapped hero for more harm\nThree frost pips pin the hero");
            G("ysveld", "ModYsvOracle",           "Prism Oracle",         "Two prism bolts, then a prism splitting all round",    "Sunburst: your light runs through nearby ice",       "When the prism flares, the ice near you burns\nYou run faster on ice");
            G("ysveld", "ModYsvRimeKnight",       "Rime Knight",          "Two cleaves, then one that freezes ice far ahead",     "Grow two ice plates that each block one hit",        "Your cleave freezes two slabs of floor ahead\nYou run faster on ice");
            G("ysveld", "ModYsvRimeling",         "Rimeling",             "Lunging frost bite",                                   "Spit a frost glob, mid range; may slow",             "Bite a hero with two pips to pin him at once\nThree frost pips pin the hero");
            G("ysveld", "ModYsvShardling",        "Rime Shardling",       "Lunging crystal head-butt",                            "Call an icicle on the hero; it falls a beat later",  "Icicles that land on ice burst into skidding shards\nYou run faster on ice");
            G("ysveld", "ModYsvSilkmoth",         "Silkmoth",             "Two fans of needles, then a flurry of five",           "Dive through the hero",                              "Your dive leaves a streak of ice behind you\nYou run faster on ice");
            G("ysveld", "ModYsvTarantula",        "Hoarfrost Tarantula",  "Two crushing bites, then a lunge that flicks hairs",   "Flick a short cone of frozen hairs",                 "Taking hits shakes Broodlings off your back\nThree frost pips pin the hero");
            G("ysveld", "ModYsvVeilWitch",        "Veil Witch",           "Two ice shards, then one shattering into crystal",     "Crystals grow by the hero, then shatter",            "One crystal, plus one per frost pip on the hero\nThree frost pips pin the hero");
            G("ysveld", "ModYsvWarden",           "Rime Warden",          "Two mace smashes, then a shield rush into a smash",    "Shield rush: shots stop on the shield",              "Challenge: his hits on others do less a while\nThree frost pips pin the hero");
            G("ysveld", "ModYsvWeaver",           "Silk Weaver",          "Two frost bites, then a lunge that ties a silk line",  "Silk line ties the hero to you",                     "Frost beads keep running down your line\nThree frost pips pin the hero");
            // Last of the Ysveld family.
            G("ysveld", "ModYsvWraith",           "Snow Wraith",          "Two claw rakes, then a rush that leaves a vortex",     "Vortex drags the hero in, then bursts",              "A hero close to you keeps gaining pips\nThree frost pips pin the hero");

            // Zhekra.
            G("zhekra", "ModZhkAntlion",          "Pit Antlion",       "Two clamps, then a burst forward that drags him",     "Dig a wide pit: slow out, quick in",                  "In the pit you flick sand: it knocks him inward\nYour death hatches a larva");
            // Zhekra records. Most end with "Your death hatches a larva". Royal Grub and Hive
            // Larva have None as their special and passives without that line.
            G("zhekra", "ModZhkBeetle",           "Resin Beetle",      "Snap that shoves the hero back",                      "Spit resin: roots the hero, leaves a sticky puddle",  "Shove him onto your resin and he sticks\nYour death hatches a larva");
            G("zhekra", "ModZhkBloater",          "Acid Bloater",      "Blow a bubble that pops into acid drops",             "Deflate: zip round the room, leaving acid",           "After you zip you hang limp, then swell back\nYour death hatches a larva");
            G("zhekra", "ModZhkBotfly",           "Botfly Matron",     "Two rams, then a long ram that lays an egg in him",   "Egg dart: implants the hero",                         "Implanted, every hit he takes hatches a larva\nYour death hatches a larva");
            G("zhekra", "ModZhkColossus",         "Chitin Colossus",   "Two gores, then a lunge and crash that leaves resin", "Bulldoze the hero, leaving resin",                    "Tough in front, soft behind\nYour death hatches a larva");
            G("zhekra", "ModZhkDrone",            "Brood Drone",       "Fire a stinger dart that may coat him in acid",       "Dive through the hero, the sting coats him in acid",  "Near death your dive hits hard, and kills you\nYour death hatches a larva");
            G("zhekra", "ModZhkGorger",           "Blood Gorger",      "Two drills, then a bore whose last drill bleeds",     "Pump blood into kin to heal them",                    "A full sac takes more damage and spills on a hit\nYour death hatches a larva");
            G("zhekra", "ModZhkGrub",             "Acid Grub",         "Lunging bite that may coat the hero in acid",         "Spit acid: the hero takes more damage a while",       "Bite a hero in acid to grow tougher each time\nYour death hatches a larva");
            // Royal Grub: special None, one-line passive. Its attack text is the same as Acid
            // Grub's, but name and key differ, so it is a record of its own.
            G("zhekra", "ModZhkGrubling",         "Royal Grub",        "Lunging bite that may coat the hero in acid",         None,                                                  "A larva the Brood Mother fed royal jelly");
            G("zhekra", "ModZhkHive",             "Amber Hive",        "Two comb slams; the third cracks out a swarm",        "Send two slow hornet swarms that sting and Mark",     "His hits spill your amber: in resin you heal\nYour death hatches a larva");
            G("zhekra", "ModZhkHornet",           "Hive Hornet",       "Two stinger volleys, then five down one line",        "Mark the hero: all Zhekra near him swarm",            "Marked, he leaves prints: Zhekra on them run fast\nYour death hatches a larva");
            G("zhekra", "ModZhkHunter",           "Hunting Wasp",      "Two lance stings, then a lunge with a poison sting",  "Rise, circle, Mark the hero, then fly faster",        "Lance a Marked hero to carry him into the swarm\nYour death hatches a larva");
            // Hive Larva: special None, and a two-line passive that is its own rather than the
            // shared tail.
            G("zhekra", "ModZhkLarva",            "Hive Larva",        "Weak bite",                                           None,                                                  "Withers away after a while\nNear the Brood Mother you don't wither");
            G("zhekra", "ModZhkMantis",           "Acid Mantis",       "Double sweeps; the third lunges and snaps an X",      "Open your blades, then snap them shut in an X",       "You cut anything close by, shots too\nYour death hatches a larva");
            G("zhekra", "ModZhkMortar",           "Glue Mortar",       "Lob a glue shell on the hero. It slows, leaves glue", "Lob shells at the hero and the kin near him",         "No kin near him: one shell, slower lobs\nYour death hatches a larva");
            G("zhekra", "ModZhkMother",           "Brood Mother",      "Acid rain round the hero; the third pours twice",     "Frenzy: you and monsters near you speed up",          "Larvae near you live on\nYour death hatches a larva");
            G("zhekra", "ModZhkNasute",           "Nasute",            "Two squirts of glue, then a glue bomb that sticks",   "You and kin near you gain a plate",                   "Hit kin near you and you squirt the hero at once\nYour death hatches a larva");
            G("zhekra", "ModZhkScarab",           "Amber Scarab",      "Bowl your ball at the hero",                          "Kick your ball over your head onto the hero",         "Without your ball, you can only headbutt\nYour death hatches a larva");
            G("zhekra", "ModZhkSiphon",           "Blood Siphon",      "Two needle stabs, then a lunging stab that feeds",    "Dive onto the hero and stab him three times",         "Each stab fills you. Killed full, you heal kin\nYour death hatches a larva");
            G("zhekra", "ModZhkSoldier",          "Hive Soldier",      "Two scythe sweeps",                                   "Scythe Guard: strike whoever steps in, root",         "Nobody came? Your next sweep is faster\nYour death hatches a larva");
            G("zhekra", "ModZhkSpitter",          "Acid Spitter",      "Slide an acid glob that bursts into an acid pool",    "Lay an egg that hatches a biting larva",              "A hit on your full sac bursts it\nYour death hatches a larva");
            G("zhekra", "ModZhkStag",             "Stag Titan",        "Pinch at the jaw tips, at reach",                     "Hook the hero at your tips and toss him up",          "Up close you can only headbutt\nYour death hatches a larva");
            // Last Zhekra record and the last G call. After it, Group holds one family for every
            // key passed to G in this method.
            G("zhekra", "ModZhkSunScarab",        "Sun Scarab",        "Two shoves, then the ball rolls through and dazes",   "Release the ball at him: it cracks on impact",        "Your ball picks up larvae. They jump out at him\nYour death hatches a larva");

            // Lore entries, in the order they are listed.
            V("ModSpinewalker",        "Spinewalker",          "An urchin up on four tall spines. Its eggs float after you through the brine");
            // Lore entries. VaultOrder ends up holding 114 keys in exactly the order of these
            // calls: ModSpinewalker at index 0, ModAnemoneBoxer at index 1, ModZhkGrubling at
            // index 113. Every key here also has a G record above, but V does not check that. The
            // name given here is stored apart from the tip record's name, so the two have to be
            // kept in step by hand.
            V("ModAnemoneBoxer",       "Anemone Boxer",        "A crab boxing with a stinging anemone on each claw. It hops back after each punch");
            V("ModCrownOfThorns",      "Crown of Thorns",      "A spined starfish on two arms. Broken arms crawl to the brine and grow back");
            V("ModBroodUrchin",        "Brood Urchin",         "A bloated urchin queen. Her eggs sit on the floor and burst when the tide comes in");
            // Lore lines are single strings with no \n, so each description is stored as one line.
            V("ModJellySiren",         "Jelly Siren",          "The siren grew a jellyfish bell. Her stinging tentacles trail far behind her");
            V("ModGulperEel",          "Gulper Eel",           "A pelican eel that is all jaw. It swallows you whole, and its full throat is soft");
            V("ModSlimeHag",           "Slime Hag",            "An eyeless hagfish tied in a knot. Its slime gums up your weapons");
            V("ModBelltowerHermit",    "Belltower Hermit",     "A hermit crab carrying a drowned bell tower. Its peals ring through the brine");
            V("ModAnemoneColossus",    "Anemone Colossus",     "A crab so old its shell is a garden of anemones. In the brine they open and sting");
            // Last Belmora lore entry, at index 9. The order here is not the order of the G calls
            // for this family, since VaultOrder follows only V's call order.
            V("ModReefChampion",       "Reef Champion",        "A mantis shrimp prizefighter. It fights in rounds and rests in its corner at the bell");
            // Ghost followers take indexes 10 to 15. Their lore order differs from the
            // alphabetical order of their G records.
            V("ModFodKeener",          "Keener",               "A Banshee's wailing head. Its shriek can slow the hero");
            V("ModFodRevenant",        "Revenant",             "A Sexton's grave ghoul. It claws out of the earth when the hero passes");
            V("ModFodFusebelly",       "Fusebelly",            "A Kindler's tallow bomb on legs. It always goes off in the end");
            V("ModFodGargling",        "Gargling",             "A Mason's stone sentry. It holds its post and spits stones");
            V("ModFodPoppet",          "Poppet",               "A Hexer's voodoo doll. Its pin leaves the hero hexed");
            // The name "Mimic" appears for this key here and on its tip record. The base game's
            // EnemyMimic has no lore entry.
            V("ModFodMimic",           "Mimic",                "A Miser's hoard with teeth. Stronger for every body spent on it");
            // The gold-secret entries run from index 16 to index 22.
            V("ModGoldMimic",          "Coffer Mimic",         "A gilded chest on claw legs that bites the hero and pockets his gold");
            V("ModGoldWarden",         "Vault Warden",         "A strongbox that learned to walk, swinging the key to itself");
            V("ModGoldRegent",         "Gilt Regent",          "The crowned thing from inside the chest. It taxes every hit the hero lands");
            V("ModGoldWyrm",           "Hoard Wyrm",           "A dragon grown fat on its own hoard. Its breath pays in molten gold");
            V("ModGoldVault",          "Vault Colossus",       "A walking bank vault. Every blow it takes is a deposit");
            V("ModGoldSovereign",      "Gilded Sovereign",     "Crowned at last in sapphire and gold. The hero is expected to kneel");
            V("ModGoldTreasurer",      "Grand Treasurer",      "It keeps the hoard's books in gold ink, and puts the hero in debt");
            // Jinx entries start at index 23 and end at index 32 with The Oracle.
            V("ModJinxCardSoldier",    "Card Soldier",         "A playing card on stick legs, with a pike. Aim at it and it turns edge-on");
            V("ModJinxLoadedDie",      "Loaded Die",           "A living die that keeps the face it lands on, and never keeps a one");
            // The name "Ouroboros" is passed again here for ModJinxRoulette. Vault keeps it apart
            // from Tips, so editing one does not change the other.
            V("ModJinxRoulette",       "Ouroboros",            "A serpent coiled round a roulette wheel. The ball calls a colour, the floor erupts");
            V("ModJinxGorgon",         "Gorgon",               "Her hair hisses and her eyes are two red pips. Do not meet them");
            V("ModJinxCardKing",       "Card King",            "The King of Clubs. He blocks behind a raised card, throws cards back and walks at you");
            V("ModJinxHouseOfCards",   "House of Cards",       "A tower of cards three tiers high. Each hit knocks a tier off, and it gets quicker");
            V("ModJinxHighRoller",     "High Roller",          "A demon gambler in a fedora. He bets his chips on a pot and dares you to hit him");
            V("ModJinxTwenty",         "Natural Twenty",       "A twenty-sided die on brass legs. It leaps and rolls. A twenty bursts, a one trips it");
            V("ModJinxNutcracker",     "Nutcracker",           "A wind-up soldier with a lever jaw. When its key stops, it stands rewinding");
            V("ModJinxOracle",         "The Oracle",           "A three-eyed seer. Her ghost acts out her next move just before she does");
            // Kaurn entries take indexes 33 to 42.
            V("ModKrnWireGremlin",     "Wire Gremlin",         "Flicks hot staples, and wires its prey into the circuit");
            V("ModKrnArcLantern",      "Arc Lantern",          "A lamp nobody lit. Its wisps follow you round corners");
            V("ModKrnForgemaster",     "Forgemaster",          "Gathers the rods off the floor and throws them round you");
            V("ModKrnWireWyvern",      "Wire Wyvern",          "Copper wings, a green hide, and breath like a struck wire");
            V("ModKrnFuseSapper",      "Fuse Sapper",          "Too heavy to fly now. Its charges wait for a spark");
            V("ModKrnPolarityWarg",    "Polarity Warg",        "Its mane stands on end. So does everything iron near it");
            V("ModKrnScarabMagus",     "Scarab Magus",         "Opens its shell and lets the lightning drift out");
            V("ModKrnVoltaicPile",     "Voltaic Pile",         "A tower of copper and zinc. Beads of current run along its arcs");
            V("ModKrnTeslaSpire",      "Tesla Spire",          "Any rod near it will do. The bolt comes from the one nearest you");
            V("ModKrnStaticMoth",      "Static Moth",          "Drawn to the forge light. It drinks the lightning out of the rods");
            // Ossivar entries take indexes 43 to 52.
            V("ModOssGravedigger",     "Gravedigger",          "Two spade blows in quick succession bury its victim to the knees");
            V("ModOssBarghest",        "Barghest",             "Leaps over its prey and bites from behind, where it hurts most");
            V("ModOssSpinehook",       "Spinehook",            "Harpoons bone piles and hauls them home, through anyone in the way");
            V("ModOssTombwright",      "Tombwright",           "Raises headstones as walls, then knocks them over like dominoes");
            V("ModOssCoffinBearer",    "Coffin Bearer",        "Whirls a coffin on its chains, and sometimes lets it fly");
            V("ModOssBoneMammoth",     "Bone Mammoth",         "The floor shakes under every step. Its stamp splits the ground in a cross");
            V("ModOssRazorback",       "Razorback",            "Its quills rise one by one as it runs, and fly when it skids");
            V("ModOssCerberus",        "Cerberus",             "Three heads breathe grave gas from both sides at once. The only way out is back");
            V("ModOssChurchGrim",      "Church Grim",          "Falls into its bones once, eyes lit, and rises unless someone stands on them");
            V("ModOssCarrionRoc",      "Carrion Roc",          "Carries its kin through the air and drops them on its prey");
            // The three silver uniques take indexes 53 to 55, in a different order from their G
            // records.
            V("ModSilverMoonwarden",   "Moonwarden",           "A hollow knight with a moon for a face. The fuller its moon, the harder it falls");
            V("ModSilverCometStag",    "Comet Stag",           "A stag of silver and starlight. It runs as a comet, glancing off the walls");
            V("ModSilverAstrarch",     "The Astrarch",         "She marks the floor under the hero, then calls the stars down on it");
            // Statue entries take indexes 56 to 60.
            V("ModStmGrotesque",       "Grotesque",            "A gargoyle that turns to stone, then spits the hits it took back as shards");
            V("ModStmSixfold",         "Sixfold Idol",         "A six-armed temple idol. Each hand holds a different weapon");
            V("ModStmGambit",          "Gambit",               "A knight from a giant's chessboard. It has never once moved in a straight line");
            V("ModStmCaryatid",        "Caryatid",             "A temple maiden who held up a roof for a thousand years. She has columns to spare");
            V("ModStmLachrymosa",      "Lachrymosa",           "A weeping angel from the last gallery. She moves when nobody is looking at her");
            // Sylvene entries take indexes 61 to 71. Not every Sylvene monster with a tip has a
            // lore entry, since the two tables are filled independently.
            V("ModSylStrangler",       "Strangler Vine",       "A braided vine serpent. It lassoes ripe pods and slings them at its prey");
            V("ModSylBloatfly",        "Bloatfly",             "Retches bile from on high. Poison lingers on whoever stands in it");
            V("ModSylBriarChampion",   "Briar Champion",       "Its thorn lance grows with each wound it deals and shrinks when it is hit");
            V("ModSylPuffball",        "Puffball Brute",       "Light as a puffball. Struck into a wall, it bounces straight back");
            V("ModSylCordyceps",       "Cordyceps Saint",      "Its spines seed stalks that drag the host in, then fruit");
            V("ModSylNightshade",      "Nightshade",           "Hides the orchard's pods from sight, and tosses berries that split in three");
            V("ModSylSower",           "The Sower",            "A hornet with a drill for a belly. It plants a row in one pass");
            V("ModSylBriarWyrm",       "Briar Wyrm",           "A bramble serpent whose mace-tail strikes before it and then behind it");
            V("ModSylBlightBellows",   "Blight Bellows",       "A wheezing bellows on wings. Its gas hangs in the air longer");
            V("ModSylCarrionQueen",    "Carrion Queen",        "A fly queen whose droning wings daze anyone caught in the ring");
            // Shambler has both a tip record and a lore entry, and its lore line restates its
            // passive in other words.
            V("ModSylShambler",        "Shambler",             "A corpse the cordyceps won't let die. It staggers on, then bursts into seeds");
            // Umbrael entries take indexes 72 to 81.
            V("ModGlassmoth",          "Glassmoth",            "Wings of leaded glass. Inside its glitter, every echo lands whole");
            V("ModHourglass",          "Hourglass",            "It turns itself over, and the last few moments run back the way they came");
            V("ModArgusMoth",          "Argus Moth",           "A moth of a hundred painted eyes. They follow every shot and draw it in");
            V("ModGlitterswarm",       "Glitterswarm",         "A mirror heart in a whirl of glass moths. Its ghost repeats every rush");
            V("ModPendulum",           "The Pendulum",         "A clock with an eye for a face. Its blade keeps time by itself, and it can stop it");
            V("ModSandWraith",         "Sand Wraith",          "The hourglass broke and its sand stood up. Hits inside its glass land later");
            V("ModSundered",           "The Sundered",         "Torn in two. The pale half trails behind, then rushes home through you");
            V("ModBristleback",        "Bristleback",          "A hound under a thicket of glass nails. It keeps the bolts you shoot at it");
            V("ModGlassWidow",         "Glass Widow",          "A spider of black glass. Her bite leaves a glaze that cracks at the next blow");
            V("ModUndertow",           "The Undertow",         "It lives in a pool of ink that goes wherever it goes, even under a friend's feet");
            // Vhorrul entries take indexes 82 to 91.
            V("ModVhWickworm",         "Wickworm",             "A long grub with five candles down its back. It swims through wax");
            V("ModVhTallowSow",        "Tallow Sow",           "Swollen with rendered fat and eggs. Wax makes her slippery");
            V("ModVhPyreWarden",       "Pyre Warden",          "It keeps the Saint's pyres. Near it the dead never stop burning");
            V("ModVhRenderer",         "Tallow Renderer",      "It boils down what the candles leave, and rides the boil");
            V("ModVhWickHag",          "Wick Hag",             "She sells candles to the dead, and poppets of the living");
            V("ModVhCandleWyrm",       "Candle Wyrm",          "The worm reared up for good. Its mane burns blue at the root");
            V("ModVhFuseScorpion",     "Fuse Scorpion",        "Ash-grey plates on old beeswax. Its tail is a fuse, always lit");
            V("ModVhBroodMother",      "Grub Mother",          "She carries her clutch on her back. The grublings hatch hungry");
            V("ModVhPyreTick",         "Pyre Tick",            "It drank from a pyre until it cracked. The fire still shows through");
            V("ModVhReliquary",        "Votive Reliquary",     "A shrine on roots with a weeping skull. Its oil sets kin alight");
            // Ysveld entries take indexes 92 to 102.
            V("ModYsvLurker",          "Rime Lurker",          "Hides under a lid of frost and flicks silk snares at your feet");
            V("ModYsvHermit",          "Shard Hermit",         "Plants crystal spikes round you. Stand between three and you freeze");
            V("ModYsvLoom",            "Loom Widow",           "Half widow, half woman. Her line winds your frost onto her loom");
            V("ModYsvTarantula",       "Hoarfrost Tarantula",  "A shaggy frost spider. Every few hits shake a Broodling off its back");
            V("ModYsvHoarclaw",        "Hoarclaw",             "Grabs you in two ice pincers and throws you across the room");
            V("ModYsvGlasswing",       "Glasswing",            "A moth of ice glass. Crack her cocoon before she hatches healed");
            V("ModYsvWraith",          "Snow Wraith",          "A shroud of snow and moth wings. Its cold fills your pips up close");
            V("ModYsvWarden",          "Rime Warden",          "The Widow's gatekeeper. Challenged, you hit anything else for less");
            // The Geode is at index 100 and Geode Half at index 102, with Prism Oracle between
            // them, because position follows call order, not relation.
            V("ModYsvGeode",           "The Geode",            "A walking geode. At half health it splits into two smaller halves");
            V("ModYsvOracle",          "Prism Oracle",         "Sits on a floating prism. Her light runs through the ice");
            V("ModYsvGeodeHalf",       "Geode Half",           "Half of a split Geode. Faster, and its crystal heart is exposed");
            // Zhekra entries take indexes 103 to 113.
            V("ModZhkSiphon",          "Blood Siphon",         "A drone grown to drink. Killed full of blood, it bursts and heals its kin");
            V("ModZhkScarab",          "Amber Scarab",         "Rolls a ball of resin and bowls or hurls it. Without its ball it is almost harmless");
            V("ModZhkBloater",         "Acid Bloater",         "Floats on its own acid. It vents and zips round the room, then hangs limp");
            V("ModZhkAntlion",         "Pit Antlion",          "Sits at the bottom of a sliding sand pit and flicks back whatever climbs");
            V("ModZhkHunter",          "Hunting Wasp",         "A blue spider wasp. It stings marked prey and carries it off to the swarm");
            V("ModZhkGorger",          "Blood Gorger",         "A sac of stolen blood on stilt legs. It pumps the blood into its kin");
            V("ModZhkBotfly",          "Botfly Matron",        "Lays its egg in the hero. Every blow he takes while it is in him hatches a larva");
            V("ModZhkMortar",          "Glue Mortar",          "Its head is a barrel. It shells the hero through its kin, who spot for it");
            V("ModZhkStag",            "Stag Titan",           "Antler jaws longer than its body. They toss the hero up, but can't reach in close");
            V("ModZhkSunScarab",       "Sun Scarab",           "Rolls a glowing amber ball full of larvae and lets them out on the hero");
            // The final V call appends ModZhkGrubling at index 113. A later V with any key already
            // listed would change only its text, not its position.
            V("ModZhkGrubling",        "Royal Grub",           "A larva the Brood Mother fed on royal jelly until it grew into an Acid Grub");
        }
    }
}
