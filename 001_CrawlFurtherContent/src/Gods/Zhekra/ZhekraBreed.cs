/*
 * Per-monster behaviours for a brood of bugs, each a ZhkBehaviour subclass driven by Mod* calls,
 * hero contacts and hero hits. The antlion opens a pit that changes the hero's pace and flicks her
 * inward. The beetle shoves her and roots her near resin. The bloater darts and then goes limp.
 * The colossus turns slowly, takes damage by side and bulldozes. The drone, gorger, grub and comb
 * change their clips or stats as hits and contacts pile up. Hero movement is done by teleporting
 * her a little each frame inside coroutines, and flags like m_zipping and m_shoving stop a second
 * run from starting while one is still going.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra {
  // The spawns the bugs keep - antlion pit, beetle shove. ---------------------
  public class AntlionPit : ZhkBehaviour {
    public static exSpriteAnimClip PitIdle, FlickClip, EmergeClip;
    /// <summary>
    /// Pace multipliers are 0.5 when walking out and 1.3 when walking in. FlickPull caps how far
    /// one flick moves the hero, and FlickEvery is the number of seconds between flicks.
    /// </summary>
    public const float PitRadius = 30f, PitTime = 5f, OutSpeed = 0.5f, InSpeed = 1.3f,
                       FlickEvery = 0.8f, FlickPull = 10f;
    Vector2 m_centre;
    float m_until;                      // until then this bug owns a pit
    float m_flick;                      // cooldown to its next flick
    /// <summary>
    /// Records that this bug set a speed multiplier, so restoring pace only resets the hero's speed
    /// when this bug changed it.
    /// </summary>
    bool m_slowing;
    PlayerMovement m_heroMove;

    protected override void OnEnable() {
      base.OnEnable();
      m_until = 0f;
    }
    protected override void OnDisable() {
      base.OnDisable();
      m_until = 0f;
      // Restores pace so a disabled bug never leaves the hero slowed.
      Slope(1f);
    }

    /// <summary>
    /// Setting m_until to zero closes the pit at once.
    /// </summary>
    bool InPit { get { return Time.time < m_until; } }

    /// <summary>
    /// Calling this while a pit is open re-centres it and restarts its timer. The first flick comes
    /// 0.4 s after opening.
    /// </summary>
    public void ModZhkPit() {
      if (!Alive) return;
      m_centre = Me;
      m_until = Time.time + PitTime;
      m_flick = 0.4f;

      if (ZhekraFx.Pit != null) SystemPool.Spawn(ZhekraFx.Pit, m_centre);
      // The pit idle is held 0.4 s past the pit's close.
      Hold(PitIdle, PitTime + 0.4f);
      StartCoroutine(Climb());
    }

    // When the pit closes, the hero's pace is restored and the bug emerges.
    IEnumerator Climb() {
      yield return new WaitForSeconds(PitTime);
      Slope(1f);
      if (Alive && EmergeClip != null && Anim != null) {
        Ensure(EmergeClip);
        Anim.Play(EmergeClip.name);
      }
    }

    // the hero's pace inside the pit
    void Slope(float k) {
      if (m_heroMove == null) return;
      // Any k within 0.01 of 1 counts as normal pace, so 0.995 resets the speed rather than
      // setting it. The reset only happens if this bug did the slowing.
      if (Mathf.Abs(k - 1f) < 0.01f) {
        if (m_slowing) m_heroMove.ResetSpeedMultiplier();
        m_slowing = false;
      } else {
        m_heroMove.SetSpeedMultiplier(k);
        m_slowing = true;
      }
    }

    void Update() {
      if (!InPit) return;
      // A bug that dies mid-pit closes the pit and restores pace.
      if (!Alive) { m_until = 0f; Slope(1f); return; }

      var hero = ModUtil.Hero();
      if (hero == null) { Slope(1f); return; }
      // The PlayerMovement is cached, and fetched again if the hero object has changed.
      if (m_heroMove == null || m_heroMove.gameObject != hero)
        m_heroMove = hero.GetComponent<PlayerMovement>();

      var off = (Vector2)hero.transform.position - m_centre;
      // Outside the 30-unit radius the hero moves at normal pace, and the flick timer pauses
      // because this returns before the countdown.
      if (off.sqrMagnitude > PitRadius * PitRadius) { Slope(1f); return; }

      // walking out is the sanctioned response - half pace up the wall.
      var vel = m_heroMove != null ? m_heroMove.GetVelocity() : Vector2.zero;
      // Pace only changes while the hero's speed is above 1; standing still keeps the last
      // multiplier. If the hero is at (10,0) from the centre moving at (5,0), the dot product is
      // 50, so pace is 0.5.
      if (vel.sqrMagnitude > 1f)
        Slope(Vector2.Dot(vel, off) > 0f ? OutSpeed : InSpeed);

      m_flick -= Time.deltaTime;
      if (m_flick > 0f) return;
      m_flick = FlickEvery;
      StartCoroutine(Flick(hero));
    }

    // THE FLICK: the bug turns to her and throws, and the sand pulls her
    // towards the pit's centre.
    IEnumerator Flick(GameObject hero) {
      Monster.Face(hero.transform.position);
      if (FlickClip != null && Anim != null) {
        Ensure(FlickClip);
        Anim.Play(FlickClip.name);
      }
      yield return new WaitForSeconds(0.08f);                    // the arm motion precedes the throw
      if (!Alive || hero == null) yield break;

      var at = (Vector2)hero.transform.position;
      if (ZhekraFx.SandFlick != null) SystemPool.Spawn(ZhekraFx.SandFlick, at);
      if (ZhekraFx.FlickHit != null)
        FxFactory.SpawnOwned(ZhekraFx.FlickHit, at + new Vector2(0, 6), Own);  // the chest read, never the feet
      // The pull is min(FlickPull, distance), so the hero never overshoots the centre. From 25
      // units away she moves 10 units; from 6 units away she lands on the centre.
      var off = m_centre - at;
      if (off.sqrMagnitude > 1f)
        ModUtil.Teleport(hero, ModUtil.SafePoint(at,
          at + off.normalized * Mathf.Min(FlickPull, off.magnitude)));

      yield return new WaitForSeconds(0.25f);
      // Returns to the pit idle only if the pit is still open after the throw.
      if (Alive && InPit && PitIdle != null && Anim != null) Anim.Play(PitIdle.name);
    }
  }

  public class BeetleShove : ZhkBehaviour {
    /// <summary>
    /// A shove moves the hero 16 units over 0.12 s. ResinReach is how close resin must be to the
    /// landing point for the root to apply.
    /// </summary>
    public const float Push = 16f, PushTime = 0.12f, ResinReach = 11f;

    protected override void OnHeroContact(DamageInfo d, string effect) {
      if (effect != "ModZhkBeetleSnap") return;
      var hero = ModUtil.Hero();
      if (hero == null) return;
      var dir = (Vector2)hero.transform.position - Me;
      // If the hero is within 1 unit, the bug's facing is used instead, because normalising a
      // near-zero offset gives no usable direction.
      dir = dir.sqrMagnitude > 1f ? dir.normalized : Face;
      StartCoroutine(Shove(hero, dir));
    }

    IEnumerator Shove(GameObject hero, Vector2 dir) {
      if (ZhekraFx.Skid != null) SystemPool.Spawn(ZhekraFx.Skid, hero.transform.position);
      var from = (Vector2)hero.transform.position;
      var to = ModUtil.SafePoint(from, from + dir * Push);
      // Linear travel: at t = 0.06 the hero is 8 units along. The loop can end short of PushTime,
      // so the final teleport puts her exactly on the clamped target.
      for (float t = 0f; t < PushTime; t += Time.deltaTime) {
        if (hero == null || !hero.activeInHierarchy) yield break;
        ModUtil.Teleport(hero, Vector2.Lerp(from, to, t / PushTime));
        yield return null;
      }
      if (hero == null) yield break;
      ModUtil.Teleport(hero, to);

      // The root is applied only if resin is within 11 units of the landing point and crowd
      // control is allowed on the hero.
      if (Registered<ZhkResinFx>.Nearest(to, ResinReach) == null) yield break;
      if (!ModStatus.AllowCrowdControl(hero)) yield break;
      var play = hero.GetComponent<Player>();
      if (play != null && ZhekraFx.Root != null) play.AddStatus(ZhekraFx.Root, Own, "zhkstick");
      if (ZhekraFx.ResinPop != null) SystemPool.Spawn(ZhekraFx.ResinPop, to);
    }
  }

  // THE BLOATER'S BELLOWS.  It darts about, then goes limp and takes more
  // damage from the hero until the limp timer runs out.
  public class BloaterDeflate : ZhkBehaviour {
    /// <summary>
    /// Arrays are indexed by size, where 0 is the biggest and 2 the smallest.
    /// </summary>
    public static exSpriteAnimClip[] Idles, Runs;      // sized bodies, biggest first
    public static exSpriteAnimClip LimpClip;
    public const int Darts = 3;
    public const float DartSpeed = 230f, DartTime = 0.24f, LimpTime = 2f, LimpDamage = 1.3f,
                       RefillTime = 5f, MistStep = 12f;

    int m_size;
    float m_refill;                    // -1 holds; otherwise refill clock
    float m_limpUntil;
    bool m_zipping;

    protected override void OnEnable() {
      base.OnEnable();
      m_refill = -1f;
      m_limpUntil = 0;
      m_zipping = false;
      Size(0);
    }

    /// <summary>
    /// Clamps the size to 0..2, then swaps the stance clips and next basic attack to match.
    /// </summary>
    void Size(int s) {
      m_size = Mathf.Clamp(s, 0, 2);
      Stage(Idles, Runs, m_size);
      NextBasic(m_size);
    }

    void Update() {
      // The refill clock only runs while it is non-negative and the limp is over. After a zip, the
      // bloater is limp for 2 s, spends 2.5 s at size 2 and 2.5 s at size 1, then returns to size
      // 0 and holds.
      if (!Alive || m_refill < 0f || Time.time < m_limpUntil) return;
      m_refill += Time.deltaTime;
      Size(m_refill >= RefillTime ? 0 : m_refill >= RefillTime * 0.5f ? 1 : 2);
      if (m_refill >= RefillTime) m_refill = -1f;
    }

    public void ModZhkDeflate() {
      if (!Alive || m_zipping) return;
      StartCoroutine(Zip());
    }

    IEnumerator Zip() {
      m_zipping = true;
      Size(2);

      var dir = HeroPos - Me;
      dir = dir.sqrMagnitude > 1f ? dir.normalized : Face;

      // There are three darts. From the second one on, each aims at the hero with up to 35 degrees
      // of random drift, and keeps the old direction if the hero is within 1 unit.
      for (int i = 0; i < Darts && Alive; i++) {
        if (i > 0) {
          var h = HeroPos - Me;
          if (h.sqrMagnitude > 1f)
            dir = (Vector2)(Quaternion.Euler(0, 0, UnityEngine.Random.Range(-35f, 35f)) * (Vector3)h.normalized);
        }

        // The hit follows the bloater, MistStep above it.
        var hit = ZhekraFx.ZipHit != null
          ? FxFactory.SpawnOwned(ZhekraFx.ZipHit, Me + new Vector2(0, MistStep), Own) : null;

        float mist = 0;
        for (float t = 0; t < DartTime && Alive; t += Time.deltaTime) {
          float step = DartSpeed * Time.deltaTime;
          var s = Me;
          var ahead = s + dir * step;
          // Checks for a wall 8 units beyond the next step. If one is there, it turns to the left
          // perpendicular, then the right, and otherwise reverses, testing each 10 units out. It
          // only turns once per frame.
          if (!ModUtil.Clear(s, ahead + dir * 8f)) {
            var left = new Vector2(-dir.y, dir.x);
            var right = new Vector2( dir.y,-dir.x);
            dir = ModUtil.Clear(s, s + left * 10f) ? left
                : ModUtil.Clear(s, s + right * 10f) ? right : -dir;
            ahead = s + dir * step;
          }
          Monster.Face(ahead + dir);
          ModUtil.Teleport(gameObject, ahead);
          if (hit != null && hit.activeInHierarchy)
            hit.transform.position = new Vector3(ahead.x, ahead.y + MistStep, hit.transform.position.z);
          // Mist is spawned by distance travelled. At 230 units/s and 60 fps a frame covers about
          // 3.8 units, so a puff appears every fourth frame.
          mist += step;
          if (mist >= MistStep && ZhekraFx.Mist != null) {
            mist = 0;
            FxFactory.SpawnOwned(ZhekraFx.Mist, ahead, Own);
          }
          yield return null;
        }
        yield return new WaitForSeconds(0.06f);
      }

      // The flag is cleared even if the bloater died, before the early exit.
      m_zipping = false;
      if (!Alive) yield break;
      // Starts the 2 s window of 1.3x hero damage and the refill clock.
      m_limpUntil = Time.time + LimpTime;
      m_refill = 0f;
      Hold(LimpClip, LimpTime);
    }

    public override float HeroHitScale(DamageInfo d) {
      return Time.time < m_limpUntil ? LimpDamage : 1f;
    }
  }

  // THE COLOSSUS'S PLATE.  It turns slowly, takes less damage from the front
  // and more from behind, and its bulldoze pushes a caught hero ahead of it.
  public class ColossusPlate : ZhkBehaviour {
    public const float FrontDamage = 0.5f, BackDamage = 1.5f,
                       TurnRate = 100f, ArcCos = 0.34f,  // about 70 degrees either side of the brow
                       ShoveReach = 18f;

    float m_heading;
    bool m_init;
    bool m_shoving;
    PlayerData m_data;                 // the manual player's own input view

    protected override void OnEnable() {
      base.OnEnable();
      m_init = false;
      m_shoving = false;
      m_data = null;
    }

    /// <summary>
    /// Converts the heading in degrees to a unit vector.
    /// </summary>
    Vector2 Heading { get { var a = m_heading * Mathf.Deg2Rad; return new Vector2(Mathf.Cos(a), Mathf.Sin(a)); } }

    // The wanted move: an AI pilot gives its face direction times its move ratio,
    // a manual player gives its input move.
    Vector2 Wanted() {
      if (Move == null) return Vector2.zero;
      // AI or manual control is read by name from Move's private fields.
      if (R.Get<bool>(Move, "m_ai")) {
        var ai = R.Get<PlayerAI>(Move, "m_playerAI");
        return ai != null ? ai.GetFaceDirection() * ai.GetMoveRatio() : Vector2.zero;
      }
      if (m_data == null) m_data = R.Get<PlayerData>(Move, "m_playerData");
      return m_data != null ? m_data.GetInputMove() : Vector2.zero;
    }

    void Update() {
      if (!Alive) { Steer(null); return; }
      // The heading starts from the current facing on the first live Update after each enable.
      if (!m_init) {
        m_init = true;
        var f = Face;
        m_heading = Mathf.Atan2(f.y, f.x) * Mathf.Rad2Deg;
      }

      var want = Wanted();
      float mag = Mathf.Clamp01(want.magnitude);
      // Input under 0.1 leaves the heading alone. Turning is capped at 100 degrees per second, so
      // a full reversal takes 1.8 s.
      if (mag > 0.1f) {
        float target = Mathf.Atan2(want.y, want.x) * Mathf.Rad2Deg;
        m_heading = Mathf.MoveTowardsAngle(m_heading, target, TurnRate * Time.deltaTime);
      }
      // The colossus moves along its heading, scaled by input strength, but at full strength
      // during an attack.
      Steer(Heading * (InAttack ? 1f : mag));
    }

    public override float HeroHitScale(DamageInfo d) {
      var hero = ModUtil.Hero();
      if (hero == null) return 1f;
      var to = (Vector2)hero.transform.position - Me;
      if (to.sqrMagnitude < 1f) return 1f;
      // Uses the facing, not m_heading. A hero in front (dot above 0.34) does half damage, one
      // behind (below -0.34) does 1.5x, and the sides do normal damage.
      float dot = Vector2.Dot(to.normalized, Face);
      if (dot > ArcCos) return FrontDamage;
      if (dot < -ArcCos) return BackDamage;
      return 1f;
    }

    public void ModZhkBulldoze(float seconds) {
      var hero = ModUtil.Hero();
      if (!Alive || hero == null || m_shoving) return;
      StartCoroutine(Shove(hero, seconds));
    }

    IEnumerator Shove(GameObject hero, float seconds) {
      m_shoving = true;
      bool caught = false;
      for (float t = 0f; t < seconds; t += Time.deltaTime) {
        if (!Alive || hero == null || !hero.activeInHierarchy) break;
        var to = (Vector2)hero.transform.position - Me;
        var dir = Face;
        // The hero is caught once she is within 18 units and within 60 degrees of the facing, and
        // crowd control is allowed. From then on, each frame places her 15 units ahead until the
        // time runs out.
        if (!caught && to.sqrMagnitude <= ShoveReach * ShoveReach && Vector2.Dot(to.normalized, dir) > 0.5f)
          caught = ModStatus.AllowCrowdControl(hero);
        if (caught) ModUtil.Teleport(hero, ModUtil.SafePoint(Me, Me + dir * 15f));
        yield return null;
      }
      m_shoving = false;
    }
  }

  // THE LAST-SPARK STING ------------------------------------------------------
  public class DroneLastSting : ZhkBehaviour {
    public static exSpriteAnimClip IdleLast, RunLast, DiveLast;
    public const float Threshold = 1f;
    bool m_last;

    protected override void OnEnable() {
      base.OnEnable();
      m_last = false;
    }

    void Update() {
      // Below 1 health the last-spark clips are set. The clips only change when that state flips,
      // and null clips are passed on leaving it.
      bool last = Alive && Hp.GetHealthCurrent() < Threshold;
      if (last == m_last) return;
      m_last = last;
      SetStance(last ? IdleLast : null, last ? RunLast : null);
      SetSpecialClip(last ? DiveLast : null);
    }

    // ZhkLastSting: the drone spends its own life on the sting.
    public void ModZhkLastSting() {
      if (Alive) Hp.Suicide();
    }
  }

  // THE GORGER'S BELLY CHARGES ------------------------------------------------
  public class GorgerBank : ZhkBehaviour {
    /// <summary>
    /// Clips are indexed by bank stage, 0 to 3.
    /// </summary>
    public static exSpriteAnimClip[] Idles, Runs;  // per bank 0..3
    public const int Full = 3;
    public const float FullDamage = 1.5f, PumpRange = 60f, PerStage = 0.8f, PumpTime = 0.6f;
    int m_stage;

    protected override void OnEnable() {
      base.OnEnable();
      Fill(0);
    }

    void Fill(int n) {
      m_stage = Mathf.Clamp(n, 0, Full);
      Stage(Idles, Runs, m_stage);
    }

    protected override void OnHeroContact(DamageInfo d, string effect) {
      // Each drill contact adds one stage, stopping at Full.
      if (effect == "ModZhkDrill") Fill(m_stage + 1);
    }

    /// <summary>
    /// At a full bank the hero's hits do 1.5x damage, and OnHeroHit empties the bank on that same
    /// hit.
    /// </summary>
    public override float HeroHitScale(DamageInfo d) { return m_stage >= Full ? FullDamage : 1f; }

    public override void OnHeroHit(DamageInfo d) {
      if (m_stage < Full) return;
      Fill(0);
      if (ZhekraFx.Mend != null) SystemPool.Spawn(ZhekraFx.Mend, Me + new Vector2(-4 * Side, 14));
    }

    // THE PUMP: the gorger empties its bank into the nearest packmate, which
    // is healed by the stages it held and sent into a frenzy.
    public void ModZhkTransfuse() {
      if (!Alive) return;
      ZhkBrain mate = null;
      float best = PumpRange * PumpRange;
      // best starts at the range squared, so only packmates strictly inside 60 units qualify, and
      // the nearest one wins.
      foreach (var b in Kin(Me, PumpRange)) {
        float d = (b.Pos - Me).sqrMagnitude;
        if (d < best) { best = d; mate = b; }
      }
      if (mate == null) return;

      Monster.Face(mate.Pos);
      // Heals 0.8 per stage, so a full bank gives 2.4. The bank empties before the pump runs.
      float heal = PerStage * m_stage;
      Fill(0);
      StartCoroutine(Pump(mate, heal));
    }

    IEnumerator Pump(ZhkBrain to, float heal) {
      float bead = 0f;
      for (float t = 0f; t < PumpTime; t += Time.deltaTime) {
        if (!Alive || to == null || !to.Alive) yield break;
        bead -= Time.deltaTime;
        if (bead <= 0f && ZhekraFx.PumpBead != null) {
          // Each bead's place along the gorger-to-mate line follows (t*4)%1, so the stream sweeps
          // the whole line every 0.25 s.
          bead = 0.05f;                          // the vial stream flows DURING the pump, not after
          SystemPool.Spawn(ZhekraFx.PumpBead,
            Vector2.Lerp(Me + new Vector2(18 * Side, 12), to.Pos + new Vector2(0, 8), (t * 4f) % 1f));
        }
        yield return null;
      }
      // If either side dies during the pump, the emptied stages are lost. A heal of 0 skips Mend
      // but still sends the mate into a frenzy.
      if (to == null || !to.Alive) yield break;
      if (heal > 0f) to.Mend(heal);
      to.Frenzy(Own);
    }
  }

  // THE GRUB'S FEED -----------------------------------------------------------
  public class GrubGorge : ZhkBehaviour {
    public static exSpriteAnimClip[] Idles, Runs, Spits;
    public const int MaxFeeds = 3;
    public const float Growth = 0.3f;
    int m_feeds;
    bool m_wasCorroded;

    protected override void OnEnable() {
      base.OnEnable();
      m_feeds = 0;
    }

    void Update() {
      // Corrosion is sampled each frame, and the contact check reads the value from the latest
      // Update.
      m_wasCorroded = HeroCorroded();
    }

    protected override void OnHeroContact(DamageInfo d, string effect) {
      // Feeding needs a bite contact on a corroded hero, up to 3 feeds.
      if (effect != "ModZhkGrubBite" || !m_wasCorroded || m_feeds >= MaxFeeds) return;
      // each feed adds max health and heals by the same amount
      m_feeds++;
      // After 3 feeds, max health has grown by 0.9.
      R.Set(Hp, "m_healthMaxFinal", Hp.GetHealthMax() + Growth);   // grows PAST native max: the stock adds to the bar
      Hp.Heal(Growth);
      ModInd.Heal(gameObject);
      Stage(Idles, Runs, m_feeds);
      NextBasic(m_feeds);
      // Switches to a spit clip for the feed count when the array has one.
      if (Spits != null && m_feeds < Spits.Length) SetSpecialClip(Spits[m_feeds]);
    }
  }

  // THE COMB --------------------------------------------------------------------
  // Three hero hits crack the silhouette, and each hit leaves a drip behind.
  public class HiveComb : ZhkBehaviour {
    public static exSpriteAnimClip IdleCrack, RunCrack;
    public const float Mend = 0.4f, DripSpread = 7f;
    public const int CrackedLook = 3;   // own hits before the comb reads as cracked
    int m_cracks;

    protected override void OnEnable() {
      base.OnEnable();
      m_cracks = 0;
    }

    public override void OnHeroHit(DamageInfo d) {
      m_cracks++;
      // Every hero hit counts, but the cracked stance is only set on exactly the third hit.
      if (m_cracks == CrackedLook) SetStance(IdleCrack, RunCrack);
      if (ZhekraFx.Drip == null) return;
      // Drips land up to 7 units to either side and 3 units up or down.
      var at = Me + new Vector2(UnityEngine.Random.Range(-DripSpread, DripSpread),
                                UnityEngine.Random.Range(-3f, 3f));
      FxFactory.SpawnOwned(ZhekraFx.Drip, at, Own);
    }

    public static bool InResin(Vector2 at) {
      // True when resin effect lies within 10 units of the point.
      return Registered<ZhkResinFx>.Nearest(at, 10f) != null;
    }
  }
}
