using System;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Objects
{
    // Where a catalogued thing may be placed: on open floor, against a wall, or anywhere.
    // (Centre: the middle of the room.) The other names are the same places as the code calls them.
    public enum ObjPlace { Open, Wall, Anywhere, Centre, Floor = Open, Rect = Open, Any = Anywhere }

    // Who may set off a contact object.
    // (Both: the hero and the ghosts; Enemies: the hero and the monsters.)
    [Flags] public enum ObjUser { Hero = 1, Monster = 2, Ghost = 4, Living = 3, Anyone = 7,
                                  Any = Anyone, Both = Hero | Ghost, Enemies = Living, HeroAndMonster = Living }

    // The dungeon areas a kind may appear in.
    // (Carved: the built areas; Caved: the dug ones.)
    [Flags] public enum ObjEnv { Dungeon = 1, Crypt = 2, Mines = 4, Caves = 8, Any = 15,
                                 Carved = Dungeon | Crypt, Caved = Mines | Caves }

    // The kinds of room a thing may be placed in.
    // The other names are the same kinds of room as the content calls them.
    [Flags] public enum ObjRoom { Fight = 1, Quiet = 2, Corridor = 4, Statue = 8,
                                  Trapped = 16, Stairs = 32,
                                  Any = Fight | Quiet | Corridor | Statue | Trapped
                                      | Stairs,
                                  CrossingRoom = Fight | Quiet, CrossingNonBoss = CrossingRoom,
                                  DenWarren = Fight, Burrow = Fight,
                                  Fountain = Quiet, Grave = Quiet, Graveyard = Quiet, Treasure = Quiet,
                                  Merchant = Quiet, Arcane = Quiet, Start = Quiet,
                                  Chapel = Statue, Religious = Statue, Sanctum = Statue }

    // What arming the kind does: a player bump (Use), any contact (Touch)
    // or a hidden contact (Trap)
    public enum ObjKind { Use, Touch, Trap, ActionProp = Use, Prop = Use, Toggle = Touch }
}
