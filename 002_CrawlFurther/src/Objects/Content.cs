using System;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Objects
{
    // Where a catalogued thing may be placed: on open floor, against a wall, or anywhere.
    public enum ObjPlace { Open, Wall, Anywhere }

    // Who may set off a contact object.
    [Flags] public enum ObjUser { Hero = 1, Monster = 2, Ghost = 4, Living = 3, Anyone = 7 }

    // The dungeon areas a kind may appear in.
    [Flags] public enum ObjEnv { Dungeon = 1, Crypt = 2, Mines = 4, Caves = 8, Any = 15 }

    // The kinds of room a thing may be placed in.
    [Flags] public enum ObjRoom { Fight = 1, Quiet = 2, Corridor = 4, Statue = 8,
                                  Trapped = 16, Stairs = 32,
                                  Any = Fight | Quiet | Corridor | Statue | Trapped
                                      | Stairs }

    // What arming the kind does: a player bump (Use), any contact (Touch)
    // or a hidden contact (Trap)
    public enum ObjKind { Use, Touch, Trap }
}
