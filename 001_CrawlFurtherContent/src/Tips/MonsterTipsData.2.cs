/*
 * Builds static string-keyed tables of monster tip text once, in the static constructor, and
 * answers lookups through TryGet. Base-game enemies and boss parts go into Tips through T, variant
 * keys are pointed at a shared entry through A into Alias, and AddGenerated then adds the
 * Mod-prefixed monsters, gives each a Group label, and records flavour lines in Vault with their
 * listing order in VaultOrder. TryGet follows at most one alias hop before reading Tips, and it
 * never consults Group or Vault. The runtime runs the static constructor before any member is
 * first used, so every table is already full when read. The readonly fields fix only the
 * references; the dictionaries and the list themselves stay writable.
 */
using System.Collections.Generic;
using CrawlFurther.UI;

namespace CrawlFurther.Content.Tips
{
	/// <summary>
	/// The tip text for each monster: its name, attack, special and passive.
	///
	/// Where a monster shares a tip with another, it points at it with an alias
	/// rather than keeping a copy, so editing a line means editing one place.
	/// </summary>
	public static class MonsterTipsData
	{
		/// <summary>
		/// Maps a key to its tip; inside this class it is written only through T. The default
		/// string comparer makes keys exact and case-sensitive, so "enemygnome" does not find
		/// "EnemyGnome". Reading this dictionary directly skips Alias, so a variant key such as
		/// "EnemySlime2RedLarge" has no entry here and is found only through TryGet.
		/// </summary>
		public static readonly Dictionary<string, MonsterTip> Tips = new Dictionary<string, MonsterTip>();

		/// <summary>Variant key -> the key whose tip it shares.</summary>
		public static readonly Dictionary<string, string> Alias = new Dictionary<string, string>();

		/// <summary>Monster key -> the group it belongs to.</summary>
		public static readonly Dictionary<string, string> Group = new Dictionary<string, string>();

		/// <summary>
		/// Stores one tip under key and builds a fresh MonsterTip from the four strings on every
		/// call, so no two keys share an instance even when their text is identical. Leaving
		/// passive out passes null, which is not the same as the None constant: None is the visible
		/// word "none", while null is no string at all. Every call in the static constructor body
		/// omits passive, so all bestiary and base boss entries store null there; the generated
		/// entries pass either a passive text or an explicit null.
		/// </summary>
		private static void T(string key, string name, string attack, string special, string passive = null)
		{
			// The indexer is used instead of Add, so a key that is already present is replaced
			// without an exception and the last T call for a key wins. Because AddGenerated runs
			// after the bestiary and boss entries, a generated entry that reused one of their keys
			// would replace the earlier tip with no warning.
			Tips[key] = new MonsterTip(name, attack, special, passive);
		}

		/// <summary>
		/// Records a one-hop redirect from a variant key to the key whose tip it shares. Nothing
		/// checks that sameAs has a tip or is not itself an alias. TryGet resolves exactly one hop,
		/// so with A("x", "y") and A("y", "z") a lookup of "x" reads Tips["y"] and fails unless "y"
		/// has its own tip. Every A call in this class targets a key that T fills, so each one
		/// resolves in a single hop.
		/// </summary>
		private static void A(string key, string sameAs)
		{
			// Indexer assignment again, so a second A for the same key replaces the first target
			// instead of throwing. Whether an alias is declared before or after its target's T
			// call makes no difference, because TryGet resolves it only at lookup time.
			Alias[key] = sameAs;
		}

		/// <summary>
		/// The literal text stored as the special for monsters that have none. It is a real string
		/// and not null, so a tip built with it still carries a special. The boss part entries
		/// write longer hints such as "none, aim with movement" inline instead of using this
		/// constant.
		/// </summary>
		private const string None = "none";

		/// <summary>
		/// Runs once, before the first access to any static member, and the runtime makes
		/// concurrent first callers wait for it to finish. Static field initializers run in textual
		/// order before this body, including those for Vault and VaultOrder declared further down,
		/// so every collection already exists when T, A, V and the Group writes run. The steps go
		/// bestiary, aliases, boss parts, then AddGenerated, and since T overwrites, a later step
		/// wins any key clash. An exception thrown here would surface as a
		/// TypeInitializationException and leave the type unusable for the rest of the process.
		/// </summary>
		static MonsterTipsData()
		{
			// ----- bestiary ----------------------------------------------------
			T("EnemyGnome",                       "Gnome",                   "Lunge in and stab up close",                          "Drop a bear trap that snaps shut on the hero");
			// Like the Gnome entry above, each bestiary entry gives key, shown name, attack and
			// special. For most of them the special names a second move; from EnemyFodderMushroom
			// on, the smaller monsters pass None instead. No entry in this block passes a passive,
			// so each stores null there.
			T("EnemyGoblin",                      "Goblin",                  "Throw a fast dagger",                                 "Toss a bomb that explodes and stuns");
			// The two forest shaman variants share an attack but not a special, so each needs its
			// own T call; an alias would share the whole tip, special included. The underscore
			// suffix is part of the key string and must match exactly in a lookup.
			T("EnemyForestShaman_Shield",         "Shield Shaman",           "Blow a fast dart",                                    "Drop a spiked shield that knocks the hero back");
			T("EnemyForestShaman_Turret",         "Totem Shaman",            "Blow a fast dart",                                    "Plant a totem turret that lasts a while");
			T("EnemyOrc",                         "Orc",                     "Two-hit sword combo",                                 "Dodge roll, invulnerable while rolling");
			// Names and texts in these calls are shown as given; T applies no formatting, trimming
			// or checks to them, so a typo in a key makes that entry unreachable under the
			// intended key rather than failing.
			T("EnemyTroll",                       "Troll",                   "Heave a boulder that shakes the ground",              "Ground pound that leaves the hero dizzy");
			T("EnemySmallDragon",                 "Dragon",                  "Spit a fireball",                                     "Breathe a long stream of fire");
			T("EnemyCapraDemon",                  "Capra Demon",             "Fast claw combo, the last hit slams down",            "Long charge along the dotted line, stuns");
			T("EnemyGiantRat_Fireball",           "Giant Rat",               "Leaping bite",                                        "Spit a fireball that rolls along the floor");
			T("EnemyRatman",                      "Ratman",                  "Claw swipe",                                          "Slash, then throw a fast blade");
			T("EnemySatyrWarrior",                "Satyr Archer",            "Hold to aim, release a very fast arrow",              "Invulnerable dash");
			T("EnemyWildShaman",                  "Wild Shaman",             "Throw a small rolling fireball",                      "Throw a rat ball that hatches a tiny rat");
			T("EnemyMinotaur",                    "Minotaur",                "Heavy axe swing",                                     "Charge along the dotted line, stuns on hit");
			// Same pattern as the shamans: both spider variants have the same attack text but
			// differ in their special, so they are separate entries, and each gets its own
			// Challenge alias further down.
			T("EnemyGiantSpider_Standard",        "Giant Spider",            "Quick bite",                                          "Run and lay a web trail that roots the hero");
			T("EnemyGiantSpider_SpitWebs",        "Web Spitter",             "Quick bite",                                          "Spit five web balls that root the hero");
			T("EnemyScorpion",                    "Scorpion",                "Fast lunging pincer",                                 "Spit goo that sticks the hero to the floor");
			T("EnemyDemonSnake",                  "Demon Snake",             "Spit two bouncing fireballs",                         "One big bouncing fireball that stuns");
			T("EnemyDemonMouth",                  "Demon Mouth",             "Slide forward biting, leaves poison goo",             "Spit an egg that hatches a little mouth");
			T("EnemyDemonLord",                   "Demon Lord",              "Fly up and crash down in a stunning shockwave",       "Charge and grab the hero for big damage");
			T("EnemyDemonQueen",                  "Demon Queen",             "Rapid fireballs",                                     "Throw three bombs that land in a line");
			// Three tadpole variants: the first two share the slow spear attack and differ in the
			// dive dash special, while the giant one differs in both fields. Sharing one field is
			// not enough for an alias, which covers the whole tip.
			T("EnemyStingerTadpole_Standard",     "Stinger Tadpole",         "Fire a slow spear",                                   "Dive under and dash, invulnerable");
			T("EnemyStingerTadpole_GroundSpears", "Spear Tadpole",           "Fire a slow spear",                                   "Dive dash that leaves spike holes behind");
			T("EnemyStingerTadpole_Giant",        "Giant Tadpole",           "Lash out with its tongue",                            "Dive dash that leaves a line of spikes");
			T("EnemyMindflayer_Teleport",         "Mindflayer",              "Tentacle lash",                                       "Teleport, hurting what is at both ends");
			T("EnemyOctopusHead",                 "Octopus Head",            "Heavy tentacle lash",                                 "Send a tentacle line along the floor, stuns");
			T("EnemyBirdAbomination",             "Bird Abomination",        "Slam down, shockwaves stun and spread",               "Charge and grab the hero");
			T("EnemyBlobfish",                    "Blobfish",                "Chomp that stuns",                                    "Slide forward leaving a trail of harmful slime");
			T("EnemyFishWizard",                  "Fish Wizard",             "Cast a fireball",                                     "Place a turret that shoots bubbles for a while");
			T("EnemyGiantBlobfish",               "Giant Blobfish",          "Huge chomp that stuns",                               "Invulnerable dodge roll");
			T("EnemyTentacleGlutton",             "Tentacle Glutton",        "Dash through the hero biting, leaves ink",            "Big bite that stuns");
			T("EnemyTinyFish",                    "Tiny Fish",               "Blow a bouncing bubble",                              "Invulnerable slide that leaves poison goo");
			// The flying eye variants differ in attack only; four of them store the same special
			// text, "Invulnerable dash", each in its own MonsterTip, so a change to that wording
			// has to be made on each of those lines.
			T("EnemyFlyingEye_Dodge",             "Flying Eye",              "Cry a tear shot",                                     "Invulnerable dash");
			T("EnemyEyeBaby",                     "Eye Baby",                "Cry a tear shot",                                     "Dash, leaving a rune that heals monsters");
			T("EnemyFlyingEye_Rapidfire",         "Rapid-fire Eye",          "Fire a long stream of small tears",                   "Invulnerable dash");
			T("EnemyFlyingEye_Red",               "Red Eye",                 "Fire a laser beam, turn slowly to sweep it",          "Invulnerable dash");
			T("EnemyFlyingEyeBomber",             "Bomber Eye",              "Shoot an eyeball that explodes",                      "Invulnerable dash");
			// Each of these entries is self-contained: text is never looked up from another key at
			// runtime except through Alias, so two monsters with similar moves keep separate
			// strings.
			T("EnemyBeholder",                    "Beholder",                "Hold a long eye beam that pushes the hero back",      "Dash bite that stuns");
			T("EnemyEyelessBeast",                "Eyeless Beast",           "Your floating eye fires a burst of bolts",            "Long invulnerable dodge");
			T("EnemyGargoyle",                    "Gargoyle",                "Throw a stone bolt",                                  "Turn to stone: invulnerable, blocks hits");
			T("EnemyForestSprite",                "Forest Sprite",           "Hop back, leaving a puddle that slows",               "Suck the hero in toward you");
			T("EnemyGhostGirl",                   "Ghost Girl",              "Fling your floating flame, steer with move",          "Place a rune that heals monsters in it");
			T("EnemyGhostGirl_Dark",              "Dark Ghost Girl",         "Fling your dark flame, steer with move",              "Fire a zap that chains forward three times");
			T("EnemyWitch",                       "Witch",                   "Bouncing magic zap",                                  "Zap that turns the hero into a frog");
			T("EnemyFacelessShaman",              "Faceless Shaman",         "Bouncing orb that bursts on the floor",               "Teleport, invulnerable");
			T("EnemyPrincess",                    "Princess",                "Hold to aim, release a fast zap",                     "Place a rune that doubles monster damage");
			T("EnemyPriestess",                   "Priestess",               "Cast a big bouncing rune that stuns",                 "Teleport, invulnerable");
			T("EnemyGhoul",                       "Ghoul",                   "Spit goo that leaves slowing puddles",                "Raise a zombie from the ground");
			T("EnemyMushroom",                    "Mushroom",                "Burrow (unhittable), leaving poison goo",             "Launch a spore that grows a little mushroom");
			T("EnemySlimeMonk_Mushroom",          "Mushroom Monk",           "Spread a pool of poison slime",                       "Throw a heavy rune");
			T("EnemySlimeMonk_Ice",               "Ice Monk",                "Speed burst, leaving a trail of ice spikes",          "Throw an ice rune");
			T("EnemySkeleton",                    "Skeleton",                "Sword swipe",                                         "Throw a bouncing bone");
			// The shockwave and flame archers share an attack text and differ only in their
			// special, which keeps them as two entries instead of an alias.
			T("EnemySkeletonArcher_Shockwave",    "Skeleton Archer",         "Hold to aim, release a fast arrow",                   "Stomp a big shockwave that knocks back");
			T("EnemySkeletonArcher_Flame",        "Flame Archer",            "Hold to aim, release a fast arrow",                   "Fire two flaming arrows that stun");
			T("EnemySkeletonPirate",              "Skeleton Pirate",         "Lunging cutlass slash",                               "Raise a guard that blocks hits for a moment");
			T("EnemySkeletonMage",                "Skeleton Mage",           "Rapid magic bolts",                                   "Spread a ring of harmful slime");
			// The special here repeats the attack's homing orb and adds the smoke burst;
			// EnemyTutorialSkeletonPope below copies only the name and attack.
			T("EnemySkeletonPope",                "Skeleton Pope",           "Fire a homing orb",                                   "Homing orb plus a burst of poison smoke");
			T("EnemySkeletonGiantShield",         "Giant Shield Skeleton",   "Heavy sword strike that stuns",                       "Block with the shield, then throw the sword");
			T("EnemyDarkServant",                 "Dark Servant",            "Claw swipe",                                          "Hop back and throw a dark bolt");
			T("EnemyDarkHaunt",                   "Dark Haunt",              "Strafe and fire three bolts",                         "Fast invulnerable dash");
			T("EnemyDarkExecutioner_Boomerang",   "Dark Executioner",        "Huge axe strike that stuns",                          "Throw the axe, it comes back like a boomerang");
			T("EnemyDarkGuardian",                "Dark Guardian",           "Three-hit combo ending in a shockwave",               "Giant hands burst up from the floor");
			// The shown name is the second argument, not derived from the key; this entry's key
			// and shown name do not match word for word, and lookups use only the key.
			T("EnemyIRSman",                      "Taxman",                  "Throw paperwork that stuns the hero",                 "Fire a long red-tape beam");
			T("EnemyGaben",                       "Gaben",                   "Rising uppercut that launches the hero",              "Transform: stunning blast, then knife combo");
			T("EnemyMimic",                       "Mimic",                   "Scatter gold coins as bait",                          "Huge bite that stuns");
			// Repeats the attack and special text of EnemyGoblin as its own copy with its own
			// shown name, not as an alias, so editing the goblin's wording leaves this entry as it
			// was.
			T("EnemyStrongGnome",                 "Strong Gnome",            "Throw a fast dagger",                                 "Toss a bomb that explodes and stuns");
			T("EnemyMiniWilderbeast",             "Mini Wildebeest",         "Claw swipe",                                          "Hop back and throw a bolt");
			// From here to EnemyTentacleBoss_Bomber each entry passes None, so the stored special
			// is the word "none" while passive stays null.
			T("EnemyFodderMushroom",              "Little Mushroom",         "Burrow (unhittable), leaving poison goo",             None);
			T("EnemyTinyRatFodder",               "Tiny Rat",                "Leaping bite",                                        None);
			T("EnemyFodderDemonMouth",            "Little Mouth",            "Slide forward biting, leaves poison goo",             None);
			T("EnemyFodderZombie",                "Zombie",                  "Slow claw swipe",                                     None);
			// Folds both of the Eye Baby's moves into the attack text, since this entry's special
			// is None and has no room for the dash.
			T("EnemyFodderEyeBaby",               "Little Eye",              "Tear shot, or a dash that leaves a healing rune",     None);
			// Slime and Big Slime keep the same attack text under separate keys; the coloured
			// slime aliases further down point at one or the other by size, and the tutorial slime
			// aliases all point at this medium one.
			T("EnemySlimeMedium",                 "Slime",                   "Spit three small slime blobs",                        None);
			T("EnemySlimeLarge",                  "Big Slime",               "Spit three small slime blobs",                        None);
			// Shares name and attack with EnemySkeletonPope but stores None as its special, which
			// is why it is its own entry and not an alias of that key.
			T("EnemyTutorialSkeletonPope",        "Skeleton Pope",           "Fire a homing orb",                                   None);
			// The three hydra head keys carry the same move text as the BossHydra/TrapA to TrapC
			// entries further down, except that the boss fire head reads "long stream"; the boss
			// parts also put a control hint in the special, where these store "none".
			T("EnemyHydraHeadA",                  "Fire Head",               "Aim and breathe a stream of fire",                    None);
			T("EnemyHydraHeadB",                  "Frost Head",              "Spit frost globs that linger on the floor",           None);
			T("EnemyHydraHeadC",                  "Goo Head",                "Spit goo that leaves burning puddles",                None);
			// These texts describe the monster to the player inside the string itself; T stores
			// them verbatim, so parenthetical notes like this are shown as part of the attack.
			T("EnemyCageDemon",                   "Cage Demon",              "A short swing (unused monster, no damage)",           None);
			T("EnemyHunchback",                   "Hunchback",               "A short swing (unused monster, no damage)",           None);
			// Last bestiary entry; the alias block follows, and nothing between them depends on
			// the order of the two blocks.
			T("EnemyTentacleBoss_Bomber",         "Kourok Bomber",           "Swell up and burst in a stunning blast",              None);

			// same monster under another name or class, sharing the tip
			A("EnemyBlobfishChallenge",                "EnemyBlobfish");
			// Like the Blobfish alias above, each Challenge or Tutorial key here points at a key
			// that T fills earlier, so TryGet resolves it in one hop and shows exactly the same
			// text as the base monster.
			A("EnemyGiantSpider_StandardChallenge",    "EnemyGiantSpider_Standard");
			A("EnemyGiantSpider_SpitWebsChallenge",    "EnemyGiantSpider_SpitWebs");
			// Tutorial keys reuse the full tip of their base monster, shown name included; if a
			// tutorial variant ever needs different wording it has to become its own T entry,
			// since an alias cannot override a single field.
			A("EnemyTutorialBirdAbomination",          "EnemyBirdAbomination");
			A("EnemyTutorialDarkHaunt",                "EnemyDarkHaunt");
			// Three tutorial slime keys point at the same target; many keys may share one target,
			// and each is a separate Alias entry.
			A("EnemyTutorialGreenSlime",               "EnemySlimeMedium");
			A("EnemyTutorialGreenSlimeFinal",          "EnemySlimeMedium");
			A("EnemyTutorialGreenSlimeRound2",         "EnemySlimeMedium");
			foreach (var colour in new[] { "1Blue", "2Red", "3Green", "4Yellow" })
			{
				// Builds the key by concatenation: for "2Red" this gives "EnemySlime2RedMedium",
				// aliased to "EnemySlimeMedium". Four colours times two sizes adds eight aliases
				// in all.
				A("EnemySlime" + colour + "Medium", "EnemySlimeMedium");
				// The same colour string builds the large key, for example
				// "EnemySlime4YellowLarge" pointing at "EnemySlimeLarge". A colour missing from
				// the array, or a key written without the leading digit, gets neither an alias nor
				// a tip.
				A("EnemySlime" + colour + "Large",  "EnemySlimeLarge");
			}

			// ----- bosses: one tip per mouth / head / limb ----------------------
			// A boss has no single move, it has the trap behind each part you
			// strike, so the tip is for that part.

			// Hydra (Ghidraak)
			T("BossHydra/TrapA",                "Ghidraak - Fire Head",    "Aim and breathe a long stream of fire",               "none, aim with movement");
			// Like TrapA above, boss part keys join the boss and the part with a slash, and TryGet
			// matches the whole string including the slash. For these parts the special column
			// holds a control hint instead of a second move, and passive is left null.
			T("BossHydra/TrapB",                "Ghidraak - Frost Head",   "Spit frost globs that linger on the floor",           "none, aim with movement");
			// The three hydra trap texts are independent of the EnemyHydraHead keys in the
			// bestiary; changing one set does not change the other.
			T("BossHydra/TrapC",                "Ghidraak - Goo Head",     "Spit goo that leaves burning puddles",                "none, aim with movement");

			// Octopus (Kourok)
			T("BossTentacleBlob/TentacleL",     "Kourok - Left Tentacle",  "Lob a bubble that traps the hero",                    "none, aim with movement");
			// The octopus parts follow the same shape as the hydra: one key per part for the left
			// tentacle, right tentacle and eye, each with the aim hint as its special.
			T("BossTentacleBlob/TentacleR",     "Kourok - Right Tentacle", "Throw slime bombs that leave harmful goo",            "none, aim with movement");
			// The eye part key ends in "/Eye"; the generated Pandemonium boss further down uses
			// the same part suffixes under its own prefix, so the two bosses never clash.
			T("BossTentacleBlob/Eye",           "Kourok - Eye",            "Fire a sweeping eye beam",                            "none, aim with movement");

			// Tezekcal: head plus its limbs
			T("BossBurriedStatue_P1",           "Tezekcal - Head",         "Steer the crosshair, drop a heavy bomb",              "none, wait for the head to recharge");
			// The statue keys are written in the order P1, P2, P4, P5, P8, P3, P7, P6, P9; order
			// has no effect on dictionary lookups, only the exact key matters. The head entry
			// above is the only statue part whose hint says to wait for a recharge; the limbs
			// carry the aim hint.
			T("BossBurriedStatue_P2",           "Tezekcal - Left Arm",     "Stab the floor, stuns on hit",                        "none, aim with movement");
			T("BossBurriedStatue_P4",           "Tezekcal - Right Arm",    "Slap the floor, stuns on hit",                        "none, aim with movement");
			T("BossBurriedStatue_P5",           "Tezekcal - Left Leg",     "Stomp the floor, stuns on hit",                       "none, aim with movement");
			T("BossBurriedStatue_P8",           "Tezekcal - Right Leg",    "Stomp the floor, stuns on hit",                       "none, aim with movement");
			// The high and low hand parts store identical attack text under separate keys, so both
			// must be edited together to keep them in step.
			T("BossBurriedStatue_P3",           "Tezekcal - High Hand",    "Fire a beam of magic from the hand",                  "none, aim with movement");
			T("BossBurriedStatue_P7",           "Tezekcal - Low Hand",     "Fire a beam of magic from the hand",                  "none, aim with movement");
			T("BossBurriedStatue_P6",           "Tezekcal - Orb Spout",    "Roll an orb that leaves a barrier behind",            "none, aim with movement");
			T("BossBurriedStatue_P9",           "Tezekcal - Spitter",      "Shoot short-range bolts",                             "none, aim with movement");
			// The loop runs i from 1 through 5 inclusive, adding BossBurriedStatue_SummonedArm1 to
			// SummonedArm5, each with its own MonsterTip of identical text; None makes the special
			// "none". A sixth arm key would find no tip.
			for (var i = 1; i <= 5; i++)
				T("BossBurriedStatue_SummonedArm" + i, "Tezekcal - Summoned Arm", "Fire one bolt, then you are let go",           None);

			// Runs last so its entries come after every bestiary and boss entry; any key it reused
			// would overwrite theirs. It is also the only place in this class that writes Group
			// and Vault.
			AddGenerated();
		}

