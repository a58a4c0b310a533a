using System.Collections;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Umbrael
{
  // Wraith's Held Time: hits on the hero are held in a sand glass over the hero for a few seconds; then a
  // shadow marks the spot and a sand column deals the held damage plus a bit per held hit.
  public class WraithHeldTime: UmbraelBehaviour
  {
    public const float Held = 3f;
    public const float Shadow = 0.5f;
    public const float PerHit = 0.2f;
    public const float GlassY = 26f;   // the glass tile hangs above the hero, in ModAttach local space

    private float m_until = -99f;
    private float m_held;
    private int m_count;
    private GameObject m_glass;
    private GameObject m_on;

    protected override void OnEnable() { base.OnEnable(); m_until = -99f; }
    protected override void OnDisable() { base.OnDisable(); DropGlass(); m_until = -99f; }

    private void DropGlass()
    {
      if (m_glass != null && m_on != null) ModAttach.Drop(m_glass, m_on);
      m_glass = null;
    }

    public void ModUmbTimeOut()
    {
      GameObject hero = ModUtil.Hero();
      if (hero == null) return;
      StopCoroutine("Release");
      DropGlass();
      m_on = hero;
      m_held = 0f;
      m_count = 0;
      m_until = Time.time + Held;
      if (UmbraelFx.SandGlass != null)
        m_glass = ModAttach.Spawn(UmbraelFx.SandGlass, hero, new Vector2(0f, GlassY), 0.05f, true);
      StartCoroutine("Release");
    }

    public override bool HoldHitOnHero(DamageInfo d)
    {
      if (Time.time > m_until) return false;
      m_held += d.m_amount;
      m_count++;
      if (m_glass != null && UmbraelFx.SandFill != null)
        UmbraelFx.Play(m_glass, UmbraelFx.SandFill[Mathf.Min(4, m_count)]);
      return true;
    }

    private IEnumerator Release()
    {
      yield return new WaitForSeconds(Held);
      m_until = -99f;
      DropGlass();
      if (m_count == 0 || m_on == null || !Alive) yield break;
      Vector2 at = (Vector2) m_on.transform.position;   // where the hero stood when the glass turned
      if (UmbraelFx.SandShadow != null) SystemPool.Spawn(UmbraelFx.SandShadow, (Vector3) at);
      yield return new WaitForSeconds(Shadow);
      if (UmbraelFx.SandColumn == null) yield break;
      GameObject fx = FxFactory.SpawnOwned(UmbraelFx.SandColumn, at, Own, 0f);
      DamageEffect zone = fx != null ? fx.GetComponent<DamageEffect>() : null;
      if (zone != null) R.Set(zone, "m_damage", m_held + PerHit * m_count);
    }
  }
}
