using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Jinx
{
    /// <summary>Jinx's monster traits: a single plate, with its count shown.</summary>
    public class JinxTraits : MonsterTraits
    {
        public JinxTraits()
        {
            maxPlates = 1;
            showPlateCount = true;
            Add<JinxMonster>();
        }
    }
}
