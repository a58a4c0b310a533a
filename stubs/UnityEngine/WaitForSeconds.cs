// Stand-in for the engine's UnityEngine.WaitForSeconds.
namespace UnityEngine
{
    public class WaitForSeconds : YieldInstruction
    {
    }
}
