// Stand-in for another mod: what the boss kit is told about a boss.
namespace BossKit
{
    public class BossInfo
    {
        /// <summary>The name of the game's boss the kit boss is built from.</summary>
        public string TemplateName;
    }
}
