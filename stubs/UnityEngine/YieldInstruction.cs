// Stand-in for the engine's UnityEngine.YieldInstruction.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
