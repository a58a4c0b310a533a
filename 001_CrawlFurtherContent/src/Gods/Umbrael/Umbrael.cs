/*
 * Runs three Umbrael monster behaviours on a shared base class, plus a scheduler that delays and
 * reshapes their attack echoes. SunderedTorn keeps a pooled pale half that trails about a second
 * behind the body, with a crack sprite drawn between the two. Its coroutines move that half out to
 * cut, swing past the hero or rush home, and the m_busy and m_rushing flags decide when per-frame
 * trailing and new moves are allowed. SwarmSurge records the body's route between its start and
 * end calls and replays that route with a ghost after a delay. TwinnedCrossed swaps places with
 * the hero and, for a short window, doubles every planned echo site by the swap offset. A Harmony
 * prefix sends QueueEcho for monsters with UmbraelTraits to UmbraelEcho, which lets PlanEcho edit
 * the sites and delay, fires one pending echo per site in Update, and then reports back through
 * EchoFired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Umbrael
{
    // ==================================================================================
    // ============================== THE SUNDERED AND TORN =============================
    // ==================================================================================

    // Lag: the Torn follows the far end of the last second of Umbrael's ground. Rush: close
    // the distance back to her. Swing: out past the hero, then hold there facing her.
    public class SunderedTorn : UmbraelBehaviour
    {
        /// <summary>
        /// Trail samples older than Lag seconds are dropped, and the half steers to the oldest
        /// sample only once it is at least Lag minus 0.05 old, so it aims where the body stood 0.95
        /// to 1 second ago.
        /// </summary>
        public const float Lag    = 1.00f;
        /// <summary>
        /// Duration in seconds of the lerp in RushHome.
        /// </summary>
        public const float Rush   = 0.25f;
        /// <summary>
        /// The crack is drawn between two points raised by this height above the half and above the
        /// body.
        /// </summary>
        public const float TorsoY = 18f;
        /// <summary>
        /// A trail target closer than Gap to the body is replaced by the point Gap units behind the
        /// body's facing.
        /// </summary>
        public const float Gap    = 12f;
        /// <summary>
        /// Top speed, in units per second, of the MoveTowards step in Update.
        /// </summary>
        public const float Follow = 150f;

        /// <summary>
        /// Duration of the move out to the flank in PaleStrike.
        /// </summary>
        public const float Step      = 0.10f;
        /// <summary>
        /// Wait between starting the cut clip and spawning the cut.
        /// </summary>
        public const float Windup    = 0.08f;
        /// <summary>
        /// Rest after the cut before the half is released to trail again.
        /// </summary>
        public const float CutRest   = 0.43f;
        /// <summary>
        /// Sideways distance of the strike position, and also the peak sideways bulge of the
        /// SwingOut arc.
        /// </summary>
        public const float Flank     = 10f;
        /// <summary>
        /// Height above the half at which the cut spawns.
        /// </summary>
        public const float ChestY    = 12f;
        /// <summary>
        /// How far past the hero, along the line from the body, SwingOut ends.
        /// </summary>
        public const float Beyond    = 18f;
        /// <summary>
        /// Duration of the SwingOut arc.
        /// </summary>
        public const float Swing     = 0.18f;
        /// <summary>
        /// Time the half holds at the end of the swing.
        /// </summary>
        public const float SwingWait = 0.40f;

        public static exSpriteAnimClip SoloIdle;
        public static exSpriteAnimClip SoloRun;

        /// <summary>
        /// Queue of (time, body position) samples, oldest at the front, with one added every frame.
        /// </summary>
        private readonly Queue<KeyValuePair<float, Vector2>> m_trail = new Queue<KeyValuePair<float, Vector2>>();
        private GameObject  m_pale;
        private GameObject  m_crack;
        /// <summary>
        /// The clip last started on the half, so Show can skip replaying the same clip.
        /// </summary>
        private exSpriteAnimClip m_playing;
        /// <summary>
        /// Handles kept so the rejoin calls can stop a running swing or strike.
        /// </summary>
        private Coroutine m_swing;
        private Coroutine m_strike;
        /// <summary>
        /// Logical position of the half; coroutines and Update write it, and Place copies it to the
        /// object each frame.
        /// </summary>
        private Vector2   m_paleAt;
        /// <summary>
        /// Sign, +1 or -1, applied to the half's x scale.
        /// </summary>
        private float     m_faceX = 1f;

        /// <summary>
        /// While true, Update stops steering the half; every coroutine sets it and clears it when
        /// done.
        /// </summary>
        private bool m_busy;
        /// <summary>
        /// Set only during RushHome; it blocks both rejoin entry points.
        /// </summary>
        private bool m_rushing;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_trail.Clear();
            m_busy = m_rushing = false;
            // The base OnDisable stops every coroutine, so handles kept from before would point at
            // finished runs.
            m_swing = m_strike = null;
            // The half starts Gap units behind the body's facing.
            m_paleAt = Me - Face * Gap;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Drop();
        }

        private void Drop()
        {
            // During a deload the pooled objects are not despawned; only the references are
            // dropped.
            bool live = !SystemMain.GetDeloadInProgress();
            if (m_pale != null && m_pale.activeInHierarchy && live) SystemPool.Despawn(m_pale);
            if (m_crack != null && m_crack.activeInHierarchy && live) SystemPool.Despawn(m_crack);
            m_pale = m_crack = null;
            m_playing = null;
        }

        private void Update()
        {
            // While dead the objects are dropped each frame, so nothing respawns.
            if (!Alive) { Drop(); return; }

            // Pooled objects can be despawned from outside; clearing the reference lets a fresh
            // one spawn below, and clearing m_playing lets the new one get its clip.
            if (m_pale != null && !m_pale.activeInHierarchy) { m_pale = null; m_playing = null; }
            if (m_crack != null && !m_crack.activeInHierarchy) m_crack = null;

            if (m_pale == null && UmbraelFx.PaleHalf != null)
            {
                m_pale = SystemPool.Spawn(UmbraelFx.PaleHalf, m_paleAt);
                // Clearing the trail stops a new half from heading to positions recorded before it
                // existed.
                m_trail.Clear();
            }
            if (m_crack == null && UmbraelFx.Crack != null) m_crack = SystemPool.Spawn(UmbraelFx.Crack, Me);

            m_trail.Enqueue(new KeyValuePair<float, Vector2>(Time.time, Me));
            while (m_trail.Count > 1 && Time.time - m_trail.Peek().Key > Lag) m_trail.Dequeue();

            if (!m_busy)
            {
                Vector2 at = m_paleAt;
                // Just after a clear the only sample is this frame's, at age 0, so the target
                // stays m_paleAt and the half holds still until about 0.95 s of history has built
                // up.
                if (m_trail.Count > 0 && Time.time - m_trail.Peek().Key >= Lag - 0.05f) at = m_trail.Peek().Value;
                // Example: with Gap 12, a target 5 units from the body becomes Me - Face * 12.
                if ((at - Me).sqrMagnitude < Gap * Gap) at = Me - Face * Gap;

                Vector2 before = m_paleAt;
                m_paleAt = Vector2.MoveTowards(m_paleAt, at, Follow * Time.deltaTime);
                // Units per second moved this frame, at most Follow; the Max avoids dividing by
                // zero on a zero delta. Above 12 the drift clip plays, otherwise idle.
                float speed = (m_paleAt - before).magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
                // While trailing, facing copies the sign of the body's face rather than the half's
                // direction of motion.
                m_faceX = Face.x >= 0f ? 1f : -1f;
                Show(speed > 12f ? UmbraelFx.PaleDrift : UmbraelFx.PaleIdle);
            }

            Place();
        }

        private void Show(exSpriteAnimClip clip, bool restart = false)
        {
            // Without restart, repeated calls with the current clip do nothing, which is what lets
            // Update call Show every frame.
            if (m_pale == null || clip == null || (clip == m_playing && !restart)) return;
            UmbraelFx.Play(m_pale, clip);
            m_playing = clip;
        }

        /// <summary>
        /// A 0.5-unit dead zone in x keeps the old facing when the target is nearly straight above
        /// or below.
        /// </summary>
        private void FaceTo(Vector2 at) { if (Mathf.Abs(at.x - m_paleAt.x) > 0.5f) m_faceX = at.x >= m_paleAt.x ? 1f : -1f; }

        private void Place()
        {
            if (m_pale != null)
            {
                // Only x and y are taken from m_paleAt; the object's own z is kept.
                m_pale.transform.position = new Vector3(m_paleAt.x, m_paleAt.y, m_pale.transform.position.z);
                var s = m_pale.transform.localScale;
                m_pale.transform.localScale = new Vector3(Mathf.Abs(s.x) * m_faceX, s.y, s.z);
            }
            // Stretches the crack from the half's torso to the body's torso.
            if (m_crack != null) UmbraelFx.Span(m_crack, m_paleAt + new Vector2(0f, TorsoY), Me + new Vector2(0f, TorsoY));
        }

        // ModUmbPaleCut — she goes out and cuts the hero.
        public void ModUmbPaleCut()
        {
            // Ignored while any coroutine holds m_busy, when there is no half, or when dead.
            if (m_busy || m_pale == null || !Alive) return;
            m_strike = StartCoroutine(PaleStrike());
        }

        private IEnumerator PaleStrike()
        {
            m_busy = true;
            Vector2 hero = HeroPos;
            Vector2 dir = hero - Me; dir = dir.sqrMagnitude > 1f ? dir.normalized : Face;
            // flank is dir turned 90 degrees anticlockwise.
            Vector2 flank = new Vector2(-dir.y, dir.x);
            float offSide = Vector2.Dot(m_paleAt - Me, flank);
            // Keeps the half on the side it is already on. Example: dir (1,0) gives flank (0,1); a
            // half at Me+(0,-5) has offSide -5, so flank flips to (0,-1) and the target is
            // Me+(0,-10). Within 1 unit of the line, the upward side is chosen.
            if ((Mathf.Abs(offSide) < 1f ? flank.y < 0f : offSide < 0f)) flank = -flank;
            Vector2 from = m_paleAt, to = Me + flank * Flank;

            Show(UmbraelFx.PaleRush, restart: true);
            // Lerp over Step seconds while turning to face the hero; the end is snapped to exactly
            // below.
            for (float t = 0f; t < Step; t += Time.deltaTime) { m_paleAt = Vector2.Lerp(from, to, t / Step); FaceTo(hero); yield return null; }
            m_paleAt = to;
            // The hero is read again so the cut aims at where the hero is now.
            hero = HeroPos; FaceTo(hero);

            Show(UmbraelFx.PaleCutClip, restart: true);
            yield return new WaitForSeconds(Windup);
            // Alive is checked again because the body can die during the windup.
            if (Alive && UmbraelFx.PaleCut != null)
            {
                // Falls back to dir when the hero is within 1 unit of the half.
                Vector2 into = hero - m_paleAt; into = into.sqrMagnitude > 1f ? into.normalized : dir;
                // Spawns the cut at chest height, 4 units toward the hero, rotated by the angle to
                // the hero and owned by the monster's damage source.
                FxFactory.SpawnOwned(UmbraelFx.PaleCut, m_paleAt + new Vector2(0f, ChestY) + into * 4f, Own, AngleTo(m_paleAt, hero));
            }
            yield return new WaitForSeconds(CutRest);

            // The whole strike takes about 0.1 + 0.08 + 0.43 = 0.61 s.
            m_strike = null;
            m_busy = false;
        }

        // ModUmbRejoinSet — out past the hero, then a pause there.
        public void ModUmbRejoinSet()
        {
            // m_busy is not checked here: a running strike is cut short and a running swing
            // restarts. Only a rush blocks it.
            if (m_rushing || m_pale == null || !Alive) return;
            // Stopping a strike leaves m_busy true, which SwingOut sets anyway and clears when it
            // ends.
            if (m_strike != null) { StopCoroutine(m_strike); m_strike = null; }
            if (m_swing != null) StopCoroutine(m_swing);
            m_swing = StartCoroutine(SwingOut());
        }

        private IEnumerator SwingOut()
        {
            m_busy = true;
            Vector2 hero = HeroPos;
            Vector2 dir = hero - Me; dir = dir.sqrMagnitude > 1f ? dir.normalized : Face;
            // The end point lies Beyond units past the hero, on the line from the body through the
            // hero.
            Vector2 from = m_paleAt, to = hero + dir * Beyond;

            Show(UmbraelFx.PaleDrift, restart: true);
            for (float t = 0f; t < Swing; t += Time.deltaTime)
            {
                float k = t / Swing;
                // Sin(k·π) is 0 at both ends and 1 at k = 0.5, so the path bows Flank units to the
                // left of dir at its midpoint.
                m_paleAt = Vector2.Lerp(from, to, k) + new Vector2(-dir.y, dir.x) * (Mathf.Sin(k * Mathf.PI) * Flank);
                FaceTo(Me);
                yield return null;
            }
            m_paleAt = to;
            FaceTo(Me);
            Show(UmbraelFx.PaleIdle);
            // m_busy stays true during the hold, so Update does not pull the half back yet.
            yield return new WaitForSeconds(SwingWait);

            m_swing = null;
            m_busy = false;
        }

        // ModUmbRejoin
        public void ModUmbRejoin()
        {
            // Unlike the other two entry points, this one does not check Alive.
            if (m_rushing || m_pale == null) return;
            if (m_strike != null) { StopCoroutine(m_strike); m_strike = null; }
            if (m_swing != null) { StopCoroutine(m_swing); m_swing = null; }
            // The handle is not stored; m_rushing stops a second rush from starting.
            StartCoroutine(RushHome());
        }

        private IEnumerator RushHome()
        {
            m_rushing = m_busy = true;
            Show(UmbraelFx.PaleRush, restart: true);
            Vector2 from = m_paleAt;
            FaceTo(Me);

            // The hit object spawns at the start and is carried along with the half below.
            GameObject hit = UmbraelFx.RejoinHit != null ? FxFactory.SpawnOwned(UmbraelFx.RejoinHit, from, Own, 0f) : null;
            int cuts = 0;
            for (float t = 0f; t < Rush; t += Time.deltaTime)
            {
                // Me is read every frame, so the rush follows a moving body.
                m_paleAt = Vector2.Lerp(from, Me, t / Rush);
                if (hit != null && hit.activeInHierarchy) hit.transform.position = new Vector3(m_paleAt.x, m_paleAt.y, hit.transform.position.z);
                // Spawns cuts at t/Rush = 0, 1/3 and 2/3, at most one per frame. The loop ends
                // before 1, so there are at most three, about 0.083 s apart with Rush 0.25.
                if (UmbraelFx.RejoinCut != null && t / Rush >= cuts / 3f) { SystemPool.Spawn(UmbraelFx.RejoinCut, m_paleAt); cuts++; }
                yield return null;
            }
            m_paleAt = Me;
            // Clearing the trail stops the half from drifting back to old samples; it stays put
            // until new history builds up.
            m_trail.Clear();
            Show(UmbraelFx.PaleIdle);
            m_rushing = m_busy = false;
        }
    }

    // ==================================================================================
    // ================================= THE SWARM SURGE ================================
    // ==================================================================================

    // ModUmbSurgeStart opens the route at her feet; ModUmbSurgeEnd closes it and the ghost follows
    // it after the echo window, taking as long as the surge itself took.
    public class SwarmSurge : UmbraelBehaviour
    {
        /// <summary>
        /// Delay in seconds between the end of a surge and the start of the ghost.
        /// </summary>
        public const float Echo      = 0.60f;
        public const float GlintStep = 9f;   // a glint every nine units of travel

        /// <summary>
        /// Route points of the current surge; m_start is the time the surge began.
        /// </summary>
        private readonly List<Vector2> m_path = new List<Vector2>();
        private float m_start;
        private bool  m_surging;
        /// <summary>
        /// Ghosts still moving, kept so OnDisable can despawn those whose coroutines were stopped.
        /// </summary>
        private readonly List<GameObject> m_ghosts = new List<GameObject>();

        protected override void OnEnable()
        {
            base.OnEnable();
            m_surging = false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            bool live = !SystemMain.GetDeloadInProgress();
            foreach (GameObject g in m_ghosts)
                if (g != null && g.activeInHierarchy && live) SystemPool.Despawn(g);
            m_ghosts.Clear();
        }

        public void ModUmbSurgeStart()
        {
            // A second start restarts the route, even during a surge.
            m_path.Clear();
            m_path.Add(Me);
            m_start = Time.time;
            m_surging = true;
        }

        public void ModUmbSurgeEnd()
        {
            // An end with no open surge is ignored.
            if (!m_surging) return;
            m_surging = false;
            m_path.Add(Me);
            // The path is copied so a new surge cannot change this replay, and the replay lasts at
            // least 0.15 s.
            StartCoroutine(Ghost(new List<Vector2>(m_path), Mathf.Max(0.15f, Time.time - m_start)));
        }

        private void Update()
        {
            if (!m_surging) return;
            // A point is added only after the body moves 9 units from the last one; the final
            // position is added by ModUmbSurgeEnd.
            if ((Me - m_path[m_path.Count - 1]).sqrMagnitude < GlintStep * GlintStep) return;
            m_path.Add(Me);
            if (UmbraelFx.SwarmGlint != null) SystemPool.Spawn(UmbraelFx.SwarmGlint, Me);
        }

        private IEnumerator Ghost(List<Vector2> path, float length)
        {
            yield return new WaitForSeconds(Echo);
            // Two points are needed for the path[i + 1] lookups below.
            if (!Alive || path.Count < 2) yield break;

            DamageSource src = Own;
            GameObject ghost = UmbraelFx.SwarmGhost != null ? SystemPool.Spawn(UmbraelFx.SwarmGhost, path[0]) : null;
            if (ghost != null) m_ghosts.Add(ghost);
            int bites = 0;
            for (float t = 0f; t <= length; t += Time.deltaTime)
            {
                // Each segment gets equal time whatever its length. Example: 4 points and length
                // 0.6 at t = 0.3 give at = 1.5, halfway between path[1] and path[2].
                float at = t / length * (path.Count - 1);
                // The clamp keeps i + 1 in range when t lands exactly on length.
                int i = Mathf.Min(path.Count - 2, (int)at);
                Vector2 p = Vector2.Lerp(path[i], path[i + 1], at - i);
                if (ghost != null) ghost.transform.position = new Vector3(p.x, p.y, ghost.transform.position.z);
                // Three bites, at 0, 1/3 and 2/3 of the replay.
                if (UmbraelFx.GhostBite != null && t / length >= bites / 3f && bites < 3)
                { FxFactory.SpawnOwned(UmbraelFx.GhostBite, p, src, 0f); bites++; }
                yield return null;
            }
            if (ghost != null) m_ghosts.Remove(ghost);
            if (ghost != null && ghost.activeInHierarchy) SystemPool.Despawn(ghost);
        }
    }

    // ==================================================================================
    // ================================ THE SHARED EYE ================================
    // ==================================================================================

    // After a swap with the hero, each echo she plans is doubled at the offset between the two
    // places, for a short window.
    public class TwinnedCrossed : UmbraelBehaviour
    {
        /// <summary>
        /// Seconds after a swap during which echoes are doubled.
        /// </summary>
        public const float Window = 1.4f;

        /// <summary>
        /// -99 means no window is open.
        /// </summary>
        private float m_until = -99f;
        private Vector2 m_offset;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_until = -99f;
        }

        public void ModUmbTwinSwap()
        {
            GameObject hero = ModUtil.Hero();
            if (hero == null) return;
            // Both positions are read before the swap moves them.
            Vector2 mine = Me, theirs = hero.transform.position;
            Monster.SwapWithHero(UmbraelFx.SwapFlash);
            // The offset points from the hero's old spot to hers.
            m_offset = mine - theirs;
            m_until = Time.time + Window;
        }

        public override void PlanEcho(EchoPlan plan)
        {
            // Nothing is added after the window or when the offset is under 2 units.
            if (Time.time > m_until || m_offset.sqrMagnitude < 4f) return;
            // Only the sites present on entry are copied, so the added copies are not doubled
            // again.
            int first = plan.sites.Count;
            // Example: site (0,0) with offset (30,0) adds (30,0).
            for (int i = 0; i < first; i++) plan.sites.Add(plan.sites[i] + m_offset);
            // The afterimage lasts 0.15 s longer than the echo delay.
            AfterimageFx.Spawn(Sprite, (Vector3)(Me + m_offset) + new Vector3(0f, 0f, transform.position.z), plan.delay + 0.15f);
            if (UmbraelFx.EchoMark != null) SystemPool.Spawn(UmbraelFx.EchoMark, Me + m_offset);
        }
    }
}
namespace CrawlFurther.Content.Gods.Umbrael
{
    // ModUmbPaleCut — the Torn sets out, cuts, and comes home.
    // ModUmbRejoinSet / ModUmbRejoin — the Torn swings out past the hero, then rushes back.
    // ModUmbSurgeStart / ModUmbSurgeEnd — glints along the route now, the ghost after.
    // ModUmbTwinSwap — swap with the hero and double the next echoes.
    public abstract class UmbraelBehaviour : MonsterBehaviour
    {
        /// <summary>
        /// Components cached in Awake; any of them can be null, so members check before use.
        /// </summary>
        protected Player  Body    { get; private set; }
        protected Health Hp      { get; private set; }
        protected PlayerMovement Move { get; private set; }
        protected exSpriteAnimation Anim  { get; private set; }
        protected exSprite Sprite { get; private set; }

        private Attacks m_attacks;
        private exSpriteAnimClip m_idle;
        private exSpriteAnimClip m_run;
        private int m_basic;

        protected override void Awake()
        {
            base.Awake();
            Body    = GetComponent<Player>();
            Hp      = GetComponent<Health>();
            Move    = GetComponent<PlayerMovement>();
            Anim    = GetComponent<exSpriteAnimation>();
            Sprite  = GetComponent<exSprite>();
            m_attacks = Body != null ? R.Get<Attacks>(Body, "m_playerAttacks") : null;
            if (Body != null)
            {
                // The body's default idle and run clips, kept so SetStance(null, null) can restore
                // them.
                m_idle = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
                m_run  = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
            }
        }

        /// <summary>
        /// Each enable restores the default stance, basic attack 0 and normal speed.
        /// </summary>
        protected virtual void OnEnable()
        {
            SetStance(null, null);
            NextBasic(0);
            SpeedScale(1f);
        }

        /// <summary>
        /// Derived classes depend on this to end their coroutines when disabled.
        /// </summary>
        protected virtual void OnDisable() { StopAllCoroutines(); }

        public bool Alive { get { return Monster != null && Monster.Alive; } }

        protected Vector2 Me      { get { return transform.position; } }
        protected Vector2 HeroPos { get { return Monster.HeroPos; } }
        protected DamageSource Own { get { return Monster.OwnSource(); } }
        protected bool InAttack   { get { return Body != null && Body.GetInAttackState(); } }

        protected Vector2 Face
        {
            get
            {
                // Falls back to right when there is no movement component or the face direction is
                // nearly zero.
                Vector2 f = Move != null ? Move.GetFaceDirection() : Vector2.right;
                return f.sqrMagnitude > 0.01f ? f.normalized : Vector2.right;
            }
        }

        /// <summary>
        /// Returns degrees; for example (0,0) to (0,10) gives 90. Points closer than 0.1 units give
        /// 0.
        /// </summary>
        protected static float AngleTo(Vector2 from, Vector2 to)
        {
            Vector2 d = to - from;
            return d.sqrMagnitude < 0.01f ? 0f : Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
        }

        // Clips are added to the animation component before they are played.
        protected void Ensure(exSpriteAnimClip clip)
        {
            // A clip is added only if no clip of that name is registered yet.
            if (clip != null && Anim != null && Anim.GetAnimation(clip.name) == null) Anim.AddAnimation(clip);
        }

        /// <summary>
        /// Null arguments mean the defaults. The call returns early when nothing would change, and
        /// it replaces the playing clip only if the old clip of the matching state was playing, so
        /// other animations are left alone.
        /// </summary>
        protected void SetStance(exSpriteAnimClip idle, exSpriteAnimClip run)
        {
            if (Body == null) return;
            idle = idle ?? m_idle;
            run  = run  ?? m_run;
            if (idle == null || run == null) return;

            exSpriteAnimClip prevI = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
            exSpriteAnimClip prevR = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
            if (prevI == idle && prevR == run) return;
            Ensure(idle);
            Ensure(run);
            R.Set(Body, "m_animationIdle", idle);
            R.Set(Body, "m_animationRun", run);

            if (Anim == null || !gameObject.activeInHierarchy) return;
            Player.ePlayerState st = Body.GetState();
            if (st == Player.ePlayerState.Idle && prevI != null && Anim.IsPlaying(prevI.name))
                 Anim.Play(idle.name);
            else if (st == Player.ePlayerState.Run && prevR != null && Anim.IsPlaying(prevR.name))
                 Anim.Play(run.name);
        }

        protected void Hold(exSpriteAnimClip clip, float seconds)
        {
            if (Body == null || !Alive) return;
            // Stuns the body for the given time, then plays the clip if one is given.
            Body.Stun(seconds, true);
            if (clip != null && Anim != null) { Ensure(clip); Anim.Play(clip.name); }
        }

        protected void Flourish(exSpriteAnimClip clip)
        {
            if (Body == null || clip == null || !Alive) return;
            Player.ePlayerState st = Body.GetState();
            // The clip plays only from Idle or Run, so an attack is not interrupted.
            if (st == Player.ePlayerState.Idle || st == Player.ePlayerState.Run) Body.StartStatusAnimation(clip);
        }

        /// <summary>
        /// Stores the index and applies it at once.
        /// </summary>
        protected void NextBasic(int index) { m_basic = index; if (m_attacks != null) m_attacks.SetNextAttackOverride(index); }

        protected virtual void LateUpdate()
        {
            // Outside attacks the stored index is applied again every frame.
            if (m_attacks != null && !InAttack) m_attacks.SetNextAttackOverride(m_basic);
        }

        protected void SpeedScale(float k)
        {
            if (Move == null) return;
            // A factor within 0.001 of 1 resets the multiplier instead of setting it.
            if (Mathf.Abs(k - 1f) < 0.001f) Move.ResetSpeedMultiplier(); else Move.SetSpeedMultiplier(k);
        }

        /// <summary>
        /// Sends to every component on this object, with no error if none handles the method.
        /// </summary>
        protected void BodyEvent(string method) { SendMessage(method, SendMessageOptions.DontRequireReceiver); }

        // --- overridable hooks -------------------------------------------------------------
        public virtual void PlanEcho(EchoPlan plan) { }
        public virtual void EchoFired(GameObject echo, Vector2 site, EchoPlan plan) { }
        public virtual void OnAttackSpawned(GameObject fx, GameObject template) { }

        public virtual bool BlockHeroHit(DamageInfo d) { return false; }
        public virtual float HeroHitScale(DamageInfo d) { return 1f; }
        public virtual void OnHeroHit(DamageInfo d) { }
        public virtual bool HoldHitOnHero(DamageInfo d) { return false; }
        public virtual void OnHitHero(DamageInfo d) { }

        /// <summary>
        /// Matches by name prefix. Example: template "Slash" matches "Slash(Clone)", and also any
        /// other name that begins with "Slash".
        /// </summary>
        protected static bool From(DamageInfo d, GameObject template)
        {
            GameObject src = d != null && d.m_source != null ? d.m_source.m_source : null;
            return src != null && template != null && src.name.StartsWith(template.name);
        }

        /// <summary>
        /// Counts as a shot only with an enabled ParticleMotion moving faster than 20 units per
        /// second (400 squared).
        /// </summary>
        protected static bool IsShot(DamageInfo d)
        {
            GameObject src = d != null && d.m_source != null ? d.m_source.m_source : null;
            if (src == null) return false;
            ParticleMotion pm = src.GetComponent<ParticleMotion>();
            return pm != null && pm.enabled && pm.GetVelocity().sqrMagnitude > 400f;
        }
    }

    /// <summary>
    /// Built by UmbraelEcho.Queue with one site. PlanEcho may add sites or change the delay, which
    /// defaults to 0.6 s.
    /// </summary>
    public class EchoPlan
    {
        public Quaternion rot;
        public GameObject attack;
        public float delay = 0.6f;
        public readonly List<Vector2> sites = new List<Vector2>();
    }
}
namespace CrawlFurther.Content.Gods.Umbrael
{
    // Queued attack echoes fire after the plan's delay at each of its sites; a nearby light bends
    // them toward the hero, and inside glitter the whole attack is fired instead of the half.
    public class UmbraelEcho : MonoBehaviour
    {
        /// <summary>
        /// Lights are searched within BendRange of a site, and a bent echo moves at most BendMax
        /// toward the hero.
        /// </summary>
        public const float BendRange = 60f;
        public const float BendMax   = 20f;

        /// <summary>
        /// One entry per site, due when Time.time reaches at.
        /// </summary>
        private sealed class Pending
        {
            public ModMonster owner;
            public GameObject half, whole;
            public Vector2 pos;
            public float z;
            public Quaternion rot;
            public Vector3 scale;
            public DamageSource src;
            public float at;
            public EchoPlan plan;
        }

        private static UmbraelEcho s_inst;
        /// <summary>
        /// Created on first use, on an object that survives scene loads.
        /// </summary>
        private static UmbraelEcho I
        {
            get
            {
                if (s_inst == null)
                {
                    GameObject go = new GameObject("CrawlFurther.UmbraelEcho");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    s_inst = go.AddComponent<UmbraelEcho>();
                }
                return s_inst;
            }
        }

        private readonly List<Pending> m_pending = new List<Pending>();
        /// <summary>
        /// Maps each echo template back to its attack; it is static and rebuilt by Index.
        /// </summary>
        private static readonly Dictionary<GameObject, GameObject> s_attackOf = new Dictionary<GameObject, GameObject>();

        // Maps each attack's echo back to its attack, by identity.
        public static void Index()
        {
            s_attackOf.Clear();
            foreach (KeyValuePair<GameObject, GameObject> pair in UmbraelFx.FullEcho)
            {
                // Attacks whose echo cannot be found are left out of the map.
                GameObject echo = FxKit.FindEcho(pair.Key);
                if (echo != null) s_attackOf[echo] = pair.Key;
            }
        }

        internal static void Queue(ModMonster mm, GameObject half, Vector3 pos, Quaternion rot, Vector3 scale, DamageSource src)
        {
            GameObject attack;
            // An unmapped template leaves attack and whole null, so only the half ever fires.
            s_attackOf.TryGetValue(half, out attack);
            GameObject whole = null;
            if (attack != null) UmbraelFx.FullEcho.TryGetValue(attack, out whole);

            EchoPlan plan = new EchoPlan { rot = rot, attack = attack };
            plan.sites.Add(pos);
            UmbraelBehaviour ub = mm.GetComponent<UmbraelBehaviour>();
            if (ub != null) ub.PlanEcho(plan);

            // The afterimage and echoFx spawn once per call, not once per site.
            AfterimageFx.Spawn(mm.GetComponent<exSprite>(), mm.transform.position, plan.delay + 0.15f);
            if (mm.Traits.echoFx != null) SystemPool.Spawn(mm.Traits.echoFx, mm.transform.position);

            // All sites share one plan and one due time; z comes from the original position.
            for (int i = 0; i < plan.sites.Count; i++)
                I.m_pending.Add(new Pending { owner = mm, half = half, whole = whole, pos = plan.sites[i], z = pos.z,
                    rot = rot, scale = scale, src = src, at = Time.time + plan.delay, plan = plan });
        }

        // Shifts an owner's pending echoes by the offset and fires them now.
        public static void Rewind(ModMonster owner, Vector2 offset)
        {
            // Does nothing if the scheduler was never created. Shifted entries come due at once
            // and fire on the next Update.
            if (s_inst == null) return;
            for (int i = 0; i < s_inst.m_pending.Count; i++)
                if (s_inst.m_pending[i].owner == owner) { s_inst.m_pending[i].pos += offset; s_inst.m_pending[i].at = Time.time; }
        }

        private void Update()
        {
            for (int i = 0; i < m_pending.Count; i++)
            {
                Pending p = m_pending[i];
                if (Time.time < p.at) continue;
                // i-- keeps the loop on the element that slides into the removed slot.
                m_pending.RemoveAt(i--);
                // Due entries whose owner is gone or inactive, or whose template is missing, are
                // dropped.
                if (p.owner == null || !p.owner.gameObject.activeInHierarchy || p.half == null) continue;
                Fire(p);
            }
        }

        private static void Fire(Pending p)
        {
            Vector2 pos = p.pos;
            GameObject hero = ModUtil.Hero();
            // Nearest light within BendRange whose Alive is true.
            SeraphLight lamp = SeraphLight.Nearest(pos, BendRange, s => s.Alive);
            if (lamp != null && hero != null)
            {
                Vector2 toHero = (Vector2)hero.transform.position - pos;
                // Example: a hero 100 units to the right moves the site 20 right; a hero 5 units
                // away pulls the site onto the hero.
                pos += Vector2.ClampMagnitude(toHero, BendMax);
                lamp.Thread(pos);
            }

            GameObject template = p.half;
            // The glitter test uses the bent position, and the whole attack is used only if one
            // was mapped.
            if (p.whole != null && GlitterFx.Covers(pos))
            {
                template = p.whole;
                if (UmbraelFx.EchoSparkle != null) SystemPool.Spawn(UmbraelFx.EchoSparkle, pos);
            }

            // Scale and spawner are set between SpawnBegin and SpawnFinalize, so the echo is set
            // up before it is finalized.
            GameObject go = SystemPool.SpawnBegin(template, new Vector3(pos.x, pos.y, p.z), p.rot);
            if (go == null) return;
            go.transform.localScale = p.scale;
            if (p.src != null) go.SendMessage(Constants.MSG_SETSPAWNER, ModUtil.HandOn(p.src, go, false), SendMessageOptions.DontRequireReceiver);
            SystemPool.SpawnFinalize(go);

            UmbraelBehaviour ub = p.owner.GetComponent<UmbraelBehaviour>();
            // The owner gets the bent site, not the queued one.
            if (ub != null) ub.EchoFired(go, pos, p.plan);
        }
    }

    /// <summary>
    /// Prefix on ModMonster.QueueEcho that diverts Umbrael echoes to the scheduler.
    /// </summary>
    [HarmonyPatch(typeof(ModMonster), "QueueEcho")]
    internal static class Patch_UmbraelEcho
    {
        /// <summary>
        /// Runs at low priority. If an earlier prefix already skipped the original, this one does
        /// nothing as well.
        /// </summary>
        [HarmonyPriority(Priority.Low)]
        private static bool Prefix(ModMonster __instance, GameObject echoTemplate, Vector3 pos, Quaternion rot, Vector3 scale, DamageSource src, bool __runOriginal)
        {
            if (!__runOriginal) return false;
            // Monsters without UmbraelTraits keep the original behaviour.
            if (!(__instance.Traits is UmbraelTraits)) return true;
            UmbraelEcho.Queue(__instance, echoTemplate, pos, rot, scale, src);
            // Returning false skips the original QueueEcho.
            return false;
        }
    }
}