		/// <summary>
		/// Looks up a tip, following an alias first if the key has one.
		/// </summary>
		public static bool TryGet(string key, out MonsterTip tip)
		{
			// Replaces the key with its alias target when one exists, one hop only. The null check
			// comes first because Dictionary.TryGetValue throws ArgumentNullException on a null
			// key. Example: "EnemySlime1BlueLarge" becomes "EnemySlimeLarge", while "EnemyGnome"
			// has no alias and stays as it is.
			if (key != null && Alias.TryGetValue(key, out var same)) key = same;
			// Checks null again because A does not reject a null target, and an alias to null
			// would otherwise make this lookup throw. A key with no tip, such as an unknown name
			// or an alias to a missing key, falls through to the failure path.
			if (key != null && Tips.TryGetValue(key, out tip)) return true;
			// An out parameter must be assigned on every path, and the null-key path never reached
			// TryGetValue, so tip is set here. For a class this is null and for a struct it has
			// all-default fields, so callers should go by the returned bool rather than the tip.
			tip = default(MonsterTip);
			// False means neither the key nor its alias target had a tip; the lookup never falls
			// back to the original key after following an alias.
			return false;
		}

		// ----- vault -------------------------------------------------------------

		public static readonly Dictionary<string, KeyValuePair<string, string>> Vault =
			new Dictionary<string, KeyValuePair<string, string>>(); // enemy -> {name, flavour}

		/// <summary>Listing order for the vault.</summary>
		public static readonly List<string> VaultOrder = new List<string>();

		private static void V(string key, string name, string line)
		{
			// Adds the key to VaultOrder only the first time it is seen, so a repeated V for a key
			// updates its text in place and keeps its first position, with no duplicate in the
			// list. Example: V("a", ...), V("b", ...), V("a", ...) leaves VaultOrder as a, b, with
			// a's name and line taken from the third call. The list's count therefore equals the
			// number of distinct keys passed here.
			if (!Vault.ContainsKey(key)) VaultOrder.Add(key);
			// The pair's Key is the shown name and its Value the flavour line. The name is a
			// separate string from the one given to T, so renaming a monster means changing it in
			// both places.
			Vault[key] = new KeyValuePair<string, string>(name, line);
		}

