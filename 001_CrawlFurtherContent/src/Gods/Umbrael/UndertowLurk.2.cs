/*
 * Dive-and-ride attack: ModUmbLurk picks the closest living other monster within Reach and starts
 * the Lurk coroutine, which makes the shade invincible and non-colliding, parks ink under the host
 * and follows it, biting a hero who comes close. m_riding guards against a second dive and also
 * makes BlockHeroHit refuse hero damage for the whole ride, fade included. OnDisable and DropInk
 * undo the ink and collision state if the ride is cut short.
 */
using System.Collections;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Umbrael
{
  // Undertow Lurk: the shade sinks under the nearest ally within reach and rides it for 4s, biting the hero in
  // range (at most two bites, 0.7s apart); with no ally it hides in place for 3s.
  public class UndertowLurk: UmbraelBehaviour
  {
    public const float Reach = 60f;
    public const float Ride = 4f;
    public const float Alone = 3f;
    public const float BiteRange = 24.0f;
    public const float BiteGap = 0.7f;

    public static exSpriteAnimClip LurkClip;
    public static exSpriteAnimClip BiteClip;
    public static exSpriteAnimClip SurfaceClip;

    private GameObject m_ink;
    private Transform m_under;
    private bool m_riding;

    protected override void OnEnable()
    {
      base.OnEnable();
      m_riding = false;
      m_under = null;
    }

    protected override void OnDisable()
    {
      base.OnDisable();
      DropInk();
      // Restores the collision that Lurk switched off if the shade is disabled mid-ride.
      if (m_riding && Body != null) Body.AnimCollideOn();
      m_riding = false;
    }

    private void DropInk()
    {
      if (m_ink != null)
      {
        // Ink under a host goes back through ModAttach; ink laid in place is despawned unless a
        // deload is in progress.
        if (m_under != null) ModAttach.Drop(m_ink, m_under.gameObject);
        else if (m_ink.activeInHierarchy && !SystemMain.GetDeloadInProgress()) SystemPool.Despawn(m_ink);
      }
      m_ink = null;
    }

    public override bool BlockHeroHit(DamageInfo d) { return m_riding; }

    public void ModUmbLurk()
    {
      if (m_riding) return;
      ModMonster best = null;
      // Distances are compared squared: only others strictly closer than Reach qualify, e.g. one
      // at 50 gives 2500 < 3600.
      float bestDist = UndertowLurk.Reach * UndertowLurk.Reach;
      foreach (ModMonster other in Object.FindObjectsOfType<ModMonster>())
      {
        if (other == null || other == Monster || !other.Alive) continue;
        float d = ((Vector2) other.transform.position - Me).sqrMagnitude;
        if (d < bestDist) { bestDist = d; best = other; }
      }
      StartCoroutine(Lurk(best));
    }

    private IEnumerator Lurk(ModMonster ally)
    {
      // A host gives a 4s ride; with none the shade hides 3s in place.
      float ride = ally != null ? Ride : Alone;
      m_riding = true;
      BodyEvent("AnimStartInvincibility");
      BodyEvent("AnimCollideOff");        // nothing clips into or against the shade mid-dive, heroes included
      m_under = ally != null ? ally.transform : null;
      if (UmbraelFx.InkUnder != null)
        m_ink = ally != null
          ? ModAttach.Spawn(UmbraelFx.InkUnder, ally.gameObject, Vector2.zero, -0.02f, true)
          : SystemPool.Spawn(UmbraelFx.InkUnder, (Vector3) Me);

      float end = Time.time + ride;
      float next = 0f;
      int bites = 0;
      bool looped = false;
      Hold(LurkClip, end - Time.time);
      // The ride ends at the timeout, after the second bite, or on death; with no host the loop
      // just waits frame by frame.
      while (Time.time < end && bites < 2 && Alive)
      {
        // The ink switches to its loop shortly after the drop.
        if (!looped && m_ink != null && Time.time > end - ride + 0.2f) { UmbraelFx.Play(m_ink, UmbraelFx.InkLoop); looped = true; }
        if (ally != null)
        {
          if (!ally.Alive || !ally.gameObject.activeInHierarchy) break;
          // Re-teleported every frame so the shade stays one unit below the moving host.
          ModUtil.Teleport(gameObject, (Vector2) ally.transform.position + new Vector2(0f, -1f));
          Vector2 diff = HeroPos - Me;
          // next starts at 0, so the first bite is immediate once the hero is within 24 (576
          // squared).
          if (Time.time >= next && diff.sqrMagnitude < BiteRange * BiteRange)
          {
            next = Time.time + BiteGap;
            bites++;
            Monster.FaceHero();
            Hold(BiteClip, 0.45f);
            if (UmbraelFx.VenomBite != null)
              FxFactory.SpawnOwned(UmbraelFx.VenomBite, Me + diff.normalized * 8f + new Vector2(0f, 8f), Own, AngleTo(Me, HeroPos));
            yield return new WaitForSeconds(0.45f);
            // The lurk pose is resumed only for the time left; after a second bite the loop exits
            // here.
            if (Time.time < end) Hold(LurkClip, end - Time.time);
            continue;
          }
        }
        yield return null;
      }

      // m_riding stays true through the 0.25s fade, so hero hits remain blocked until the shade
      // surfaces.
      if (m_ink != null) UmbraelFx.Play(m_ink, UmbraelFx.InkFade);
      yield return new WaitForSeconds(0.25f);
      DropInk();
      m_under = null;
      m_riding = false;
      BodyEvent("AnimStopInvincibility");
      BodyEvent("AnimCollideOn");
      if (Alive) Hold(SurfaceClip, 0.45f);
    }
  }
}
