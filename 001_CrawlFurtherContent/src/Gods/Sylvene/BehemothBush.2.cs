using System.Collections;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
  // Behemoth's Bush: a pooled bush sprite trails behind the behemoth along its heading. A hard brake or a sharp
  // turn on a fast run swings it: a hit is spawned, the bush vanishes briefly and returns behind.
  public class BehemothBush: SylveneBehaviour
  {
    public const float Trail = 20f;     // distance behind
    public const float TautTime = 0.15f;
    public const float Cooldown = 1.4f;
    public const float TurnDeg = 80f;   // a defining turn (~90 with input wobble)

    private GameObject m_bush;          // spawned bush root (pooled)
    private exSpriteAnimation m_bushAnim;
    private exSprite m_bushSprite;
    private Vector2 m_bushPos;
    private Vector2 m_lastDir;
    private float m_lastSpeed;
    private float m_ready;
    private float m_turnClock;
    private bool m_swinging;

    protected override void OnEnable()
    {
      base.OnEnable();
      m_bush = null;
      m_swinging = false;
      m_ready = 0f;
      m_lastSpeed = 0f;
      m_lastDir = Vector2.zero;
    }

    protected override void OnDisable() { base.OnDisable(); DropBush(); }

    private void Update()
    {
      if (!Alive) { DropBush(); return; }
      if (m_bush == null) SpawnBush();
      if (m_bush == null) return;
      Vector2 vel = Move != null ? Move.GetVelocity() : Vector2.zero;
      float spd = vel.magnitude;
      Vector2 dir = spd > 1f ? vel / spd : (m_lastDir.sqrMagnitude > 0f ? m_lastDir : (Face * -1f));

      if (!m_swinging)
      {
        Vector2 trail = Me - dir * Trail;
        m_bushPos = Vector2.Lerp(m_bushPos, trail,
          1f - Mathf.Exp(-6f * Time.deltaTime));
        Vector2 off = m_bushPos - Me;
        if (off.magnitude > Trail + 6f) m_bushPos = Me + off.normalized * (Trail + 6f);
        Place();
        // Defining turn: hard brake, or a sharp cut at a fast run; slam, jerk back, re-trail.
        if (Time.time >= m_ready && !InAttack)
        {
          bool brake = m_lastSpeed > 35f && spd < 8f;
          bool turn = spd > 30f && m_lastDir.sqrMagnitude > 0f && Vector2.Angle(m_lastDir, dir) > TurnDeg;
          if (brake || turn) StartCoroutine(Swing(SylveneFx.BushSwing));
        }
      }

      // Heading memory: a fixed cadence (not a per-frame lerp - that keeps a corner-cut window open
      // every frame) so a 90 cut can trip one frame after the input swing.
      if (spd > 1f)
      {
        m_turnClock += Time.deltaTime;
        if (m_turnClock > 0.12f) { m_lastDir = dir; m_turnClock = 0f; }
      }
      m_lastSpeed = Mathf.Lerp(m_lastSpeed, spd, 0.5f);
    }

    // An immediate big swing, cutting off any running one.
    public void ModSylBushSlam()
    {
      if (!Alive || m_bush == null || m_swinging) return;
      StopAllCoroutines();
      StartCoroutine(Swing(SylveneFx.BushSwingBig));
    }

    private IEnumerator Swing(GameObject hit)
    {
      m_swinging = true;
      m_ready = Time.time + Cooldown;
      if (m_bushAnim != null && SylveneFx.BushTaut != null) m_bushAnim.Play(SylveneFx.BushTaut);
      yield return new WaitForSeconds(TautTime);
      if (!Alive) { m_swinging = false; yield break; }
      if (hit != null) FxFactory.SpawnOwned(hit, Me, Own, Side < 0f ? 180f : 0f);
      // Jerk back behind (the sprite is hidden mid-jerk; the hit travels on its own).
      if (m_bushSprite != null) m_bushSprite.enabled = false;
      yield return new WaitForSeconds(0.25f);
      m_bushPos = Me - Face * Trail;
      if (m_bushSprite != null) m_bushSprite.enabled = true;
      if (m_bushAnim != null && SylveneFx.BushDrag != null) m_bushAnim.Play(SylveneFx.BushDrag);
      Place();
      m_swinging = false;
    }

    // Spawned from the pool, despawned when the behemoth goes.
    private void SpawnBush()
    {
      if (SylveneFx.Bush == null) return;
      m_bushPos = Me - Face * Trail;
      m_bush = SystemPool.Spawn(SylveneFx.Bush, m_bushPos);
      if (m_bush == null) return;
      // The pooled sprite's enabled flag survives a recycle - set it directly.
      m_bushAnim = m_bush.GetComponent<exSpriteAnimation>();
      m_bushSprite = m_bush.GetComponent<exSprite>();
      if (m_bushSprite != null) m_bushSprite.enabled = true;
      if (m_bushAnim != null)
      {
        if (SylveneFx.BushTaut != null && m_bushAnim.GetAnimation(SylveneFx.BushTaut.name) == null) m_bushAnim.AddAnimation(SylveneFx.BushTaut);
        if (SylveneFx.BushDrag != null) m_bushAnim.Play(SylveneFx.BushDrag);
      }
      Place();
    }

    private void Place()
    {
      if (m_bush == null) return;
      Vector3 p = m_bush.transform.position;
      m_bush.transform.position = new Vector3(m_bushPos.x, m_bushPos.y, p.z);
      // Faces the behemoth.
      Vector3 s = m_bush.transform.localScale;
      float dir = Me.x >= m_bushPos.x ? 1f : -1f;
      m_bush.transform.localScale = new Vector3(Mathf.Abs(s.x) * dir, s.y, s.z);
    }

    private void DropBush()
    {
      if (m_bush == null) return;
      GameObject go = m_bush;
      m_bush = null;
      if (go.activeInHierarchy && !SystemMain.GetDeloadInProgress()) SystemPool.Despawn(go);
    }
  }
}