		/// <summary>Tips and groups for the added monsters, then their vault lines.</summary>
		private static void AddGenerated()
		{
			// ----- belmora -----
			T("ModAbyssKraken", "Abyss Kraken", "Two arms slam the floor ahead; may slow", "Arms burst under the hero and from brine; they root", "With three arms up, your head is open\nYou heal in brine"); Group["ModAbyssKraken"] = "belmora";
			// Like the Abyss Kraken entry above, each generated entry puts the T call and the
			// Group write on one line; both take the key as a literal, so the two copies must stay
			// identical or the Group entry names a key with no tip. Passive text here holds two
			// lines split by a newline escape, and in this group the second line, "You heal in
			// brine", is written out on every entry rather than stored once.
			T("ModAnemoneBoxer", "Anemone Boxer", "One-two punch with anemone gloves; may poison", "Hop in with poison jabs", "After every punch you hop back out of reach\nYou heal in brine"); Group["ModAnemoneBoxer"] = "belmora";
			T("ModAnemoneColossus", "Anemone Colossus", "Both pincers hammer the floor ahead", "Flick two anemone buds by the hero: they sting", "In brine your garden opens and stings all round\nYou heal in brine"); Group["ModAnemoneColossus"] = "belmora";
			T("ModBarnacleCrab", "Barnacle Crab", "Heavy claw pinch, melee", "Shell up and gain a plate", "You scuttle sideways faster: circle in\nYou heal in brine"); Group["ModBarnacleCrab"] = "belmora";
			T("ModBellDiver", "Bell Diver", "Anchor slam; a quake ring ahead knocks back", "Chain hook: reels the hero in on a hit", "A missed hook anchors: you haul yourself to it\nYou heal in brine"); Group["ModBellDiver"] = "belmora";
			T("ModBellHermit", "Bell Hermit", "Lunging claw crush with big knockback", "Bell down: take far less damage, hits ring out", "Brine fills your bell; Bell Down pours it out\nYou heal in brine"); Group["ModBellHermit"] = "belmora";
			T("ModBellUrchin", "Bell Urchin", "Curl up and roll at the hero; may bleed", "Fire a ring of spines all round you", "In brine your tube feet grip: no knockback\nYou heal in brine"); Group["ModBellUrchin"] = "belmora";
			T("ModBelltowerHermit", "Belltower Hermit", "Crusher claw snap with big knockback", "Five peals march out to the hero; may stun", "A peal in brine rings through it: stuns all in it\nYou heal in brine"); Group["ModBelltowerHermit"] = "belmora";
			T("ModBrineLamprey", "Brine Lamprey", "Rasping bite; may bleed", "Lunge along the floor", "A lunge that lands latches on, then rasps again\nYou heal in brine"); Group["ModBrineLamprey"] = "belmora";
			T("ModBroodUrchin", "Brood Urchin", "Spit a fan of three spines", "Lob eggs that burst when the tide comes", "When the tide comes in, every egg bursts in spines\nYou heal in brine"); Group["ModBroodUrchin"] = "belmora";
			T("ModCrownOfThorns", "Crown of Thorns", "Lash an arm down ahead; may bleed", "Fling a thorn per arm left; they stick and bleed", "Broken-off arms crawl to brine and regrow\nYou heal in brine"); Group["ModCrownOfThorns"] = "belmora";
			T("ModDrownedBell", "The Drowned Bell", "Toll: a heavy ring just ahead; may stun", "Cast the Bell at the hero; it lands in brine", "Bell off: faster, but hits hurt more\nYou heal in brine"); Group["ModDrownedBell"] = "belmora";
			// The Group indexer overwrites like T, so a key written twice keeps its last group;
			// group names are plain strings compared exactly, so "Belmora" and "belmora" would
			// count as two groups.
			T("ModDrownedCaptain", "Drowned Captain", "Gaff slash that hauls the hero in; may bleed", "Grapple Swing: swing across (can't be hit), boot", "A hero you haul or kick into brine is held under\nYou heal in brine"); Group["ModDrownedCaptain"] = "belmora";
			T("ModGulperEel", "Gulper Eel", "Wide jaw scoop just ahead", "Unhinge, then swallow the hero whole and spit him", "Full pouch: slow and vulnerable\nYou heal in brine"); Group["ModGulperEel"] = "belmora";
			T("ModJellySiren", "Jelly Siren", "Tentacle lash ahead; may slow", "Jet Pulse: circle the hero, leaving sting rings", "Your long tentacles trail behind: they sting\nYou heal in brine"); Group["ModJellySiren"] = "belmora";
			T("ModLurefish", "Lurefish", "Snap forward and bite, short range", "Cast your lure: tug the hero in, then bite", "Hold back: a brighter lure tugs from further away\nYou heal in brine"); Group["ModLurefish"] = "belmora";
			T("ModReefChampion", "Reef Champion", "Rising uppercut with a club fist", "Haymaker: wind up, one punch that knocks far back", "Now and then the bell rings: rest, heal, speed up\nYou heal in brine"); Group["ModReefChampion"] = "belmora";
			T("ModSaltSiren", "Salt Siren", "Water bolt, long range; may slow", "Song: tug the hero to you, brine wells under him", "Your song drags nearby brine pools to the hero\nYou heal in brine"); Group["ModSaltSiren"] = "belmora";
			T("ModSlimeHag", "Slime Hag", "Rasping bite that ties you in a knot", "Spew slime that slows the hero's shots", "A bite that lands twists into a second bite\nYou heal in brine"); Group["ModSlimeHag"] = "belmora";
			T("ModSpinewalker", "Spinewalker", "Spear the floor just ahead with a stilt", "Drop spined eggs that burst as he nears", "Your eggs drift after the hero in brine\nYou heal in brine"); Group["ModSpinewalker"] = "belmora";
			T("ModTideMatriarch", "Tide Matriarch", "Trident thrust that also flings a coral shard", "Riptide Lanes: currents from brine carry him to you", "No brine near? You call the tide in early\nYou heal in brine"); Group["ModTideMatriarch"] = "belmora";

			// ----- bosses -----
			T("ModBossLeviathan/TrapA", "Leviathan - Brine Head", "Aim a long jet of brine; may slow the hero", "none, aim with movement", null); Group["ModBossLeviathan/TrapA"] = "bosses";
			// Like TrapA above, these boss parts pass an explicit null passive, the same value T
			// uses when passive is left out, and keep the control hint in the special column like
			// the base-game boss parts.
			T("ModBossLeviathan/TrapB", "Leviathan - Hook Head", "Spit globs; the hooks pull the hero in", "none, aim with movement", null); Group["ModBossLeviathan/TrapB"] = "bosses";
			T("ModBossLeviathan/TrapC", "Leviathan - Spit Head", "Spit globs that land as slowing brine", "none, aim with movement", null); Group["ModBossLeviathan/TrapC"] = "bosses";
			// The Pandemonium parts reuse the Eye, TentacleL and TentacleR suffixes of the base
			// octopus boss keys under their own Mod prefix, so their keys never collide with the
			// base ones.
			T("ModBossPandemonium/Eye", "Pandemonium - Eye", "Sweep a golden spotlight beam", "none, aim with movement", null); Group["ModBossPandemonium/Eye"] = "bosses";
			T("ModBossPandemonium/TentacleL", "Pandemonium - Left Tentacle", "Roll juggling balls that burst in confetti; may stun", "none, aim with movement", null); Group["ModBossPandemonium/TentacleL"] = "bosses";
			T("ModBossPandemonium/TentacleR", "Pandemonium - Right Tentacle", "Throw dice that burst in confetti", "none, aim with movement", null); Group["ModBossPandemonium/TentacleR"] = "bosses";

			// ----- ghosts: blobs -----
			T("ModBlobBrute", "Brute Blob", "Heavy lunging body slam", "Ghost button: Bounce, hop and land in a ring", "Fused from two Gels. It never fuses again\nBack leaves it. Left alone, it uses its special"); Group["ModBlobBrute"] = "ghosts";
			// Gel Blob passes None as its special but still has a two-line passive, unlike the
			// bestiary entries, where None always comes with a null passive.
			T("ModBlobGel", "Gel Blob", "Lunging body slam", None, "The Binder's own blob, earned by its challenge.\nThe ghost button fuses Gels into bigger blobs"); Group["ModBlobGel"] = "ghosts";
			T("ModBlobKing", "King Blob", "Heavy slam that sends a ring of goo out ahead", "Ghost button: Rain, globs fall on shadows", "Silver and gold ghosts only. Costs more ectoplasm\nBack leaves it. Left alone, it uses its special"); Group["ModBlobKing"] = "ghosts";
			// Mote Blob also passes None as special; its passive is two lines, while Spitter Blob
			// below has a single line with no newline, so passive text may be one line or two.
			T("ModBlobMote", "Mote Blob", "Quick lunging nip, very short range", None, "The Gleaner's own blob, earned by its challenge.\nThey spawn in pairs"); Group["ModBlobMote"] = "ghosts";
			T("ModBlobSpitter", "Spitter Blob", "Spit goo along the floor; leaves a slowing puddle", None, "The Poltergeist's own blob, earned by its challenge"); Group["ModBlobSpitter"] = "ghosts";
			// Brute, King and Titan each describe a ghost-button special and end with a second
			// line; Brute and King share the exact second line about Back and being left alone,
			// while Titan's passive starts differently and carries the same second line.
			T("ModBlobTitan", "Titan Blob", "Crushing body slam", "Ghost button: Engulf, lunge and swallow", "Fused from three Gels. Leaves a Gel when it dies\nBack leaves it. Left alone, it uses its special"); Group["ModBlobTitan"] = "ghosts";

			// ----- ghosts: followers -----
			T("ModFodFusebelly", "Fusebelly", "Lick the hero with your burning fuse", "Blow: swell up and burst in a big blast (you die)", "A Kindler ghost's follower. It pops when it dies.\nThe Kindler's Attack can light it from afar"); Group["ModFodFusebelly"] = "ghosts";
			// The follower entries each name their owning ghost in the passive's first line.
			// ModFodMimic below has the shown name "Mimic", like EnemyMimic in the bestiary, but
			// the keys differ, so the two tips are independent.
			T("ModFodGargling", "Gargling", "Spit a stone at the hero", "Fan: spit three stones in a spread", "A Mason ghost's follower: tough but barely moves.\nThe Mason's Attack makes every Gargling spit"); Group["ModFodGargling"] = "ghosts";
			// Keener passes None as special and a single-line passive; the newline-split form is
			// not required.
			T("ModFodKeener", "Keener", "Shriek a short sound wave that can slow the hero", None, "A Banshee ghost's follower: quick and fragile"); Group["ModFodKeener"] = "ghosts";
			T("ModFodMimic", "Mimic", "Chomp the hero with your lid", "Spit: a spray of three coins", "A Miser ghost's follower. It has the health of\nevery body the Miser spent on it"); Group["ModFodMimic"] = "ghosts";
			// Poppet's passive splits one sentence across the newline, so the line break falls
			// mid-sentence in the stored text.
			T("ModFodPoppet", "Poppet", "Jab a pin; it can hex the hero", None, "A Hexer ghost's follower. Hexed heroes take\nmore damage"); Group["ModFodPoppet"] = "ghosts";
			T("ModFodRevenant", "Revenant", "Lunging bone claw swipe", None, "A Sexton ghost's follower. It claws out of a grave\nwhen the hero comes near"); Group["ModFodRevenant"] = "ghosts";

			// ----- ghosts -----
			T("ModGhostBanshee", "Banshee", "Wail (costs ectoplasm): slows a hero close by", "Spawn a Keener", "On top of a body, Attack takes it over instead"); Group["ModGhostBanshee"] = "ghosts";
			// The ghost entries share the ghosts group with the blobs and followers. Several of
			// their passives read "On top of a body, Attack takes it over instead", each written
			// out in full.
			T("ModGhostBinder", "Binder", "Take over the body you float over", "Spawn a blob, or a Gel once earned", "Earned Gels fuse with the ghost button:\ntwo make a Brute, three a Titan, close to you"); Group["ModGhostBinder"] = "ghosts";
			T("ModGhostGleaner", "Gleaner", "Take over the body you float over", "Spawn a blob, or a pair of Motes once earned", "Ectoplasm drifts to you, and extra wisps appear.\nEach pickup is worth less than a normal one"); Group["ModGhostGleaner"] = "ghosts";
			// Gold Spectre and Silver Shade further down store identical attack and special text
			// and differ only in name and passive, so both entries need the same edits when that
			// wording changes.
			T("ModGhostGold", "Gold Spectre", "Take over the body you float over", "Spawn a slime as usual", "As a monster, press the ghost button\nto jump out. The body fights on for you"); Group["ModGhostGold"] = "ghosts";
			T("ModGhostHexer", "Hexer", "Throw a pin: the hero is hexed for a while", "Spawn a Poppet", "Hexed heroes take more damage.\nOn top of a body, Attack takes it over instead"); Group["ModGhostHexer"] = "ghosts";
			T("ModGhostKindler", "Kindler", "Light the sparking Fusebelly from afar", "Spawn a Fusebelly bomb", "On top of a body, Attack takes it over instead.\nLight your nearest Fusebelly from afar"); Group["ModGhostKindler"] = "ghosts";
			T("ModGhostMason", "Mason", "Every Gargling you own spits a stone", "Spawn a Gargling, a stone turret", "On top of a body, Attack takes it over instead"); Group["ModGhostMason"] = "ghosts";
			// The Miser's special and passive are two separate fields here; the passive's first
			// line refers to the Mimic that the special creates, and the two fields are stored
			// independently.
			T("ModGhostMiser", "Miser", "Take over the body you float over", "Spend every stored body on one Mimic", "The Mimic has that many times the health.\nCoins circle you while you hold two or more"); Group["ModGhostMiser"] = "ghosts";
			T("ModGhostPoltergeist", "Poltergeist", "Throw a weak hex bolt", "Spawn a blob, or a Spitter once earned", "On top of a body, Attack takes it over instead"); Group["ModGhostPoltergeist"] = "ghosts";
			T("ModGhostSexton", "Sexton", "Take over the body you float over", "Dig a grave (one body), up to three at once", "A Revenant claws out when the hero comes near,\nor after a while"); Group["ModGhostSexton"] = "ghosts";
			T("ModGhostSilver", "Silver Shade", "Take over the body you float over", "Spawn a slime as usual", "Touch the silver orbs your monsters drop.\nWith eight, your next body goes up a tier"); Group["ModGhostSilver"] = "ghosts";

			// ----- goldsecret -----
			T("ModGoldMimic", "Coffer Mimic", "Bite with the lid to steal gold", "Play Dead: lie shut as a chest for a moment", "Shut, you take little harm but lose gold\nBite hard the moment the hero comes close"); Group["ModGoldMimic"] = "goldsecret";
			// In the goldsecret group no passive shares a common second line; each entry gives two
			// lines of its own.
			T("ModGoldRegent", "Gilt Regent", "Fire an emerald bolt from your scepter", "Decree: a wax seal falls on the hero", "Taxed, his hits feed you health\nRoyal Distance: a ripple pushes a close hero away"); Group["ModGoldRegent"] = "goldsecret";
			T("ModGoldSovereign", "Gilded Sovereign", "Smite with the sapphire scepter", "Kneel: a crown ring closes, then slams and dazes", "Crown Jewels orbit you and soften hits\nA broken jewel flies back at him, then regrows"); Group["ModGoldSovereign"] = "goldsecret";
			T("ModGoldTreasurer", "Grand Treasurer", "Throw three gold quills that leave slowing blots", "Audit: a ledger page falls on the hero", "In Debt: soon he pays a share of the harm he took\nBalanced Books: no single hit can take much from you"); Group["ModGoldTreasurer"] = "goldsecret";
			T("ModGoldVault", "Vault Colossus", "Slam both ingot fists; a quake ring knocks back", "Payout: a gold ring, stronger for every bar banked", "Bank: part of each hero hit goes in, up to a cap\nEach full bar also flings an ingot at the hero"); Group["ModGoldVault"] = "goldsecret";
			T("ModGoldWarden", "Vault Warden", "Swing the great key round and down", "Shackle: throw the key on its chain to chain him", "Chained: stray too far and he is hauled back\nStrongbox: hits from in front deal less"); Group["ModGoldWarden"] = "goldsecret";
			// Last goldsecret entry; the jinx block follows with its own group string, and nothing
			// in either block depends on the other's order.
			T("ModGoldWyrm", "Hoard Wyrm", "Maul with your lid-jaws", "Molten Breath: globs that leave burning gold pools", "Gilding: any hit coats the hero in gold\nMaul a gilded hero to shatter the gold for more"); Group["ModGoldWyrm"] = "goldsecret";

			// ----- jinx -----
			T("ModCardSharp", "Card Sharp", "Deal three cursed cards", "Swap with the ally nearest the hero, or pop by them", "Every third deal: a fast gold Ace that dazes\nEach special flips a lucky card"); Group["ModCardSharp"] = "jinx";
			// Every jinx entry except ModJackMinion ends its passive with the same line, "Each
			// special flips a lucky card", repeated on each entry.
			T("ModDiceImp", "Dice Imp", "Toss a die along the floor: it hits by the pip", "Slam the big die: it bursts into a shard per pip", "Roll a six and your next toss throws two dice\nEach special flips a lucky card"); Group["ModDiceImp"] = "jinx";
			T("ModGrandJester", "The Grand Jester", "Juggle bursting balls, or smash", "Turn the mask: swap faces in a burst of bells", "Comedy is faster. Tragedy takes less damage\nEach special flips a lucky card"); Group["ModGrandJester"] = "jinx";
			T("ModJackInTheBox", "Jack-in-the-Box", "Spring punch: your head boxes out on its spring", "Pop: hide in the box, spring up by the hero", "Stand still to wind up: each wind punches harder\nEach special flips a lucky card"); Group["ModJackInTheBox"] = "jinx";
			// The only jinx entry with None as special and an explicit null passive, so its tip
			// has no passive text at all.
			T("ModJackMinion", "Loose Jack", "Spring-loaded punch straight ahead", None, null); Group["ModJackMinion"] = "jinx";
			T("ModJinxBandit", "One-Armed Bandit", "Slam your lever into the floor ahead, heavy", "Three reels: heal, bomb, knife or coins", "Hit mid-spin, the reels jam: the knives hit you\nEach special flips a lucky card"); Group["ModJinxBandit"] = "jinx";
			T("ModJinxCardKing", "Card King", "Club smash: a quake in front that may daze", "Hold a card up to throw hits back", "Holding court, you march on the hero, unshaken\nEach special flips a lucky card"); Group["ModJinxCardKing"] = "jinx";
			T("ModJinxCardSoldier", "Card Soldier", "Long pike thrust straight ahead", "Deal trap cards that root the hero", "Aimed at, go edge-on: shots miss, swings hurt more\nEach special flips a lucky card"); Group["ModJinxCardSoldier"] = "jinx";
			T("ModJinxChimera", "Big-Top Chimera", "Raking claws that may bleed", "Leap (can't be hit), land in a ring of fire", "Below half health your mane burns: fiery prints\nEach special flips a lucky card"); Group["ModJinxChimera"] = "jinx";
			T("ModJinxFortuneTeller", "Fortune Teller", "Long-range crystal bolt that may stun", "A fate mark follows the hero, then seals and turns", "Your ball shows the coming fate: red, gold or blue\nEach special flips a lucky card"); Group["ModJinxFortuneTeller"] = "jinx";
			T("ModJinxGorgon", "Gorgon", "Your hair snakes strike in front", "Stone stare: a beam ahead that roots the hero", "A hero looking at you when it fires stays rooted\nEach special flips a lucky card"); Group["ModJinxGorgon"] = "jinx";
			T("ModJinxHighRoller", "High Roller", "Flick a chip. A hit raises your stake", "All In: a pot that bursts into chips per stake", "Hit while the pot is down, you bust: dazed, no pay\nEach special flips a lucky card"); Group["ModJinxHighRoller"] = "jinx";
			T("ModJinxHouseOfCards", "House of Cards", "Topple the top tier onto the hero", "Six cards circle you, then fly at the hero", "Every hit costs a tier and makes you faster\nEach special flips a lucky card"); Group["ModJinxHouseOfCards"] = "jinx";
			// The shown names in this group do not always match the key's wording; lookups use the
			// key, and only the second argument is shown.
			T("ModJinxLoadedDie", "Loaded Die", "Hop and slam the floor in front", "Tumble onto a face: the higher, the harder you slam", "Loaded: a rolled one flips over to a six\nEach special flips a lucky card"); Group["ModJinxLoadedDie"] = "jinx";
			T("ModJinxNutcracker", "Nutcracker", "Sabre cut in front", "Lunge jaws first: hold the hero (root), bite twice", "Now and then your key runs down: frozen, hurt more\nEach special flips a lucky card"); Group["ModJinxNutcracker"] = "jinx";
			T("ModJinxOracle", "The Oracle", "Third-eye orb, aimed where the hero is going", "A ghost shows your next move. Then you do it", "Your ghost's fan is exact: same spot, aim, timing\nEach special flips a lucky card"); Group["ModJinxOracle"] = "jinx";
			T("ModJinxPuppeteer", "Puppeteer", "Both puppets lunge and stab, short range", "Haul your allies round the hero", "Allies on your strings take less damage for a while\nEach special flips a lucky card"); Group["ModJinxPuppeteer"] = "jinx";
			T("ModJinxRoulette", "Ouroboros", "Let go of your tail and bite", "Bets round the hero: the called colour erupts", "When the ball hits green: all erupt, you heal\nEach special flips a lucky card"); Group["ModJinxRoulette"] = "jinx";
			T("ModJinxSnakeEyes", "Snake-Eyes", "Lunging bite that may poison", "Roll two dice. Doubles roll again", "Crap out and you are dazed\nEach special flips a lucky card"); Group["ModJinxSnakeEyes"] = "jinx";
			T("ModJinxTwenty", "Natural Twenty", "Ram with your facets", "Leap and roll: a twenty bursts, a one trips you", "Below half health you roll twice, keep the best\nEach special flips a lucky card"); Group["ModJinxTwenty"] = "jinx";
			T("ModMarionette", "Marionette", "Lash with a jerked arm, short range", "Fire strings that pull the hero in", "After Strings you mirror the hero's steps\nEach special flips a lucky card"); Group["ModMarionette"] = "jinx";
			T("ModRingmaster", "Ringmaster", "Long whip crack in front", "Throw a flaming hoop out and back. It may burn", "A hoop that misses comes back for an encore\nEach special flips a lucky card"); Group["ModRingmaster"] = "jinx";

			// ----- kaurn -----
			T("ModKrnAnvilSmith", "Anvil Smith", "Hammer smash, and a spark surge runs along the floor", "Plant a red-hot rod and gain a plate", "Your fresh rods are red hot: their arcs hurt more\nYour attacks store sparks for your special"); Group["ModKrnAnvilSmith"] = "kaurn";
			// Every kaurn entry, from Anvil Smith above to Wire Wyvern, ends its passive with
			// "Your attacks store sparks for your special", repeated on each line.
			T("ModKrnArcLantern", "Arc Lantern", "A seeking wisp that turns after the hero", "Lay a static field under the hero", "A wisp that misses hangs in the air as a post\nYour attacks store sparks for your special"); Group["ModKrnArcLantern"] = "kaurn";
			T("ModKrnCoilWisp", "Coil Wisp", "Spit a lightning mote, long range", "Shock ring all around you, may stun", "Your arcs reach much further\nYour attacks store sparks for your special"); Group["ModKrnCoilWisp"] = "kaurn";
			T("ModKrnForgeColossus", "Forge Colossus", "Two-fisted slam: a quake just ahead that may stun", "Quake: four rods rise and fence you in arcs", "Slams heat you until you vent steam\nYour attacks store sparks for your special"); Group["ModKrnForgeColossus"] = "kaurn";
			T("ModKrnForgemaster", "Forgemaster", "Sledge swing: harder for each rod you carry", "Throw your rods round the hero (none: plant one)", "Walk over rods to pick them up\nYour attacks store sparks for your special"); Group["ModKrnForgemaster"] = "kaurn";
			T("ModKrnFuseSapper", "Fuse Sapper", "Lob a canister that bursts where the hero stood", "Lob three charges round the hero", "An arc from you or any Kaurn iron blows a charge\nYour attacks store sparks for your special"); Group["ModKrnFuseSapper"] = "kaurn";
			T("ModKrnLeydenGolem", "Leyden Golem", "Fire two jolts in a narrow fan, mid range", "Shock ring: fire your sparks, charge allies", "Your jar holds six sparks, not three\nYour attacks store sparks for your special"); Group["ModKrnLeydenGolem"] = "kaurn";
			T("ModKrnLodeHound", "Lodestone Hound", "Leap in with a snapping bite", "Magnet howl: red collar pulls, blue collar pushes", "Your collar flips colour after every howl\nYour attacks store sparks for your special"); Group["ModKrnLodeHound"] = "kaurn";
			T("ModKrnPolarityWarg", "Polarity Warg", "Two snapping bites, the second lunges", "Magnetize the hero: he drags to the nearest iron", "A hero at the iron sticks, and every arc hits him\nYour attacks store sparks for your special"); Group["ModKrnPolarityWarg"] = "kaurn";
			T("ModKrnRivetImp", "Rivet Imp", "Hammer bonk, very short range", "Bat hot rivets that stick in the floor as posts", "A bonk that lands stores two sparks, not one\nYour attacks store sparks for your special"); Group["ModKrnRivetImp"] = "kaurn";
			// Kaurn entries each pass a real special; none in this group uses None, so every kaurn
			// tip shows three moves.
			T("ModKrnScarabMagus", "Scarab Magus", "An orb that splits into three shards in flight", "Let go two drifting balls that pass the hero", "Your balls are arc ends: their arcs sweep the floor\nYour attacks store sparks for your special"); Group["ModKrnScarabMagus"] = "kaurn";
			T("ModKrnSparkBeetle", "Spark Beetle", "Antenna zap, short-mid range", "Roll at the hero as ball lightning, may stun", "Roll with three sparks: a bigger ball that stuns\nYour attacks store sparks for your special"); Group["ModKrnSparkBeetle"] = "kaurn";
			T("ModKrnStaticMoth", "Static Moth", "Two scale darts that weave as they fly", "Drink rods dry: heal and store a spark each", "With three sparks you shed sparks as you fly\nYour attacks store sparks for your special"); Group["ModKrnStaticMoth"] = "kaurn";
			T("ModKrnStormHerald", "Storm Herald", "Piercing lightning lance, long range", "Eye of the Storm: bolts strike in a ring round you", "Nothing strikes close to you\nYour attacks store sparks for your special"); Group["ModKrnStormHerald"] = "kaurn";
			T("ModKrnStormOrrery", "Storm Orrery", "Fling a ringed lightning orb, long range", "Line your planets up on the hero, then fire", "Your line turns slowly\nYour attacks store sparks for your special"); Group["ModKrnStormOrrery"] = "kaurn";
			T("ModKrnStormcaller", "Stormcaller", "Ball lightning that speeds up, long range", "Static Build: a bolt falls on the hero after a beat", "A hero by a rod is safe: the rod takes your bolt\nYour attacks store sparks for your special"); Group["ModKrnStormcaller"] = "kaurn";
			T("ModKrnTeslaSpire", "Tesla Spire", "Bolt fired from the rod nearest the hero", "Root: every rod near the hero fires again and again", "The rod about to fire glows blue first\nYour attacks store sparks for your special"); Group["ModKrnTeslaSpire"] = "kaurn";
			T("ModKrnThunderBull", "Thunder Bull", "Horn hook that throws the hero back hard", "Paw three times (studs), then charge his spot", "Charges hit harder the further you run. Walls stun\nYour attacks store sparks for your special"); Group["ModKrnThunderBull"] = "kaurn";
			T("ModKrnVoltaicPile", "Voltaic Pile", "Lash with a lightning whip, long reach", "Surge: every arc joined to you flashes", "Beads of current keep running along your arcs\nYour attacks store sparks for your special"); Group["ModKrnVoltaicPile"] = "kaurn";
			T("ModKrnWireGremlin", "Wire Gremlin", "Flick a hot staple that roots the hero, mid range", "Hook wire: the hero is wired (an arc end) a while", "Wired, every arc that reaches the hero zaps him\nYour attacks store sparks for your special"); Group["ModKrnWireGremlin"] = "kaurn";
			T("ModKrnWireWyvern", "Wire Wyvern", "Breathe a piercing lightning beam, mid range", "Ride the arcs and burst out biting", "Your route flashes white just before you ride\nYour attacks store sparks for your special"); Group["ModKrnWireWyvern"] = "kaurn";

			// ----- ossivar -----
			T("ModBoneLancer", "Bone Lancer", "Long spine-spear thrust; may bleed", "Throw three spears in a fan", "Your spears stand in the floor and snag him\nStanding spears crumble into bone piles"); Group["ModBoneLancer"] = "ossivar";
			// Bone Rat is the one ossivar entry with None as special; its passive is a single
			// line. The other ossivar entries have no shared second line.
			T("ModBoneRat", "Bone Rat", "Small snapping bite", None, "Raised from a bone pile"); Group["ModBoneRat"] = "ossivar";
			T("ModCairnCrow", "Cairn Crow", "Diving peck", "Caw: bone piles near you hop toward your kin", "Peck a bleeding hero: a splinter falls as a pile\nBone piles crawl to you: eat one for a plate"); Group["ModCairnCrow"] = "ossivar";
			T("ModMarrowHound", "Marrow Hound", "Two snapping bites; may bleed", "Howl: a bleed ring round you, then sprint", "Run faster at a bleeding hero\nWhen hurt, a bone pile heals you a great deal"); Group["ModMarrowHound"] = "ossivar";
			T("ModOssBarghest", "Barghest", "Two rending bites; may bleed", "Pounce (can't be hit): land past him, facing him", "Bite him from behind to hit harder\nYour eyes flare while you are behind him"); Group["ModOssBarghest"] = "ossivar";
			T("ModOssBoneMammoth", "Bone Mammoth", "Tusk sweep with knockback", "Cross Quake: rear, stamp, spikes along a cross", "Your stamp splits the floor in a cross\nEach footfall jolts the floor round your foot"); Group["ModOssBoneMammoth"] = "ossivar";
			T("ModOssCarrionRoc", "Carrion Roc", "Diving beak stab; may bleed", "Airlift: fly a friend or a pile onto the hero", "Fly a friend to the hero and drop them on him\nThey land with a plate. Their shadow marks the spot"); Group["ModOssCarrionRoc"] = "ossivar";
			T("ModOssCarrionSaint", "Carrion Saint", "Send a perched crow at the hero", "Murder: every perched crow flies as a wall", "Your perched crows are your shots. Bones bring more\nUp to four perch, and lost ones come back"); Group["ModOssCarrionSaint"] = "ossivar";
			// This passive also splits one sentence across the newline; the break is part of the
			// stored text.
			T("ModOssCarrionVulture", "Carrion Vulture", "Swoop through the hero, raking; may bleed", "Plummet (can't be hit): drop on his marked spot", "When he's below half health, you're faster\nand your rake always bleeds"); Group["ModOssCarrionVulture"] = "ossivar";
			T("ModOssCerberus", "Cerberus", "Three heads bite at once in a fan", "Three gas cones sweep in and poison", "Your three breaths sweep in and meet on him\nThe outer heads glow first: the way out is back"); Group["ModOssCerberus"] = "ossivar";
			T("ModOssCharnelRider", "Charnel Rider", "Wide lance sweep in front", "Joust: gallop a long way or into a wall, then wheel", "Badly hurt, your horse falls: fight on foot\nOn foot: throw your lance, run in with a thrust"); Group["ModOssCharnelRider"] = "ossivar";
			T("ModOssChurchGrim", "Church Grim", "Long lunging bite", "Graveward Lunge: run through him; may bleed", "Once, when slain, you rise from your bones\nIf he stands on your bones meanwhile, you're gone"); Group["ModOssChurchGrim"] = "ossivar";
			T("ModOssCoffinBearer", "Coffin Bearer", "Coffin slam in front", "Whirl: up to three hits, then you are dizzy", "Press again mid-whirl to let the coffin fly\nIt flies out on its chain and you skip the daze"); Group["ModOssCoffinBearer"] = "ossivar";
			T("ModOssGravedigger", "Gravedigger", "Spade swing that flings grave dirt", "Unearth: dig two bone piles out of the floor", "Two quick spade hits bury him to the knees\nBuried, he moves slowly for a moment"); Group["ModOssGravedigger"] = "ossivar";
			T("ModOssGravetusk", "Gravetusk", "Tusk gore that tosses the hero back", "Charge: trampled piles burst into shards", "Your charge bends to a bleeding hero\nPiles ahead of your charge glow before they burst"); Group["ModOssGravetusk"] = "ossivar";
			T("ModOssMarrowWyrm", "Marrow Wyrm", "Long-necked lunge; may bleed", "Neck Lash: cock back, then sweep the arc in front", "Piles near you give two plates, not one\nRed lines show the piles you filled with marrow"); Group["ModOssMarrowWyrm"] = "ossivar";
			T("ModOssRazorback", "Razorback", "Tusk slash; may bleed", "Skid: fire every raised quill ahead in a fan", "Run to raise your quills\nEach second of standing still lowers a quill"); Group["ModOssRazorback"] = "ossivar";
			T("ModOssSpinehook", "Spinehook", "Hook rake; may bleed", "Harpoon: it bites the hero or a bone pile", "Harpoon a bone pile and reel it in through him\nA pile reeled in to you becomes a plate"); Group["ModOssSpinehook"] = "ossivar";
			T("ModOssTombwright", "Tombwright", "Mallet smash; knocks over a headstone it hits", "Raise three headstones in a line at the hero", "Raise headstones, then mallet them over onto him\nA falling stone topples the next, then breaks to bones"); Group["ModOssTombwright"] = "ossivar";
			T("ModOssuary", "The Ossuary", "Fists slam a ring of spikes ahead", "Ribcage: six ribs burst up round him", "Cage him in ribs. He breaks one to get out\nYou hold up to three plates: soak his way out"); Group["ModOssuary"] = "ossivar";
			T("ModOssuaryPriest", "Ossuary Priest", "Slow marrow bolt that homes in on the hero", "Raise nearby bone piles as rats", "Bones come to you from further, and faster\nThey wait at your feet for Raise. Kin may eat them"); Group["ModOssuaryPriest"] = "ossivar";
			T("ModRattlebones", "Rattlebones", "Lob your skull: it stays where it lands and bites", "Collapse into a bone pile and heal", "While your skull is out, only the skull can be hit\nSwipe headless to call your skull home"); Group["ModRattlebones"] = "ossivar";

			// ----- silver -----
			T("ModSilverAstrarch", "The Astrarch", "Starshot: leaves a star on the floor", "Join your stars: starfall hits inside them", "Three or more stars out: you take less damage.\nLegendary silver unique: a very rare upgrade"); Group["ModSilverAstrarch"] = "silver";
			// The silver entries end with a rarity line; the Astrarch's wording differs from the
			// one the other two share, each written out in full.
			T("ModSilverCometStag", "Comet Stag", "Antler gore", "Comet: fly ahead, rebounding off three walls", "Run straight for a bursting gore\nSilver unique: only from a silver ghost's orbs"); Group["ModSilverCometStag"] = "silver";
			T("ModSilverMoonwarden", "Moonwarden", "Crescent glaive sweep", "Moonfall: strike harder as the moon fills", "Your moon waxes a phase at a time, New to Full.\nSilver unique: only from a silver ghost's orbs"); Group["ModSilverMoonwarden"] = "silver";

			// ----- statuemon -----
			T("ModStmCaryatid", "Caryatid", "Smash your stone capital down in front", "Raise a column under the hero; it stands a while", "Beside one of your columns you take less damage.\nTwo columns at most; the oldest crumbles first"); Group["ModStmCaryatid"] = "statuemon";
			// Every statuemon entry passes a real special and a two-line passive with no line
			// shared across the group.
			T("ModStmGambit", "Gambit", "Rear up and slam your head down", "Knight's Tour: three L-shaped leaps", "A landing on the hero puts him in check.\nSlam him while in check for checkmate"); Group["ModStmGambit"] = "statuemon";
			// The second line here continues the first sentence, so both lines must be read
			// together.
			T("ModStmGrotesque", "Grotesque", "Rake with your stone talons", "Turn to stone: no harm; hits return as shards", "First killing blow: crumble to rubble, then reform\nwith some health. Your ember ring shows it is still to come"); Group["ModStmGrotesque"] = "statuemon";
			T("ModStmLachrymosa", "Lachrymosa", "Lament: rake with both hands", "Lights Out: the room goes dark; none see you", "Watched, you turn to slow stone\nUnseen, you are swift and fierce"); Group["ModStmLachrymosa"] = "statuemon";
			// The Sixfold Idol's passive refers to the four rites named in its special; the two
			// fields are still stored and edited separately.
			T("ModStmSixfold", "Sixfold Idol", "A random weapon a swing: sword, mace, spear, flail", "A rite of jade: Ring, Fan, Spiral or Cross", "Your next rite's sigil glows over you when ready.\nAll four rites come once before any of them repeats"); Group["ModStmSixfold"] = "statuemon";

			// ----- sylvene -----
			T("ModBloomWitch", "Bloom Witch", "Pollen lance: pierces, long range, may poison", "Graft a ripe pod onto your kin and yourself", "Graft ripe pods onto your kin's heads\nDeath drops a seed that ripens into a poison pod"); Group["ModBloomWitch"] = "sylvene";
			// All sylvene entries but ModSprout and ModSylShambler end with "Death drops a seed
			// that ripens into a poison pod"; those two pass None as special and a single-line
			// passive.
			T("ModBrambleKnight", "Bramble Knight", "Two-hit thorn sweep, may bleed", "Overgrow: four thorn patches burst up round you", "Your sweep's tip plants a thorn patch\nDeath drops a seed that ripens into a poison pod"); Group["ModBrambleKnight"] = "sylvene";
			T("ModRotMother", "The Rot Mother", "Roots erupt under the hero twice, may root", "Sprouting: three Sprouts burst up round the hero", "Each pod that bursts on him heals you\nDeath drops a seed that ripens into a poison pod"); Group["ModRotMother"] = "sylvene";
			T("ModRotfly", "Rotfly", "Spit a poison glob, mid range", "Buzz Bomb: dive, burst a poison puff, climb back", "Spit that misses lands as a seed\nDeath drops a seed that ripens into a poison pod"); Group["ModRotfly"] = "sylvene";
			T("ModSporeling", "Sporeling", "Puff a short cloud of poison spores", "Scatter: shake two seeds out of your cap", "Seeds next to you ripen much faster\nDeath drops a seed that ripens into a poison pod"); Group["ModSporeling"] = "sylvene";
			// Sprout is one of the two sylvene exceptions: None special and a one-line passive.
			T("ModSprout", "Sprout", "Puff a tiny poison spore cloud", None, "Burst up through the floor round the hero"); Group["ModSprout"] = "sylvene";
			T("ModSylBlightBellows", "Blight Bellows", "Bladder lob: bounces three times, then bursts", "Gas Lanes: pump three lanes of gas; turn between", "Your bladders bounce three times, puffing gas\nDeath drops a seed that ripens into a poison pod"); Group["ModSylBlightBellows"] = "sylvene";
			T("ModSylBloatfly", "Bloatfly", "Retch a cone of poison bile", "Bile Rain: retch straight down on him; steer it", "In your bile, his poison lasts longer\nDeath drops a seed that ripens into a poison pod"); Group["ModSylBloatfly"] = "sylvene";
			T("ModSylBriarBehemoth", "Briar Behemoth", "Tusk hook, may bleed", "Charge; your bush swings in as you stop", "Your dragged bush swings in when you turn or stop\nDeath drops a seed that ripens into a poison pod"); Group["ModSylBriarBehemoth"] = "sylvene";
			T("ModSylBriarChampion", "Briar Champion", "Lance thrust, may bleed", "Lunge: plant your feet and thrust further", "Each hit grows your lance. Each hit taken trims it\nDeath drops a seed that ripens into a poison pod"); Group["ModSylBriarChampion"] = "sylvene";
			T("ModSylBriarWyrm", "Briar Wyrm", "Mace tail: hits in front, then behind you", "Thorn Spiral: spin out thorns in two arms", "Your mace hits in front, then behind you\nDeath drops a seed that ripens into a poison pod"); Group["ModSylBriarWyrm"] = "sylvene";
			T("ModSylCarrionLily", "Carrion Lily", "Stalk lunge: a poison bite", "Corpse Bloom: a wide cone of rot", "Planted, you heal and reach far. Uproot to move\nDeath drops a seed that ripens into a poison pod"); Group["ModSylCarrionLily"] = "sylvene";
			T("ModSylCarrionQueen", "Carrion Queen", "Proboscis stab, may poison", "Proboscis Dive: a long dive you steer", "Your drone keeps dazing him: stay close\nDeath drops a seed that ripens into a poison pod"); Group["ModSylCarrionQueen"] = "sylvene";
			T("ModSylCordyceps", "Cordyceps Saint", "Spine flick, long range, may poison", "Infect your kin or yourself", "Infect your kin: they fight on after death\nDeath drops a seed that ripens into a poison pod"); Group["ModSylCordyceps"] = "sylvene";
			T("ModSylGallWasp", "Gall Wasp", "Needle that plants a seed where it lands", "Dart through the hero, dropping two seeds", "Your seeds ripen faster\nDeath drops a seed that ripens into a poison pod"); Group["ModSylGallWasp"] = "sylvene";
			T("ModSylNightshade", "Nightshade", "Berry toss: splits into three, may poison", "Shade Garden: hide your pods, plant two by him", "Your pods go unseen a while. He has to guess\nDeath drops a seed that ripens into a poison pod"); Group["ModSylNightshade"] = "sylvene";
			T("ModSylPollenMonarch", "Pollen Monarch", "Wing clap: three pollen darts in a fan", "Pollen Storm: a wide cloud ahead, and four seeds", "Dusted, he sets off pods from further away\nDeath drops a seed that ripens into a poison pod"); Group["ModSylPollenMonarch"] = "sylvene";
			T("ModSylPuffball", "Puffball Brute", "Fist slam in a ring of spores", "Bounce at the hero, steered; land in a spore ring", "Knocked into a wall, you bounce back at him\nDeath drops a seed that ripens into a poison pod"); Group["ModSylPuffball"] = "sylvene";
			// Shambler is the second sylvene exception, with None as special and a single-line
			// passive.
			T("ModSylShambler", "Shambler", "Puff a poison spore cloud", None, "You stagger on a moment, then burst into seeds"); Group["ModSylShambler"] = "sylvene";
			T("ModSylSower", "The Sower", "Seed shot: plants a seed where it lands", "Strafe across his front, sowing a row of seeds", "Seeds from one pass burst together\nDeath drops a seed that ripens into a poison pod"); Group["ModSylSower"] = "sylvene";
			T("ModSylSporeHusk", "Spore Husk", "Club smash that bursts a poison cloud", "Spore Belch: a wide cone of poison spores", "Your smash bursts every ripe pod nearby\nDeath drops a seed that ripens into a poison pod"); Group["ModSylSporeHusk"] = "sylvene";
			T("ModSylStrangler", "Strangler Vine", "Lunging bite", "Lasso a pod or seed near you and sling it at him", "Lasso a pod and sling it at him\nDeath drops a seed that ripens into a poison pod"); Group["ModSylStrangler"] = "sylvene";
			T("ModThornbiter", "Thornbiter", "Long vine whip that may bleed", "Root Run: roots race at the hero and root him", "Your roots plant a seed where they stop\nDeath drops a seed that ripens into a poison pod"); Group["ModThornbiter"] = "sylvene";

			// ----- umbrael -----
			T("ModArgusMoth", "Argus Moth", "A fan of three eye scales", "Scale Storm: three widening waves of scales", "Shots near you veer into your wings, weakened\nYour basic hits echo a beat later"); Group["ModArgusMoth"] = "umbrael";
			// Every umbrael entry except ModGlimmerDecoy ends its passive with "Your basic hits
			// echo a beat later", repeated on each line.
			T("ModBristleback", "Bristleback", "Lob three nails, left as caltrops", "Shake: a horseshoe of nails behind and aside", "His shots stick in you. Your next lob throws them\nYour basic hits echo a beat later"); Group["ModBristleback"] = "umbrael";
			T("ModEclipseWyrm", "Eclipse Wyrm", "Void head bites, then glass head, may daze", "Eclipse: swallow your glass head", "Eclipse: a black disc with a burning ring\nYour basic hits echo a beat later"); Group["ModEclipseWyrm"] = "umbrael";
			T("ModGlassSeraph", "Glass Seraph", "Three glass feathers that ricochet", "Prism: five feathers, each splits on a wall", "Echoes near you bend toward him\nYour basic hits echo a beat later"); Group["ModGlassSeraph"] = "umbrael";
			T("ModGlassWidow", "Glass Widow", "Front legs stab down", "Glaze Web lands on his spot a beat on, roots", "Glazed, his next hit taken cracks for more\nYour basic hits echo a beat later"); Group["ModGlassWidow"] = "umbrael";
			T("ModGlassmoth", "Glassmoth", "Two glass scales in a V", "Glitter cloud drifts at the hero and slows him", "Echoes inside your glitter hit at full damage\nYour basic hits echo a beat later"); Group["ModGlassmoth"] = "umbrael";
			T("ModGlimmer", "Glimmer", "A mirror shard that ricochets off walls", "Two decoys flick shards, then burst", "Shards hit harder after a wall bounce\nYour basic hits echo a beat later"); Group["ModGlimmer"] = "umbrael";
			// The decoy passes None as special and a one-line passive, so it is the umbrael
			// exception to the shared second line.
			T("ModGlimmerDecoy", "Glimmer Decoy", "Flick a weak mirror shard", None, "Bursts after a while, or when killed"); Group["ModGlimmerDecoy"] = "umbrael";
			T("ModGlitterswarm", "Glitterswarm", "The swarm surges ahead and bites", "Surge through the hero on a line you steer", "Your Surge echoes along its path a beat later\nYour basic hits echo a beat later"); Group["ModGlitterswarm"] = "umbrael";
			T("ModGloamcoil", "Gloamcoil", "Rearing lunge bite", "Dash along the floor, leaving darkness pools", "Darkness you lie in spreads\nYour basic hits echo a beat later"); Group["ModGloamcoil"] = "umbrael";
			T("ModGloomLurker", "Gloom Lurker", "Lunging bite, harder from hiding, may daze", "Breathe a darkness cloud that hides your kin", "Keep still or stay dark to hide. Bite from hiding\nYour basic hits echo a beat later"); Group["ModGloomLurker"] = "umbrael";
			T("ModHollowKing", "The Hollow King", "A great eclipse cleave", "Throw your crown down by the hero", "Throw your crown: your echoes strike there\nYour basic hits echo a beat later"); Group["ModHollowKing"] = "umbrael";
			T("ModHourglass", "Hourglass", "Spit a shard of fused sand", "Rewind: soon after, snap back to your mark", "Snap back to your mark, health and all\nYour basic hits echo a beat later"); Group["ModHourglass"] = "umbrael";
			T("ModMirrorWitch", "Mirror Witch", "A long-lived bolt that banks off walls", "Set a mirror pane between you and the hero", "Your mirror bounces your bolts and his shots\nYour basic hits echo a beat later"); Group["ModMirrorWitch"] = "umbrael";
			T("ModNailshade", "Nailshade", "Fling a fan of three glass nails", "Pin roots him, then re-form by him and rake", "Each fan that hits throws the next one tighter\nYour basic hits echo a beat later"); Group["ModNailshade"] = "umbrael";
			// Each umbrael passive keeps its own first line; only the second line repeats across
			// the group.
			T("ModPendulum", "The Pendulum", "Heavy swing: the blade goes all the way round", "Stop the Clock: he and his shots slow near you", "Your blade swings on its own. Time it\nYour basic hits echo a beat later"); Group["ModPendulum"] = "umbrael";
			T("ModSandWraith", "Sand Wraith", "Hurl a fist of sand", "Time Out: an hourglass hangs over him", "Your hits are held, then fall as one column\nYour basic hits echo a beat later"); Group["ModSandWraith"] = "umbrael";
			T("ModShadeImp", "Shade Imp", "Two quick claw rakes", "Smoke Step: blink at the hero through smoke", "In darkness, your echoes come faster\nYour basic hits echo a beat later"); Group["ModShadeImp"] = "umbrael";
			T("ModSundered", "The Sundered", "Two sabres scissor shut ahead", "Rejoin: your pale half rushes home, cutting", "Your pale half rushes back to you through him\nYour basic hits echo a beat later"); Group["ModSundered"] = "umbrael";
			T("ModTwinned", "The Twinned", "Slash ahead, then your back body slashes behind", "Swap places with the hero, then cut", "After a swap, your cut echoes in both spots\nYour basic hits echo a beat later"); Group["ModTwinned"] = "umbrael";
			T("ModUnblinking", "The Unblinking", "A short straight gaze beam", "Lights Out: shut your eye; darkness falls round you", "When your eye opens, a moving hero is dazed\nYour basic hits echo a beat later"); Group["ModUnblinking"] = "umbrael";
			T("ModUndertow", "The Undertow", "Rearing bite, may poison", "Lurk Beneath an ally, biting out", "Hide under a friend's feet and bite from there\nYour basic hits echo a beat later"); Group["ModUndertow"] = "umbrael";

			// ----- vhorrul -----
			T("ModAshMoth", "Ash Moth", "Ash Puff: a drifting ash cloud that may daze", "Flame Dive: dive ahead, bending toward fire", "Near fire you fly faster\nYour death leaves a pyre that cools to wax"); Group["ModAshMoth"] = "vhorrul";
			// Three vhorrul entries, Ash Moth above, Candelabra and Pyre Tick, end with "Your
			// death leaves a pyre that cools to wax"; the rest of this group use two lines of
			// their own, and every vhorrul entry passes a real special.
			T("ModCandelabra", "Candelabra", "Five Flames: a fan of five candle flames", "Vigil: plant and light the wax near you", "Your flames fork in two when they cross wax\nYour death leaves a pyre that cools to wax"); Group["ModCandelabra"] = "vhorrul";
			T("ModChandler", "Chandler", "Molten Glob: lands as a burning pool", "Pour: a line of unlit wax ahead", "Pour a line, wait, then shoot it: it all goes up\nThe flame runs down the line to him"); Group["ModChandler"] = "vhorrul";
			T("ModLanternWraith", "Lantern Wraith", "Soul Orb: an orb that bursts where it stops", "Take the Light: a cone that steals his soul flame", "Steal his soul flame: he hits softer\nYour orbs hit harder while you hold it"); Group["ModLanternWraith"] = "vhorrul";
			T("ModMothMatron", "Moth Matron", "Ember Rake: leaves an ash puff that may daze", "Moth Lamp: let loose three ember moths", "Your moths hunt a burning hero. Else they drift\nDrifting moths light any wax they touch"); Group["ModMothMatron"] = "vhorrul";
			T("ModTallowColossus", "Tallow Colossus", "Fist One-Two: two huge blows", "Topple: rear up and fall flat on him", "Soak up wax to grow. Fire melts your layers off\nEach layer: harder fists and a longer Topple"); Group["ModTallowColossus"] = "vhorrul";
			T("ModTallowGrub", "Tallow Grub", "Wax Spit: a glob that skids and pools, and slows", "Melt: glide as a puddle (can't be hit), then rise", "Melt, glide your puddle under him, then rise\nFire on your puddle burns you out"); Group["ModTallowGrub"] = "vhorrul";
			T("ModVhAshSeraph", "Ashen Seraph", "Lance Thrust: a long cinder lance", "Ash to Ash: fires near you go out as ash clouds", "Beat fires out: each becomes a dazing ash cloud\nThe clouds drift after him"); Group["ModVhAshSeraph"] = "vhorrul";
			T("ModVhBroodMother", "Grub Mother", "Head Slam: leaves a wax pool", "Brood Spit: three grublings land by the hero", "Grubs that crawl through fire burst into flame\nDying lets three grublings loose"); Group["ModVhBroodMother"] = "vhorrul";
			// Candle Wyrm's second line refers to the Wickworm entry by name; the two tips are
			// separate and share no text at runtime.
			T("ModVhCandleWyrm", "Candle Wyrm", "Rear Strike: strike down just ahead", "Wick Coil: race a ring of fire round the hero", "Coil round him. The closed ring tightens\nYou swim in wax like the Wickworm"); Group["ModVhCandleWyrm"] = "vhorrul";
			T("ModVhChandelier", "Grand Chandelier", "Wheel: burn all round you", "Drip and Flare: drip a ring of wax, then light it", "High on your chain, blades can't reach you\nYou bob low, then high, in turn"); Group["ModVhChandelier"] = "vhorrul";
			T("ModVhFuseScorpion", "Fuse Scorpion", "Twin Snap: both claws", "Light the Fuse: a spark runs his footsteps", "Your fuse follows his footsteps. Wax speeds it up\nThe spark bursts on him, or burns out"); Group["ModVhFuseScorpion"] = "vhorrul";
			T("ModVhPyreTick", "Pyre Tick", "Barbed Bite: gives the hero a fever", "Ember Spray: five drops of burning blood", "Your bite gives him fever: wax he steps on lights\nYour death leaves a pyre that cools to wax"); Group["ModVhPyreTick"] = "vhorrul";
			T("ModVhPyreWarden", "Pyre Warden", "Censer Smash: an ember ring that lights wax", "Stoke: the fire near him spreads in three rings", "Pyres near you never cool\nNo fire near? Stoke lights a pyre at your feet"); Group["ModVhPyreWarden"] = "vhorrul";
			T("ModVhReliquary", "Votive Reliquary", "Votive Fan: three flames that light wax", "Anoint: holy oil on every kin near you", "Anoint your kin: their next two hits burn\nAnointed, your own fan throws five flames"); Group["ModVhReliquary"] = "vhorrul";
			T("ModVhRenderer", "Tallow Renderer", "Ladle Fling: boiling tallow that may slow", "Boil Over: a wave of tallow rolls ahead", "Tip the pot and ride the wave in\nRiding, you can't be knocked back"); Group["ModVhRenderer"] = "vhorrul";
			T("ModVhTallowSow", "Tallow Sow", "Fat Spray: three drops of hot fat that may slow", "Lay three wax eggs: soon each spits at the hero", "Wallow in wax: his shots glance off your coat\nFire melts the coat. Unlit wax heals you"); Group["ModVhTallowSow"] = "vhorrul";
			T("ModVhWickHag", "Wick Hag", "Hex Flame: a flicked flame that lights wax", "Poppet: set down a wax poppet of the hero", "Burn his poppet and he feels it\nHex flames go for the poppet while he keeps away"); Group["ModVhWickHag"] = "vhorrul";
			// Wickworm's passive mentions a pyre on death, but in different words from the three
			// entries that share the pyre line.
			T("ModVhWickworm", "Wickworm", "Rearing Bite: short reach", "Drip Road: slither fast, laying wax", "Swim in wax unseen. Only your candles show\nLit wax burns you out. Death leaves a pyre"); Group["ModVhWickworm"] = "vhorrul";
			T("ModWaxenKnight", "Waxen Knight", "Three cuts, and the overhead spills wax", "Seal: wax over yourself, then crack off as a ring", "Seal throws your flames out as a ring\nBurning: cuts burn, but you take more harm"); Group["ModWaxenKnight"] = "vhorrul";
			T("ModWickling", "Wickling", "Flare Bite: a hop-lunge bite that may burn", "Gutter Dash: sprint, leaving fire", "Touch fire to flare your tail up\nA flared bite hits harder and always burns"); Group["ModWickling"] = "vhorrul";

			// ----- ysveld -----
			T("ModYsvBride", "The Winter Bride", "Breathe a cone of frost ahead", "Sweep your train of snow round you", "An ally dies near you: widowed, two pips a hit\nThree frost pips pin the hero"); Group["ModYsvBride"] = "ysveld";
			// Ysveld passives end with either "Three frost pips pin the hero" or "You run faster
			// on ice". Broodling and Geode Half pass None as special with a single-line passive.
			T("ModYsvBroodling", "Broodling", "Small frost bite; fills a frost pip on the hero", None, "Melts away after a while"); Group["ModYsvBroodling"] = "ysveld";
			T("ModYsvColossus", "Rime Colossus", "Two-fisted slam with a frost quake ahead", "Pave an ice road to the hero, belly-slide down it", "On ice: no knockback, and you hit harder\nYou run faster on ice"); Group["ModYsvColossus"] = "ysveld";
			T("ModYsvEmpress", "The Pale Empress", "Fire a wide fan of five aurora motes", "Blizzard drifts after the hero", "While you live, the blizzard comes more often\nYou run faster on ice"); Group["ModYsvEmpress"] = "ysveld";
			T("ModYsvGeode", "The Geode", "Dome slam", "Split the seam and fire four crystals in a fan", "At half health you split into two fast halves\nThree frost pips pin the hero"); Group["ModYsvGeode"] = "ysveld";
			// Geode Half is the second ysveld entry with None as special; its key is distinct from
			// ModYsvGeode, so the two tips are independent.
			T("ModYsvGeodeHalf", "Geode Half", "Dome slam", None, "Half a Geode: faster, but takes more damage"); Group["ModYsvGeodeHalf"] = "ysveld";
			T("ModYsvGlasswing", "Glasswing", "Glass scythe slash", "Shut yourself in glass. Three cracks break it", "Hatch unbroken to heal\nThree frost pips pin the hero"); Group["ModYsvGlasswing"] = "ysveld";
			T("ModYsvHermit", "Shard Hermit", "Crystal staff thrust, short reach", "Plant crystal spikes by the hero", "Inside your three crystals he keeps gaining pips\nThree frost pips pin the hero"); Group["ModYsvHermit"] = "ysveld";
			T("ModYsvHoarclaw", "Hoarclaw", "Ice pincer snap", "Seize the hero, then hurl him away", "Hurled across ice, he slides into the wall\nYou run faster on ice"); Group["ModYsvHoarclaw"] = "ysveld";
			T("ModYsvHoarmoth", "Hoarmoth", "Fling a fan of frost motes", "Wing gust that knocks the hero far back", "Gust a hero on ice: he slides much further\nYou run faster on ice"); Group["ModYsvHoarmoth"] = "ysveld";
			T("ModYsvLoom", "Loom Widow", "Silk whip cracked along the floor", "Spool line: eat his frost pips, heal for each", "Three pips spooled: your next whip pins at once\nThree frost pips pin the hero"); Group["ModYsvLoom"] = "ysveld";
			T("ModYsvLurker", "Rime Lurker", "Lunging trapdoor bite", "Flick two snares by the hero. A step roots him", "Snares on ice never melt and add two pips\nThree frost pips pin the hero"); Group["ModYsvLurker"] = "ysveld";
			T("ModYsvMatron", "Widow Matron", "Rear up and impale the floor ahead", "Set two egg sacs by the hero; they soon hatch", "Impale a wrapped hero for more harm\nThree frost pips pin the hero"); Group["ModYsvMatron"] = "ysveld";
			// The ice-speed entries and the frost-pip entries sit in one group; the group string
			// is the same "ysveld" for both kinds.
			T("ModYsvOracle", "Prism Oracle", "Prism bolt, long range, bends over ice", "Sunburst: your light runs through nearby ice", "When the prism flares, the ice near you burns\nYou run faster on ice"); Group["ModYsvOracle"] = "ysveld";
			T("ModYsvRimeKnight", "Rime Knight", "Two-handed crystal cleave", "Grow two ice plates that each block one hit", "Your cleave freezes two slabs of floor ahead\nYou run faster on ice"); Group["ModYsvRimeKnight"] = "ysveld";
			T("ModYsvRimeling", "Rimeling", "Lunging frost bite", "Spit a frost glob, mid range; may slow", "Bite a hero with two pips to pin him at once\nThree frost pips pin the hero"); Group["ModYsvRimeling"] = "ysveld";
			T("ModYsvShardling", "Rime Shardling", "Lunging crystal head-butt", "Call an icicle on the hero; it falls a beat later", "Icicles that land on ice burst into skidding shards\nYou run faster on ice"); Group["ModYsvShardling"] = "ysveld";
			T("ModYsvSilkmoth", "Silkmoth", "Fling three silk ice needles in a fan", "Dive through the hero", "Your dive leaves a streak of ice behind you\nYou run faster on ice"); Group["ModYsvSilkmoth"] = "ysveld";
			T("ModYsvTarantula", "Hoarfrost Tarantula", "Crushing bite", "Flick a short cone of frozen hairs", "Taking hits shakes Broodlings off your back\nThree frost pips pin the hero"); Group["ModYsvTarantula"] = "ysveld";
			T("ModYsvVeilWitch", "Veil Witch", "Ice shard from your wand, long range", "Crystals grow by the hero, then shatter", "One crystal, plus one per frost pip on the hero\nThree frost pips pin the hero"); Group["ModYsvVeilWitch"] = "ysveld";
			T("ModYsvWarden", "Rime Warden", "Overhead mace smash", "Shield rush: shots stop on the shield", "Challenge: his hits on others do less a while\nThree frost pips pin the hero"); Group["ModYsvWarden"] = "ysveld";
			T("ModYsvWeaver", "Silk Weaver", "Frost fangs, short lunge", "Silk line ties the hero to you", "Frost beads keep running down your line\nThree frost pips pin the hero"); Group["ModYsvWeaver"] = "ysveld";
			T("ModYsvWraith", "Snow Wraith", "Ice claw rake", "Vortex drags the hero in, then bursts", "A hero close to you keeps gaining pips\nThree frost pips pin the hero"); Group["ModYsvWraith"] = "ysveld";

			// ----- zhekra -----
			T("ModZhkAntlion", "Pit Antlion", "Jaw clamp that may make the hero bleed", "Dig a wide pit: slow out, quick in", "In the pit you flick sand: it knocks him inward\nYour death hatches a larva"); Group["ModZhkAntlion"] = "zhekra";
			// Every zhekra entry except ModZhkGrubling and ModZhkLarva ends its passive with "Your
			// death hatches a larva".
			T("ModZhkBeetle", "Resin Beetle", "Snap that shoves the hero back", "Spit resin: roots the hero, leaves a sticky puddle", "Shove him onto your resin and he sticks\nYour death hatches a larva"); Group["ModZhkBeetle"] = "zhekra";
			T("ModZhkBloater", "Acid Bloater", "Blow a bubble that pops into acid drops", "Deflate: zip round the room, leaving acid", "After you zip you hang limp, then swell back\nYour death hatches a larva"); Group["ModZhkBloater"] = "zhekra";
			T("ModZhkBotfly", "Botfly Matron", "Head-first ram", "Egg dart: implants the hero", "Implanted, every hit he takes hatches a larva\nYour death hatches a larva"); Group["ModZhkBotfly"] = "zhekra";
			T("ModZhkColossus", "Chitin Colossus", "Horn gore that throws the hero back", "Bulldoze the hero, leaving resin", "Tough in front, soft behind\nYour death hatches a larva"); Group["ModZhkColossus"] = "zhekra";
			T("ModZhkDrone", "Brood Drone", "Fire a stinger dart that may coat him in acid", "Dive through the hero, the sting coats him in acid", "Near death your dive hits hard, and kills you\nYour death hatches a larva"); Group["ModZhkDrone"] = "zhekra";
			T("ModZhkGorger", "Blood Gorger", "Drill that may bleed. Each hit stores blood", "Pump blood into kin to heal them", "A full sac takes more damage and spills on a hit\nYour death hatches a larva"); Group["ModZhkGorger"] = "zhekra";
			T("ModZhkGrub", "Acid Grub", "Lunging bite that may coat the hero in acid", "Spit acid: the hero takes more damage a while", "Bite a hero in acid to grow tougher each time\nYour death hatches a larva"); Group["ModZhkGrub"] = "zhekra";
			// Royal Grub passes None as special and a one-line passive, the first zhekra
			// exception.
			T("ModZhkGrubling", "Royal Grub", "Lunging bite that may coat the hero in acid", None, "A larva the Brood Mother fed royal jelly"); Group["ModZhkGrubling"] = "zhekra";
			T("ModZhkHive", "Amber Hive", "Comb slam: drop your weight on the hero", "Send two slow hornet swarms that sting and Mark", "His hits spill your amber: in resin you heal\nYour death hatches a larva"); Group["ModZhkHive"] = "zhekra";
			T("ModZhkHornet", "Hive Hornet", "Fire a fan of acid stingers", "Mark the hero: all Zhekra near him swarm", "Marked, he leaves prints: Zhekra on them run fast\nYour death hatches a larva"); Group["ModZhkHornet"] = "zhekra";
			T("ModZhkHunter", "Hunting Wasp", "Long lance sting that may daze the hero", "Rise, circle, Mark the hero, then fly faster", "Lance a Marked hero to carry him into the swarm\nYour death hatches a larva"); Group["ModZhkHunter"] = "zhekra";
			// Hive Larva passes None as special but keeps a two-line passive, the second zhekra
			// exception.
			T("ModZhkLarva", "Hive Larva", "Weak bite", None, "Withers away after a while\nNear the Brood Mother you don't wither"); Group["ModZhkLarva"] = "zhekra";
			T("ModZhkMantis", "Acid Mantis", "Two acid blade sweeps", "Open your blades, then snap them shut in an X", "You cut anything close by, shots too\nYour death hatches a larva"); Group["ModZhkMantis"] = "zhekra";
			T("ModZhkMortar", "Glue Mortar", "Lob a glue shell on the hero. It slows, leaves glue", "Lob shells at the hero and the kin near him", "No kin near him: one shell, slower lobs\nYour death hatches a larva"); Group["ModZhkMortar"] = "zhekra";
			T("ModZhkMother", "Brood Mother", "Acid drops fall round the hero", "Frenzy: you and monsters near you speed up", "Larvae near you live on\nYour death hatches a larva"); Group["ModZhkMother"] = "zhekra";
			T("ModZhkNasute", "Nasute", "Squirt three glue specks, each may root the hero", "You and kin near you gain a plate", "Hit kin near you and you squirt the hero at once\nYour death hatches a larva"); Group["ModZhkNasute"] = "zhekra";
			T("ModZhkScarab", "Amber Scarab", "Bowl your ball at the hero", "Kick your ball over your head onto the hero", "Without your ball, you can only headbutt\nYour death hatches a larva"); Group["ModZhkScarab"] = "zhekra";
			T("ModZhkSiphon", "Blood Siphon", "Needle stab", "Dive onto the hero and stab him three times", "Each stab fills you. Killed full, you heal kin\nYour death hatches a larva"); Group["ModZhkSiphon"] = "zhekra";
			T("ModZhkSoldier", "Hive Soldier", "Two scythe sweeps", "Scythe Guard: strike whoever steps in, root", "Nobody came? Your next sweep is faster\nYour death hatches a larva"); Group["ModZhkSoldier"] = "zhekra";
			T("ModZhkSpitter", "Acid Spitter", "Slide an acid glob that bursts into an acid pool", "Lay an egg that hatches a biting larva", "A hit on your full sac bursts it\nYour death hatches a larva"); Group["ModZhkSpitter"] = "zhekra";
			T("ModZhkStag", "Stag Titan", "Pinch at the jaw tips, at reach", "Hook the hero at your tips and toss him up", "Up close you can only headbutt\nYour death hatches a larva"); Group["ModZhkStag"] = "zhekra";
			// Last T call in AddGenerated; all Group writes are done once this line runs, and only
			// Vault entries follow.
			T("ModZhkSunScarab", "Sun Scarab", "Shove your ball into the hero, big knockback", "Release the ball at him: it cracks on impact", "Your ball picks up larvae. They jump out at him\nYour death hatches a larva"); Group["ModZhkSunScarab"] = "zhekra";

			// Vault entries in call order: ModSpinewalker becomes VaultOrder[0], ModAnemoneBoxer
			// VaultOrder[1], and so on to ModZhkGrubling last. This order does not follow the T
			// calls above, so listing order is set only by where each V call sits. No V call here
			// names a key starting with ModBlob, ModGhost or ModBoss, so those monsters have tips
			// and groups but no vault entry.
			V("ModSpinewalker", "Spinewalker", "An urchin up on four tall spines. Its eggs float after you through the brine");
			V("ModAnemoneBoxer", "Anemone Boxer", "A crab boxing with a stinging anemone on each claw. It hops back after each punch");
			V("ModCrownOfThorns", "Crown of Thorns", "A spined starfish on two arms. Broken arms crawl to the brine and grow back");
			V("ModBroodUrchin", "Brood Urchin", "A bloated urchin queen. Her eggs sit on the floor and burst when the tide comes in");
			V("ModJellySiren", "Jelly Siren", "The siren grew a jellyfish bell. Her stinging tentacles trail far behind her");
			// Flavour lines are stored as given with no newline escapes, so each is a single line
			// of text.
			V("ModGulperEel", "Gulper Eel", "A pelican eel that is all jaw. It swallows you whole, and its full throat is soft");
			V("ModSlimeHag", "Slime Hag", "An eyeless hagfish tied in a knot. Its slime gums up your weapons");
			V("ModBelltowerHermit", "Belltower Hermit", "A hermit crab carrying a drowned bell tower. Its peals ring through the brine");
			V("ModAnemoneColossus", "Anemone Colossus", "A crab so old its shell is a garden of anemones. In the brine they open and sting");
			V("ModReefChampion", "Reef Champion", "A mantis shrimp prizefighter. It fights in rounds and rests in its corner at the bell");
			// The ghost followers get vault lines here, while the ghosts and blobs they serve do
			// not.
			V("ModFodKeener", "Keener", "A Banshee's wailing head. Its shriek can slow the hero");
			V("ModFodRevenant", "Revenant", "A Sexton's grave ghoul. It claws out of the earth when the hero passes");
			V("ModFodFusebelly", "Fusebelly", "A Kindler's tallow bomb on legs. It always goes off in the end");
			V("ModFodGargling", "Gargling", "A Mason's stone sentry. It holds its post and spits stones");
			V("ModFodPoppet", "Poppet", "A Hexer's voodoo doll. Its pin leaves the hero hexed");
			V("ModFodMimic", "Mimic", "A Miser's hoard with teeth. Stronger for every body spent on it");
			// The goldsecret monsters follow; their vault names repeat the shown names given to T
			// as separate strings.
			V("ModGoldMimic", "Coffer Mimic", "A gilded chest on claw legs that bites the hero and pockets his gold");
			V("ModGoldWarden", "Vault Warden", "A strongbox that learned to walk, swinging the key to itself");
			V("ModGoldRegent", "Gilt Regent", "The crowned thing from inside the chest. It taxes every hit the hero lands");
			V("ModGoldWyrm", "Hoard Wyrm", "A dragon grown fat on its own hoard. Its breath pays in molten gold");
			V("ModGoldVault", "Vault Colossus", "A walking bank vault. Every blow it takes is a deposit");
			V("ModGoldSovereign", "Gilded Sovereign", "Crowned at last in sapphire and gold. The hero is expected to kneel");
			V("ModGoldTreasurer", "Grand Treasurer", "It keeps the hoard's books in gold ink, and puts the hero in debt");
			// Only part of the jinx group gets a vault line; the others keep just their tip and
			// group.
			V("ModJinxCardSoldier", "Card Soldier", "A playing card on stick legs, with a pike. Aim at it and it turns edge-on");
			V("ModJinxLoadedDie", "Loaded Die", "A living die that keeps the face it lands on, and never keeps a one");
			V("ModJinxRoulette", "Ouroboros", "A serpent coiled round a roulette wheel. The ball calls a colour, the floor erupts");
			V("ModJinxGorgon", "Gorgon", "Her hair hisses and her eyes are two red pips. Do not meet them");
			V("ModJinxCardKing", "Card King", "The King of Clubs. He blocks behind a raised card, throws cards back and walks at you");
			V("ModJinxHouseOfCards", "House of Cards", "A tower of cards three tiers high. Each hit knocks a tier off, and it gets quicker");
			V("ModJinxHighRoller", "High Roller", "A demon gambler in a fedora. He bets his chips on a pot and dares you to hit him");
			V("ModJinxTwenty", "Natural Twenty", "A twenty-sided die on brass legs. It leaps and rolls. A twenty bursts, a one trips it");
			V("ModJinxNutcracker", "Nutcracker", "A wind-up soldier with a lever jaw. When its key stops, it stands rewinding");
			V("ModJinxOracle", "The Oracle", "A three-eyed seer. Her ghost acts out her next move just before she does");
			// Kaurn vault lines start here; only some kaurn keys appear, and VaultOrder follows
			// these calls, not the kaurn T order.
			V("ModKrnWireGremlin", "Wire Gremlin", "Flicks hot staples, and wires its prey into the circuit");
			V("ModKrnArcLantern", "Arc Lantern", "A lamp nobody lit. Its wisps follow you round corners");
			V("ModKrnForgemaster", "Forgemaster", "Gathers the rods off the floor and throws them round you");
			V("ModKrnWireWyvern", "Wire Wyvern", "Copper wings, a green hide, and breath like a struck wire");
			V("ModKrnFuseSapper", "Fuse Sapper", "Too heavy to fly now. Its charges wait for a spark");
			V("ModKrnPolarityWarg", "Polarity Warg", "Its mane stands on end. So does everything iron near it");
			V("ModKrnScarabMagus", "Scarab Magus", "Opens its shell and lets the lightning drift out");
			V("ModKrnVoltaicPile", "Voltaic Pile", "A tower of copper and zinc. Beads of current run along its arcs");
			V("ModKrnTeslaSpire", "Tesla Spire", "Any rod near it will do. The bolt comes from the one nearest you");
			V("ModKrnStaticMoth", "Static Moth", "Drawn to the forge light. It drinks the lightning out of the rods");
			// Ossivar vault lines; moving one of these calls up or down is what moves the monster
			// in the listing.
			V("ModOssGravedigger", "Gravedigger", "Two spade blows in quick succession bury its victim to the knees");
			V("ModOssBarghest", "Barghest", "Leaps over its prey and bites from behind, where it hurts most");
			V("ModOssSpinehook", "Spinehook", "Harpoons bone piles and hauls them home, through anyone in the way");
			V("ModOssTombwright", "Tombwright", "Raises headstones as walls, then knocks them over like dominoes");
			V("ModOssCoffinBearer", "Coffin Bearer", "Whirls a coffin on its chains, and sometimes lets it fly");
			V("ModOssBoneMammoth", "Bone Mammoth", "The floor shakes under every step. Its stamp splits the ground in a cross");
			V("ModOssRazorback", "Razorback", "Its quills rise one by one as it runs, and fly when it skids");
			V("ModOssCerberus", "Cerberus", "Three heads breathe grave gas from both sides at once. The only way out is back");
			V("ModOssChurchGrim", "Church Grim", "Falls into its bones once, eyes lit, and rises unless someone stands on them");
			V("ModOssCarrionRoc", "Carrion Roc", "Carries its kin through the air and drops them on its prey");
			// The three silver monsters appear here in the reverse of their T order, which shows
			// that VaultOrder follows V calls alone.
			V("ModSilverMoonwarden", "Moonwarden", "A hollow knight with a moon for a face. The fuller its moon, the harder it falls");
			V("ModSilverCometStag", "Comet Stag", "A stag of silver and starlight. It runs as a comet, glancing off the walls");
			V("ModSilverAstrarch", "The Astrarch", "She marks the floor under the hero, then calls the stars down on it");
			// Statuemon vault lines; all five statuemon keys appear, in an order different from
			// their T calls.
			V("ModStmGrotesque", "Grotesque", "A gargoyle that turns to stone, then spits the hits it took back as shards");
			V("ModStmSixfold", "Sixfold Idol", "A six-armed temple idol. Each hand holds a different weapon");
			V("ModStmGambit", "Gambit", "A knight from a giant's chessboard. It has never once moved in a straight line");
			V("ModStmCaryatid", "Caryatid", "A temple maiden who held up a roof for a thousand years. She has columns to spare");
			V("ModStmLachrymosa", "Lachrymosa", "A weeping angel from the last gallery. She moves when nobody is looking at her");
			// Sylvene vault lines; keys not listed here, such as ModSprout, have a tip and group
			// but no flavour line.
			V("ModSylStrangler", "Strangler Vine", "A braided vine serpent. It lassoes ripe pods and slings them at its prey");
			V("ModSylBloatfly", "Bloatfly", "Retches bile from on high. Poison lingers on whoever stands in it");
			V("ModSylBriarChampion", "Briar Champion", "Its thorn lance grows with each wound it deals and shrinks when it is hit");
			V("ModSylPuffball", "Puffball Brute", "Light as a puffball. Struck into a wall, it bounces straight back");
			V("ModSylCordyceps", "Cordyceps Saint", "Drives spores into its kin. The infected rise again for a few seconds");
			V("ModSylNightshade", "Nightshade", "Hides the orchard's pods from sight, and tosses berries that split in three");
			V("ModSylSower", "The Sower", "A hornet with a drill for a belly. It plants a row in one pass");
			V("ModSylBriarWyrm", "Briar Wyrm", "A bramble serpent whose mace-tail strikes before it and then behind it");
			V("ModSylBlightBellows", "Blight Bellows", "A wheezing bellows on wings. Its gas hangs in the air longer");
			V("ModSylCarrionQueen", "Carrion Queen", "A fly queen whose droning wings daze anyone caught in the ring");
			V("ModSylShambler", "Shambler", "A corpse the cordyceps won't let die. It staggers on, then bursts into seeds");
			// Umbrael vault lines; each key is added to VaultOrder once, as long as no earlier V
			// used the same key.
			V("ModGlassmoth", "Glassmoth", "Wings of leaded glass. Inside its glitter, every echo lands whole");
			V("ModHourglass", "Hourglass", "It turns itself over, and the last few moments run back the way they came");
			V("ModArgusMoth", "Argus Moth", "A moth of a hundred painted eyes. They follow every shot and draw it in");
			V("ModGlitterswarm", "Glitterswarm", "A mirror heart in a whirl of glass moths. Its ghost repeats every rush");
			V("ModPendulum", "The Pendulum", "A clock with an eye for a face. Its blade keeps time by itself, and it can stop it");
			V("ModSandWraith", "Sand Wraith", "The hourglass broke and its sand stood up. Hits inside its glass land later");
			V("ModSundered", "The Sundered", "Torn in two. The pale half trails behind, then rushes home through you");
			V("ModBristleback", "Bristleback", "A hound under a thicket of glass nails. It keeps the bolts you shoot at it");
			V("ModGlassWidow", "Glass Widow", "A spider of black glass. Her bite leaves a glaze that cracks at the next blow");
			V("ModUndertow", "The Undertow", "It lives in a pool of ink that goes wherever it goes, even under a friend's feet");
			// Vhorrul vault lines; only the Vh-prefixed keys appear, so monsters like ModAshMoth
			// keep only their tip.
			V("ModVhWickworm", "Wickworm", "A long grub with five candles down its back. It swims through wax");
			V("ModVhTallowSow", "Tallow Sow", "Swollen with rendered fat and eggs. Wax makes her slippery");
			V("ModVhPyreWarden", "Pyre Warden", "It keeps the Saint's pyres. Near it the dead never stop burning");
			V("ModVhRenderer", "Tallow Renderer", "It boils down what the candles leave, and rides the boil");
			V("ModVhWickHag", "Wick Hag", "She sells candles to the dead, and poppets of the living");
			V("ModVhCandleWyrm", "Candle Wyrm", "The worm reared up for good. Its mane burns blue at the root");
			V("ModVhFuseScorpion", "Fuse Scorpion", "Ash-grey plates on old beeswax. Its tail is a fuse, always lit");
			V("ModVhBroodMother", "Grub Mother", "She carries her clutch on her back. The grublings hatch hungry");
			V("ModVhPyreTick", "Pyre Tick", "It drank from a pyre until it cracked. The fire still shows through");
			V("ModVhReliquary", "Votive Reliquary", "A shrine on roots with a weeping skull. Its oil sets kin alight");
			// Ysveld vault lines; ModYsvGeode and ModYsvGeodeHalf each get their own entry, since
			// V keys are matched exactly.
			V("ModYsvLurker", "Rime Lurker", "Hides under a lid of frost and flicks silk snares at your feet");
			V("ModYsvHermit", "Shard Hermit", "Plants crystal spikes round you. Stand between three and you freeze");
			V("ModYsvLoom", "Loom Widow", "Half widow, half woman. Her line winds your frost onto her loom");
			V("ModYsvTarantula", "Hoarfrost Tarantula", "A shaggy frost spider. Every few hits shake a Broodling off its back");
			V("ModYsvHoarclaw", "Hoarclaw", "Grabs you in two ice pincers and throws you across the room");
			V("ModYsvGlasswing", "Glasswing", "A moth of ice glass. Crack her cocoon before she hatches healed");
			V("ModYsvWraith", "Snow Wraith", "A shroud of snow and moth wings. Its cold fills your pips up close");
			V("ModYsvWarden", "Rime Warden", "The Widow's gatekeeper. Challenged, you hit anything else for less");
			V("ModYsvGeode", "The Geode", "A walking geode. At half health it splits into two smaller halves");
			V("ModYsvOracle", "Prism Oracle", "Sits on a floating prism. Her light runs through the ice");
			// Geode Half gets a vault line of its own even though its tip passes None as special;
			// Vault does not look at tips.
			V("ModYsvGeodeHalf", "Geode Half", "Half of a split Geode. Faster, and its crystal heart is exposed");
			// Zhekra vault lines close the list; each key here should match a key given to T,
			// because Vault and Tips are looked up separately.
			V("ModZhkSiphon", "Blood Siphon", "A drone grown to drink. Killed full of blood, it bursts and heals its kin");
			V("ModZhkScarab", "Amber Scarab", "Rolls a ball of resin and bowls or hurls it. Without its ball it is almost harmless");
			V("ModZhkBloater", "Acid Bloater", "Floats on its own acid. It vents and zips round the room, then hangs limp");
			V("ModZhkAntlion", "Pit Antlion", "Sits at the bottom of a sliding sand pit and flicks back whatever climbs");
			V("ModZhkHunter", "Hunting Wasp", "A blue spider wasp. It stings marked prey and carries it off to the swarm");
			V("ModZhkGorger", "Blood Gorger", "A sac of stolen blood on stilt legs. It pumps the blood into its kin");
			V("ModZhkBotfly", "Botfly Matron", "Lays its egg in the hero. Every blow he takes while it is in him hatches a larva");
			V("ModZhkMortar", "Glue Mortar", "Its head is a barrel. It shells the hero through its kin, who spot for it");
			V("ModZhkStag", "Stag Titan", "Antler jaws longer than its body. They toss the hero up, but can't reach in close");
			V("ModZhkSunScarab", "Sun Scarab", "Rolls a glowing amber ball full of larvae and lets them out on the hero");
			// Last V call, so this key is the final element of VaultOrder; a monster added after
			// it would be listed after it.
			V("ModZhkGrubling", "Royal Grub", "A larva the Brood Mother fed on royal jelly until it grew into an Acid Grub");
		}
	}
}
