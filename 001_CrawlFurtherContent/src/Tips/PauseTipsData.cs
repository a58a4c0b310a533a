/*
 * Holds a fixed, ordered table of help topics as one static array of PauseTopic values, built once
 * when the class is first used and never changed by any code here. Each entry passes four strings
 * and an array of text lines to the PauseTopic constructor. The lines are plain string literals
 * that use Unity rich-text color tags, all with the same hex color, to mark key words. The file
 * contains only data and no methods, so whatever reads Topics decides how the entries are shown,
 * in what order and which are picked.
 */
using System;
using CrawlFurther.UI;

namespace CrawlFurther.Content.Tips
{
    /// <summary>
    /// A static class with a single field, so it cannot be instantiated and has no state beyond
    /// that field. PauseTopic itself is not declared here and comes from one of the imported
    /// namespaces.
    /// </summary>
    public static class PauseTipsData
    {
        /// <summary>
        /// The array holds nineteen entries, and their order is the order they are written in. In
        /// the first nine entries, the second argument is a mixed-case name, and the third argument
        /// is the same name in capitals. The other ten entries pass an empty string as the second
        /// argument and use a capitalized heading as the third. The first argument is a lowercase
        /// key, and each key in the array is different. The readonly modifier stops the field from
        /// being pointed at another array, but it does not freeze the contents. Any code that can
        /// see Topics can still overwrite an element, such as Topics[0], at runtime.
        /// </summary>
        public static readonly PauseTopic[] Topics =
        {
            new PauseTopic("ysveld", "Ysveld", "YSVELD", "the Frost Widow", new[]
            {
                "<color=#d4be9c>Blizzard</color> (god perk): while Ysveld monsters fight, blizzards sweep the room and lay <color=#d4be9c>ice paths</color>.",
                "- The <color=#d4be9c>hero</color> slides on ice. <color=#d4be9c>Ysveld monsters</color> run faster on it.",
                "- A dying Ysveld monster leaves a patch of ice. <color=#d4be9c>The Pale Empress</color> brings blizzards more often.",
                "<color=#d4be9c>Rime:</color> frost hits fill <color=#d4be9c>frost pips</color> over the hero. Three pips <color=#d4be9c>pin</color> him in ice for a moment."
            }),
            new PauseTopic("kaurn", "Kaurn", "KAURN", "the Storm Forge", new[]
            {
                "<color=#d4be9c>Lightning arcs</color> (god perk): crackling arcs join nearby Kaurn monsters and iron rods. Crossing one <color=#d4be9c>zaps</color> the hero.",
                "<color=#d4be9c>Rods:</color> a Kaurn monster leaves an iron rod where it dies. Rods from attacks are arc posts too.",
                "<color=#d4be9c>Static sparks:</color> basic attacks store sparks. The <color=#d4be9c>special</color> fires them all at the hero.",
                "<color=#d4be9c>Static Build:</color> when your hair stands on end, stand by a rod: it takes the bolt."
            }),
            new PauseTopic("zhekra", "Zhekra", "ZHEKRA", "the Brood Queen", new[]
            {
                "<color=#d4be9c>Larvae</color> (god perk): a dying Zhekra monster hatches a weak, fast <color=#d4be9c>Hive Larva</color>.",
                "<color=#d4be9c>Swarm:</color> a Zhekra monster near any other monster <color=#d4be9c>swarms</color>: faster and fiercer.",
                "<color=#d4be9c>Mark:</color> an amber chevron over the hero. Every Zhekra near him swarms.",
                "<color=#d4be9c>Acid:</color> a green tint on the hero. He takes <color=#d4be9c>more damage</color>.",
                "<color=#d4be9c>Resin</color> roots the hero. <color=#d4be9c>Frenzy:</color> the Brood Mother speeds up every monster near her."
            }),
            new PauseTopic("belmora", "Bel'Mora", "BEL'MORA", "the Drowned Bell", new[]
            {
                "<color=#d4be9c>Rising Tide</color> (god perk): while Bel'Mora monsters fight, the tide leaves <color=#d4be9c>brine pools</color>. Bel'Mora monsters also spill brine where they die.",
                "- Brine <color=#d4be9c>slows the hero</color>.",
                "- <color=#d4be9c>Bel'Mora monsters</color> in brine <color=#d4be9c>heal</color>.",
                "<color=#d4be9c>Hooks and currents</color> haul the hero in. Cross a current sideways."
            }),
            new PauseTopic("umbrael", "Umbrael", "UMBRAEL", "the Hollow Mirror", new[]
            {
                "<color=#d4be9c>Echoes</color> (god perk): every Umbrael basic attack <color=#d4be9c>repeats a beat later</color> in the same spot. Dodge, then dodge again.",
                "<color=#d4be9c>Darkness</color> hides Umbrael monsters. When <color=#d4be9c>the Unblinking</color> opens its eye, stand still."
            }),
            new PauseTopic("ossivar", "Ossivar", "OSSIVAR", "the Marrow King", new[]
            {
                "<color=#d4be9c>Bone piles</color> (god perk): an Ossivar monster leaves bones where it dies. They <color=#d4be9c>crawl</color> to the nearest Ossivar and become a <color=#d4be9c>plate</color> that blocks a hit.",
                "<color=#d4be9c>Bleeding</color> draws Marrow Hounds, Gravetusks and Cairn Crows to you.",
                "<color=#d4be9c>Rattlebones:</color> while its skull lies on the floor, only the skull can be hurt.",
                "<color=#d4be9c>Church Grim</color> falls into bones once. Stand on the pile or it gets up."
            }),
            new PauseTopic("sylvene", "Sylvene", "SYLVENE", "the Rot Orchard", new[]
            {
                "<color=#d4be9c>Seeds</color> (god perk): a dying Sylvene monster drops a seed that ripens into a <color=#d4be9c>pod</color>. A ripe pod bursts with <color=#d4be9c>poison</color> when you come close.",
                "<color=#d4be9c>Grafted pods</color> ride on monsters' heads. <color=#d4be9c>Cordyceps</color> make the dead fight on."
            }),
            new PauseTopic("vhorrul", "Vhorrul", "VHORRUL", "the Tallow Saint", new[]
            {
                "<color=#d4be9c>Pyres</color> (god perk): a Vhorrul monster burns where it dies, then cools into a <color=#d4be9c>tallow slick</color>.",
                "<color=#d4be9c>Wax</color> slows you. <color=#d4be9c>Fire lights wax</color>. Tallow monsters <color=#d4be9c>heal</color> in unlit wax.",
                "<color=#d4be9c>Lantern Wraith</color> steals your soul flame. Step into fire to take it back."
            }),
            new PauseTopic("jinx", "Jinx", "JINX", "the Grinning Jester", new[]
            {
                "<color=#d4be9c>Wild Card</color> (god perk): each special flips a card over the monster: <color=#d4be9c>Hearts</color> heal, <color=#d4be9c>Spades</color> hit harder, <color=#d4be9c>Diamonds</color> block a hit, <color=#d4be9c>Clubs</color> run faster.",
                "<color=#d4be9c>Chance:</color> cards and dice curse or hurt at random. Every Jinx monster has a trick of its own."
            }),
            new PauseTopic("status", "", "STATUS", "mod status effects", new[]
            {
                "Mod crowd control is short:",
                "- <color=#d4be9c>Slow:</color> sludge at the feet.",
                "- <color=#d4be9c>Root:</color> roots grip the feet. Can still attack.",
                "- <color=#d4be9c>Stun:</color> stars over the head.",
                "After a chain of these the target is <color=#d4be9c>immune</color> for a while.",
                "<color=#d4be9c>Plates</color> (bone, shell, wax, ice, resin, card...) each block one hero hit."
            }),
            new PauseTopic("ghosts", "", "GHOSTS", "the ten ghost forms", new[]
            {
                "<color=#d4be9c>Wisp</color> is the normal ghost. Every form takes a body the usual way.",
                "<color=#d4be9c>Poltergeist:</color> throws hex bolts. <color=#d4be9c>Gleaner:</color> draws ectoplasm to you.",
                "<color=#d4be9c>Binder:</color> earns Gels and fuses them into bigger blobs.",
                "<color=#d4be9c>Banshee:</color> wails to slow the hero. <color=#d4be9c>Sexton:</color> digs graves that raise Revenants.",
                "<color=#d4be9c>Kindler:</color> lights Fusebelly bombs. <color=#d4be9c>Mason:</color> stone turrets spit on command.",
                "<color=#d4be9c>Hexer:</color> hexed heroes take more damage. <color=#d4be9c>Miser:</color> spends stored bodies on one big Mimic.",
                "<color=#d4be9c>Silver:</color> your monsters drop orbs. Eight send your next body up a tier.",
                "<color=#d4be9c>Gold:</color> jump out of a body and it fights on for you in gold.",
                "The Gleaner, Poltergeist and Binder each earn a <color=#d4be9c>blob</color> of their own through a challenge. Until then they spawn the regular blob. Silver and gold pick from every earned blob and the <color=#d4be9c>King Blob</color>.",
                "In a <color=#d4be9c>Brute</color>, <color=#d4be9c>Titan</color> or <color=#d4be9c>King Blob</color>, the <color=#d4be9c>ghost button</color> uses its special. Back only leaves the blob."
            }),
            new PauseTopic("slots", "", "SLOTS", "silver and gold", new[]
            {
                "The <color=#d4be9c>silver</color> and <color=#d4be9c>gold</color> slots sit last on the god, origin and ghost lists. A challenge opens each.",
                "- <color=#d4be9c>Idols:</color> pick a god's <color=#d4be9c>perk</color> and starters from any god (three for silver, four for gold).",
                "- <color=#d4be9c>Heroes:</color> pick your look and weapon (gold adds a spell). Every pick costs stats.",
                "- <color=#d4be9c>Ghosts:</color> your own look. Silver <color=#d4be9c>Ascends</color>, gold makes <color=#d4be9c>Thralls</color>.",
                "Your picks are saved for your player slot."
            }),
            new PauseTopic("unlocks", "", "UNLOCKS", "opening the slots", new[]
            {
                "Progress counts in every game you play (bots do not count) and is kept between games. A locked slot shows its count.",
                "- <color=#d4be9c>Silver origin</color>: kill <color=#d4be9c>400</color> monsters as the hero.",
                "- <color=#d4be9c>Gold origin</color>: win <color=#d4be9c>5</color> games as the hero.",
                "- <color=#d4be9c>Silver idol</color>: evolve your monsters <color=#d4be9c>60</color> times.",
                "- <color=#d4be9c>Gold idol</color>: evolve <color=#d4be9c>20</color> different final forms.",
                "- <color=#d4be9c>Silver ghost</color>: gather <color=#d4be9c>1000</color> ectoplasm as a ghost.",
                "- <color=#d4be9c>Gold ghost</color>: slay the hero <color=#d4be9c>40</color> times as a monster.",
                "- <color=#d4be9c>Blobs</color>: gather <color=#d4be9c>250</color> ectoplasm as the Gleaner, hit the hero with <color=#d4be9c>40</color> hex bolts, spawn <color=#d4be9c>40</color> blobs as the Binder.",
                "A banner on the next menu tells you when a slot opens."
            }),
            new PauseTopic("icons", "", "ICONS", "what the little markers mean", new[]
            {
                "Markers over the head:",
                "- <color=#d4be9c>Shields:</color> plates left.",
                "- <color=#d4be9c>Lightning bolts:</color> stored Kaurn sparks.",
                "- <color=#d4be9c>Ice crystals:</color> frost pips.",
                "- <color=#d4be9c>Red double chevron:</color> more damage.",
                "At the feet: <color=#d4be9c>green sparkles</color> heal, <color=#d4be9c>white streaks</color> mean faster, a <color=#d4be9c>blue skid</color> means ice."
            }),
            new PauseTopic("bosses", "", "BOSSES", "the mod's two bosses", new[]
            {
                "<color=#d4be9c>The Leviathan</color> (Bel'Mora): tides wash the arena. Its heads jet brine, hook the hero and spit.",
                "<color=#d4be9c>Pandemonium</color> (Jinx): its Wheel of Misfortune drops knives, bombs and Jack-in-the-Boxes. Its tentacles juggle and throw dice; its eye sweeps a golden beam."
            }),
            new PauseTopic("items3", "", "TRINKETS", "new potions and trinkets", new[]
            {
                "<color=#d4be9c>Potions</color> change stats for good. Some have a short catch, shown on the hero.",
                "<color=#d4be9c>Trinket markers:</color> a <color=#d4be9c>linen roll</color> is the Bandage, a <color=#d4be9c>red crosshair</color> is the Wanted mark, a <color=#d4be9c>coin</color> is the Gambler's flip.",
                "Two trinkets are never sold. The first hides behind a cracked wall."
            }),
            new PauseTopic("objects", "", "OBJECTS", "new traps and shrines", new[]
            {
                "<color=#d4be9c>Ghost traps:</color> step a ghost in, aim with movement, attack to fire. Each shows its tip the first time.",
                "<color=#d4be9c>On the floor:</color> <color=#d4be9c>Iron Snares</color> bite and hold. <color=#d4be9c>Warp Stones</color> come in pairs.",
                "<color=#d4be9c>For the hero</color> (outside fights): <color=#d4be9c>Mending Spring</color> heals, <color=#d4be9c>Weapon Rack</color> swaps your weapon, <color=#d4be9c>Ward Shrine</color> softens hits, <color=#d4be9c>Cursed Altar</color> trades safety for damage, <color=#d4be9c>Strongboxes</color> hold gold, or a mimic.",
                "<color=#d4be9c>Spirit Urn:</color> a ghost smashes it for ectoplasm."
            }),
            new PauseTopic("objects2", "", "FUN", "party, games and secrets", new[]
            {
                "<color=#d4be9c>Jukebox:</color> changes the music for the floor.",
                "<color=#d4be9c>Disco Ball:</color> stand on lit tiles to the beat for <color=#d4be9c>Disco Fever</color>.",
                "<color=#d4be9c>Confetti Cannon:</color> dazes all in front, then everyone runs faster.",
                "<color=#d4be9c>Pinata:</color> hit it for gold. <color=#d4be9c>Bounce Shroom:</color> a springy jump. <color=#d4be9c>Firework Crate:</color> light it and stand back.",
                "<color=#d4be9c>Games of chance:</color> the <color=#d4be9c>Slot Machine</color>, the <color=#d4be9c>Fortune Teller</color> and the <color=#d4be9c>Wishing Well</color> pay out gold, health or ectoplasm.",
                "<color=#d4be9c>Secrets:</color> some objects keep a secret. The vault holds a riddle for each."
            }),
            new PauseTopic("statues", "", "STATUES", "secret statues", new[]
            {
                "Now and then a statue room holds a <color=#d4be9c>secret statue</color> with a <color=#d4be9c>gold seam</color> on its plinth. Only a ghost can wake it.",
                "- <color=#d4be9c>Grotesque:</color> turns to stone and throws hits back.",
                "- <color=#d4be9c>Sixfold Idol:</color> a random weapon every swing.",
                "- <color=#d4be9c>Gambit:</color> leaps like a chess knight.",
                "- <color=#d4be9c>Caryatid:</color> raises marble columns.",
                "- <color=#d4be9c>Lachrymosa (legendary):</color> stone while watched, swift unseen. She puts out the lights."
            }),
        };
    }
}
