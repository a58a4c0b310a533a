/*
 * Runs a timed flash attack: restarting the coroutine by name cancels any running one, and the
 * eye's position is captured once at the start so the blackout, flash and range check all use that
 * spot even if it moves. After the shut hold and the crack warning the flash spawns, and a hero
 * within Radius is dazed only while moving.
 */
using System.Collections;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Umbrael
{
  // Unblinking Eye. Lights Out: shut - warning crack - one flash; a moving hero in range is dazed.
  public class UnblinkingEye: UmbraelBehaviour
  {
    public const float Dark = 3.5f;
    public const float Warn = 0.5f;
    public const float Radius = 90f;

    public static exSpriteAnimClip ShutClip;
    public static exSpriteAnimClip CrackClip;

    /// <summary>
    /// Calling again mid-sequence restarts the whole sequence from the blackout.
    /// </summary>
    public void ModUmbLightsOut() { StopCoroutine("LightsOut"); StartCoroutine("LightsOut"); }

    private IEnumerator LightsOut()
    {
      Vector2 at = Me;
      if (UmbraelFx.Blackout != null) FxFactory.SpawnOwned(UmbraelFx.Blackout, at, Own, 0f);
      Hold(ShutClip, 3f);
      yield return new WaitForSeconds(3f);
      if (!Alive) yield break;
      Hold(CrackClip, Warn);
      yield return new WaitForSeconds(Warn);
      if (!Alive) yield break;
      if (UmbraelFx.EyeFlash != null) SystemPool.Spawn(UmbraelFx.EyeFlash, (Vector3) at);
      GameObject hero = ModUtil.Hero();
      if (hero == null || ((Vector2) hero.transform.position - at).sqrMagnitude > Radius * Radius) yield break;
      Rigidbody body = hero.GetComponent<Rigidbody>();
      // Moving means Rigidbody speed above 5, since 25 is its square.
      bool moving = body != null && body.velocity.sqrMagnitude > 25f;
      Player player = hero.GetComponent<Player>();
      if (moving && player != null && ModStatus.Daze != null) player.AddStatus(ModStatus.Daze, Own, "umbeyeopens");
    }
  }
}
