using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
  // The puddle under an Acid Belch line: a hero standing inside its oval is marked Spoiled.
  public class BilePuddleFx: MonoBehaviour
  {
    public const float Life = 4f;
    private const float HalfW = 9f;   // the oval's half width
    private const float HalfH = 4f;

    private void Update()
    {
      GameObject hero = Util.ModUtil.Hero();
      if (hero == null) return;
      Vector2 d = (Vector2) hero.transform.position - (Vector2) transform.position;
      if (d.x * d.x / (HalfW * HalfW) + d.y * d.y / (HalfH * HalfH) <= 1f) Spoiled.Mark(hero);
    }
  }
}
