// Stand-in for the game's ePlatform: platform flags.
using System;

[Flags]
public enum ePlatform
{
    kPlatform_None = 0,
    kPlatform_PC = 1,
    kPlatform_Android = 2,
    kPlatform_Console = 4,
    kPlatform_All = kPlatform_PC | kPlatform_Android | kPlatform_Console,
}
