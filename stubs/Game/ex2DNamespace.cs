// Stand-in for the game's ex2D namespace: the engine plug-in's helpers the mod imports but the
// stand-in's ex2D types all live in the global namespace.
namespace ex2D
{
    internal static class ex2DNamespace
    {
    }
}
