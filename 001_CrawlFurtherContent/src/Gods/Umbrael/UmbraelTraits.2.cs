using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Umbrael
{
  // Umbrael traits: hidden wherever darkness covers the spot.
  public class UmbraelTraits: MonsterTraits
  {
    public UmbraelTraits()
    {
      hiddenAt = DarknessFx.Covers;
      Add<UmbraelMonster>();
    }
  }
}
