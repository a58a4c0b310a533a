// Stand-in for the engine's UnityEngine.WaitForSeconds: a coroutine yielding it resumes after that much game time.
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
}
