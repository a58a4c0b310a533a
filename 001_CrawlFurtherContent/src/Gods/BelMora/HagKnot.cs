/*
 * Ties the hero in a knot when Bel's rasp hits her. A glob hit only coats her. A rasp hit roots
 * the hero and starts a coroutine that draws a wrap and then a hold following her for the wind-up.
 * If Bel and the hero are both still present and within Reach at the end, a snap and a damaging
 * tear spawn on her. One pooled effect slot, managed by Show and Drop, holds the overlay currently
 * drawn. The m_tying flag keeps a second rasp from starting a second knot.
 */
using System.Collections;
using UnityEngine;
using Util=CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora
{
    using Monsters=CrawlFurther.Monsters;
  // The Hag's knot, as Bel's Swallow. A glob that hits the hero coats her; a rasp
  // ties her:
  //
  //   wrap   the hero is rooted and wrapped for the wind-up.
  //   hold   after a moment the wrap gives way to a hold that follows her.
  //   snap   if she is still within reach when it ends, the knot snaps and tears.
  public class HagKnot : BelBehaviour
  {
    public const float Delay = 0.8f;     // the wind-up
    public const float Reach = 40f;
    public const float WrapTime = 0.25f;

    // One pose, held for the whole wind-up: the same knot while she closes it.
    public static exSpriteAnimClip KnotClip;

    /// <summary>
    /// True while Tie runs. It blocks overlapping knots.
    /// </summary>
    bool m_tying;
    GameObject m_on;          // the effect drawn over the hero, if any

    protected override void OnEnable()     { base.OnEnable();  m_tying = false; }

    // Switched off before the queue ran: drop the bind, so it never holds a hero Bel
    // is no longer watching.
    protected override void OnDisable()    { base.OnDisable(); Drop(); m_tying = false; }

    public override void OnHitHero(DamageInfo d)
    {
      // A glob hit coats the hero and never ties her.
      if(HitFrom(d, BelMoraFx.HagGlob)) { HeroSlime.Coat(); return; }
      if(!HitFrom(d, BelMoraFx.HagRasp) || m_tying || !gameObject.activeInHierarchy) return;
      StartCoroutine(Tie());
    }

    // The effect drawn over the hero, one at a time; returned to the pool unless the
    // level is unloading.
    void Drop()
    {
      // The pool despawn is skipped during level unload or when the effect is already inactive.
      // The reference is cleared in every case.
      if(m_on != null && m_on.activeInHierarchy && !SystemMain.GetDeloadInProgress()) SystemPool.Despawn(m_on);
      m_on = null;
    }

    void Show(GameObject template, Vector2 at)
    {
      // Replaces any overlay already shown, so at most one sits in m_on.
      Drop();
      if(template != null) m_on = SystemPool.Spawn(template, (Vector3)at);
    }

    IEnumerator Tie()
    {
      m_tying = true;
      var hero = Util.ModUtil.Hero();
      if(hero == null) { m_tying = false; yield break; }

      // The pose lasts 0.9 s, a tenth of a second longer than the 0.8 s wind-up.
      if(Alive) Hold(KnotClip, Delay + 0.1f);
      if(hero.GetComponent<Player>() is Player p) p.AddStatus(Monsters.ModStatus.Root, Own, "bel");   // it is the bind
      Show(BelMoraFx.HagWrap, hero.transform.position);
      // The wrap is moved out of m_on, so the Show of the hold, which calls Drop, does not despawn
      // it.
      var wrap = m_on; m_on = null;   // kept apart, so the hold does not drop it

      float t = 0f; bool holding = false;
      // Both overlays are moved to the hero's position each frame so they stay on her while she is
      // rooted.
      while(t < Delay && Alive && hero != null && hero.activeInHierarchy)
      {
        t += Time.deltaTime;
        var at = (Vector2)hero.transform.position;
        if(wrap != null && wrap.activeInHierarchy) wrap.transform.position = (Vector3)at;
        // After the wrap time the hold is drawn over her.
        if(!holding && t >= WrapTime) { holding = true; Show(BelMoraFx.HagHold, at); }
        if(m_on != null) m_on.transform.position = (Vector3)at;   // follows her
        yield return null;
      }

      Drop();
      m_tying = false;

      // Bel gone, the hero gone, or out of reach: no snap.
      if(!Alive || hero == null || !hero.activeInHierarchy) yield break;
      // A squared distance compare: more than 40 units away, or over 1600 squared, means no snap.
      if((Me - (Vector2)hero.transform.position).sqrMagnitude > Reach*Reach) yield break;

      // The snap, and the tear that hurts her.
      if(BelMoraFx.HagSnap != null) SystemPool.Spawn(BelMoraFx.HagSnap, hero.transform.position);
      if(BelMoraFx.HagTear != null)
        Monsters.FxFactory.SpawnOwned(BelMoraFx.HagTear, (Vector2)hero.transform.position, Own, 0f);
    }
  }
}
