using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CrawlFurther.Util;
using CrawlFurther.Monsters;   // Registered, FxFactory, ModAttach

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>A moth. It drifts on a sine wobble along the heading it was spawned with; while
    /// the hero is burning it turns and glides at him, dropping the wobble.</summary>
    public class VhMothFx : MonoBehaviour
    {
        public const float DriftSpeed = 32f, HuntSpeed = 150f, Turn = 400f;
        Vector2 m_dir;
        float m_t, m_wob;
        bool m_hunting, m_init;
        exSpriteAnimation m_anim;
        exSpriteAnimClip m_drift;                           // the clip it spawned with

        public void Restart() { m_init = false; m_hunting = false; m_t = 0f; }

        void Update()
        {
            if (!m_init)
            {
                m_init = true;
                var motion = GetComponent<ParticleMotion>();    // we steer; it must not move it as well
                if (motion != null) motion.enabled = false;
                float a = transform.eulerAngles.z * Mathf.Deg2Rad;
                m_dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                transform.rotation = Quaternion.identity;
                m_wob = UnityEngine.Random.Range(0f, 6f);
                m_anim = GetComponent<exSpriteAnimation>();
                if (m_anim != null) m_drift = m_anim.GetCurrentAnimation()?.clip;
            }
            m_t += Time.deltaTime;

            var hero = ModUtil.Hero();
            bool hunt = hero != null && VhorrulPack.HeroBurning();
            if (hunt != m_hunting) SetHunt(hunt);                                  // one clip swap

            float speed = DriftSpeed;
            if (hunt)
            {
                var to = (Vector2)hero.transform.position + new Vector2(0f, 7f) - (Vector2)transform.position;
                float want = Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg;
                float have = Mathf.Atan2(m_dir.y, m_dir.x) * Mathf.Rad2Deg;
                float n = Mathf.MoveTowardsAngle(have, want, Turn * Time.deltaTime) * Mathf.Deg2Rad;
                m_dir = new Vector2(Mathf.Cos(n), Mathf.Sin(n));
                speed = HuntSpeed;
            }
            var side = new Vector2(-m_dir.y, m_dir.x) * Mathf.Sin(m_t * 9f + m_wob) * (hunt ? 0f : 18f);
            var step = (m_dir * speed + side) * Time.deltaTime;
            transform.position += new Vector3(step.x, step.y, 0f);                 // no Rotate: the sprite stays upright
        }

        void SetHunt(bool on)
        {
            m_hunting = on;
            if (m_anim == null) return;
            var want = on ? VhorrulFx.MothHunt : m_drift;
            if (want == null) return;
            if (m_anim.GetAnimation(want.name) == null) m_anim.AddAnimation(want);
            m_anim.Play(want.name);
        }
    }

    /// <summary>A poppet tied to the hero by a thread. Flames near it hurt him through it; it
    /// breaks when he reaches it or is struck close to it, and after four seconds it melts
    /// into a burning pool where it stands.</summary>
    public class VhPoppetFx : MonoBehaviour
    {
        public const float Life = 4f, Share = .6f, Tick = 0.6f, StepOn = 7f, HitReach = 14f;
        public const int Motes = 5;

        static readonly List<VhPoppetFx> s_live = new List<VhPoppetFx>();
        public static VhPoppetFx Of(GameObject owner)
        {
            s_live.RemoveAll(p => p == null || !p.isActiveAndEnabled);
            foreach (var p in s_live)
                if (p.m_src != null && p.m_src.m_sourceOwner == owner) return p;
            return null;
        }

        DamageSource m_src;
        float m_t, m_tick;
        bool m_done;
        readonly List<GameObject> m_motes = new List<GameObject>();
        readonly HashSet<GameObject> m_flamesSeen = new HashSet<GameObject>();   // hero flames that have already burnt it

        public Vector2 Pos => transform.position;
        public void Restart()
        {
            m_t = 0f;
            m_tick = 0f;
            m_done = false;
            m_src = null;                                  // picked up again on the next frame
            m_flamesSeen.Clear();
            if (!s_live.Contains(this)) s_live.Add(this);
        }
        void OnDisable()
        {
            s_live.Remove(this);
            ClearMotes();
        }
        /// <summary>Called when the hero is hurt: any poppet within reach of where he was
        /// struck breaks.</summary>
        public static void HeroStruck(Vector2 at)
        {
            foreach (var p in s_live.ToArray())
                if (p != null && p.isActiveAndEnabled && !p.m_done)
                    if ((p.Pos - at).sqrMagnitude < HitReach * HitReach) p.Break();
        }

        void Update()
        {
            if (m_done) return;
            if (m_src == null) m_src = FxFactory.SourceOf(gameObject);
            m_t += Time.deltaTime;
            var hero = ModUtil.Hero();
            if (hero == null) return;

            // The thread to the hero, drawn each frame to a point just above his feet.
            DrawThread((Vector2)hero.transform.position + new Vector2(0f, 8f));

            var d2 = (Vector2)hero.transform.position - Pos;
            if (d2.sqrMagnitude < StepOn * StepOn) { Break(); return; }
            if (m_t >= Life) { Melt(); return; }

            // Each of the hero's own flames that comes close burns it once; any other flame
            // close by burns it on a tick.
            foreach (var f in Registered<IgniterFx>.All)
            {
                if (f == null || !f.isActiveAndEnabled || m_flamesSeen.Contains(f.gameObject)) continue;
                if (!f.gameObject.name.StartsWith("ModVhHexFlame")) continue;               // only the player's burns count here
                if ((f.Pos - Pos).sqrMagnitude > 8f * 8f) continue;
                m_flamesSeen.Add(f.gameObject);                                               // once per flame
                Burn(1f);                                                                    // a brand is brighter than wax
            }
            m_tick -= Time.deltaTime;
            if (m_tick <= 0f && Registered<IgniterFx>.Nearest(Pos, 9f, f => !f.gameObject.name.StartsWith("ModVhHexFlame")) != null)
            { m_tick = Tick; Burn(0.5f); }
        }

        /// <summary>Passes a share of the burn on to the hero and flinches.</summary>
        void Burn(float fire)
        {
            var hero = ModUtil.Hero();
            var hh = hero != null ? hero.GetComponent<Health>() : null;
            if (hh != null && hh.IsAlive() && m_src != null)
            {
                var dir2 = ((Vector2)hero.transform.position - Pos).normalized;
                hh.Damage(new DamageInfo(fire * Share, 0f, 0f, dir2, m_src), false);
            }
            Play(VhorrulFx.PoppetFlinch);
        }
        /// <summary>The hero reached it or was struck beside it: the thread goes, a glance
        /// plays where it stood, and it is gone.</summary>
        void Break()
        {
            m_done = true;
            ClearMotes();
            if (VhorrulFx.Glance != null) SystemPool.Spawn(VhorrulFx.Glance, Pos);
            SystemPool.Despawn(gameObject);
        }

        /// <summary>Its time is up: it melts into a burning pool where it stood.</summary>
        void Melt()
        {
            m_done = true;
            ClearMotes();
            if (VhorrulFx.BurningPool != null) FxFactory.SpawnOwned(VhorrulFx.BurningPool, Pos, m_src);
            SystemPool.Despawn(gameObject);
        }

        void Play(exSpriteAnimClip clip)
        {
            var anim = GetComponent<exSpriteAnimation>();
            if (anim == null || clip == null) return;
            if (anim.GetAnimation(clip.name) == null) anim.AddAnimation(clip);
            anim.Play(clip.name);
        }

        /// <summary>Five pearls along a line from the poppet to the hero, spaced a sixth of
        /// the way apart and sliding towards him, so the thread reads as being pulled.</summary>
        void DrawThread(Vector2 to)
        {
            if (VhorrulFx.Thread == null) return;
            while (m_motes.Count < Motes) m_motes.Add(SystemPool.Spawn(VhorrulFx.Thread, Pos));
            var from = Pos + new Vector2(0f, 6f);
            for (int i = 0; i < m_motes.Count; i++)
            {
                var mote = m_motes[i];
                if (mote == null) continue;
                float f0 = (i + 1f) / (Motes + 1f);
                // Each pearl slides over its own sixth of the line and starts again.
                float u = f0 + Mathf.Repeat(m_t * 0.6f, 1f / (Motes + 1f));
                var p = Vector2.Lerp(from, to, u);
                mote.transform.position = new Vector3(p.x, p.y, -9f);
            }
        }
        void ClearMotes()                                   // despawn the pearls of the thread
        {
            foreach (var mote in m_motes)
                if (mote != null && mote.activeInHierarchy) SystemPool.Despawn(mote);
            m_motes.Clear();
        }
    }

    /// <summary>A flame that lights the wax it reaches and then splits into two flames,
    /// 25 degrees to either side, for up to two generations.</summary>
    public class VhForkFx : MonoBehaviour
    {
        public const float Spread = 25f;                    // degrees, each fork
        public const int MaxForks = 2;                      // a third fork is noise

        public int generation;
        float m_t;
        public void Restart() { generation = 0; m_t = 0f; }

        void Update()
        {
            m_t -= Time.deltaTime;
            if (m_t > 0f) return;
            m_t = 0.04f;
            var w = Registered<WaxPuddleFx>.Nearest(transform.position, 9f);
            if (w == null) return;

            var src = FxFactory.SourceOf(gameObject);
            w.Ignite(src);                                  // lights the wax

            if (generation >= MaxForks || VhorrulFx.CandelabraFlame == null) return;  // the last generation only lights
            // A burst where it turns.
            var motion = GetComponent<ParticleMotion>();
            var dir = motion != null ? motion.GetDirection() : Vector2.right;
            float deg = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            if (VhorrulFx.Fork != null) FxFactory.SpawnOwned(VhorrulFx.Fork, transform.position, src, deg);
            for (int side = -1; side <= 1; side += 2)       // one fork to each side
            {
                var go = FxFactory.SpawnOwned(VhorrulFx.CandelabraFlame, transform.position, src, deg + side * Spread);
                var f = go != null ? go.GetComponent<VhForkFx>() : null;
                if (f != null) f.generation = generation + 1;
            }
            SystemPool.Despawn(gameObject);                 // the forks carry on in its place
        }
    }

    /// <summary>A crawler that heads for the hero, turning its sprite the way it moves. A grub
    /// is lit by any other flame it passes and bursts after three seconds or when it reaches
    /// him, a lit grub with a bigger pop; a cloud only follows.</summary>
    public class VhCrawlFx : MonoBehaviour
    {
        public const float GrubSpeed = 20f, GrubTime = 3f, CloudSpeed = 42f, Reach = 6f;
        public enum Kind { Grub = 0, Cloud = 1 }

        Kind m_kind;
        float m_t;
        bool m_lit, m_init;

        public void Restart(Kind kind = Kind.Grub) { m_kind = kind; m_t = 0f; m_lit = false; m_init = false; }

        void Update()
        {
            if (!m_init)
            {
                m_init = true;
                var motion = GetComponent<ParticleMotion>();    // we steer; it must not move it as well
                if (motion != null) motion.enabled = false;
                transform.rotation = Quaternion.identity;
            }
            m_t += Time.deltaTime;

            var hero = ModUtil.Hero();
            var pos = (Vector2)transform.position;
            var to = hero != null ? (Vector2)hero.transform.position - pos : Vector2.zero;
            float speed = m_kind == Kind.Grub ? GrubSpeed : CloudSpeed;
            if (to.sqrMagnitude > 1f)
            {
                var step = to.normalized * speed * Time.deltaTime;
                transform.position = new Vector3(pos.x + step.x, pos.y + step.y, transform.position.z);
                var s = transform.localScale;
                if ((step.x < 0f) != (s.x < 0f)) transform.localScale = new Vector3(-s.x, s.y, s.z);   // face the way it crawls
            }
            if (m_kind != Kind.Grub) return;

            if (!m_lit && Registered<IgniterFx>.Nearest(pos, 7f, f => f.gameObject != gameObject) != null) Light();
            if (m_t >= GrubTime || (hero != null && to.sqrMagnitude < Reach * Reach)) Burst();
        }

        void Light()
        {
            m_lit = true;
            var anim = GetComponent<exSpriteAnimation>();
            var clip = VhorrulFx.GrubLit;
            if (anim == null || clip == null) return;
            if (anim.GetAnimation(clip.name) == null) anim.AddAnimation(clip);
            anim.Play(clip.name);
        }

        void Burst()
        {
            var pop = m_lit ? VhorrulFx.GrubPopLit : VhorrulFx.GrubPop;
            if (pop != null) FxFactory.SpawnOwned(pop, transform.position, FxFactory.SourceOf(gameObject));
            SystemPool.Despawn(gameObject);
        }
    }

    /// <summary>Sits on the hero and checks his statuses every 0.08s: with the fever on him the
    /// nearest wax lights under his feet, and while soulless any flame close by ends it.</summary>
    public class VhHeroWatch : MonoBehaviour
    {
        float m_t;
        PlayerStatusManager m_sm;
        void Update()
        {
            m_t -= Time.deltaTime;
            if (m_t > 0f) return;
            m_t = 0.08f;
            if (m_sm == null)
            {
                var pl = GetComponent<Player>();
                m_sm = pl != null ? pl.GetStatusManager() : null;
                if (m_sm == null) return;
            }
            var p = (Vector2)transform.position;
            if (VhorrulFx.Fever != null && m_sm.GetHasStatusWithClass(VhorrulFx.Fever.m_class))
            { var w = Registered<WaxPuddleFx>.Nearest(p, 9f); if (w != null) w.Ignite(null); }
            if (VhorrulFx.Soulless != null && m_sm.GetHasStatusWithClass(VhorrulFx.Soulless.m_class)
                && Registered<IgniterFx>.Nearest(p, 9f) != null)
                m_sm.RemoveStatus(VhorrulFx.Soulless);     // any flame close by wakes him
        }
    }

    /// <summary>Carries a coil from where it is to a centre over the given time, accelerating,
    /// with its hit riding just above it; both are gone when it arrives. Glow plays the
    /// white clip.</summary>
    public class VhCoilFx : MonoBehaviour
    {
        Vector2 m_from, m_to;
        float m_t;
        GameObject m_hit;

        public void Restart() { m_dur = -1f; m_hit = null; }
        public void Glow()
        {
            var a = GetComponent<exSpriteAnimation>();
            var clip = VhorrulFx.CoilWhite;
            if (a == null || clip == null) return;
            if (a.GetAnimation(clip.name) == null) a.AddAnimation(clip);
            a.Play(clip.name);
        }
        public void Close(Vector2 centre, float seconds, DamageSource src)
        {
            m_from = transform.position;
            m_to = centre;
            m_t = 0f;
            m_dur = seconds;
            if (VhorrulFx.CoilClose != null) m_hit = FxFactory.SpawnOwned(VhorrulFx.CoilClose, m_from, src);
        }

        float m_dur = -1f;
        void Update()
        {
            if (m_dur <= 0f) return;
            m_t += Time.deltaTime;
            float f = Mathf.Clamp01(m_t / m_dur);
            var p = Vector2.Lerp(m_from, m_to, f * f);      // accelerating: it is being taken up, not drifting away
            transform.position = new Vector3(p.x, p.y, transform.position.z);
            if (m_hit != null && m_hit.activeInHierarchy)
                m_hit.transform.position = new Vector3(p.x, p.y + 4f, m_hit.transform.position.z);
            if (f >= 1f)
            {
                m_dur = -1f;
                if (m_hit != null && m_hit.activeInHierarchy) SystemPool.Despawn(m_hit);
                m_hit = null;
                SystemPool.Despawn(gameObject);
            }
        }
    }

    /// <summary>A pyre. While a warden keeps it, it wears a sigil flame, and its burn loops
    /// back before it gutters out; once no longer kept the sigil goes.</summary>
    public class VhPyreFx : MonoBehaviour
    {
        const int BurnFirst = 2, GutterFirst = 29;
        exSpriteAnimation m_anim;
        GameObject m_sigil;
        float m_check;
        bool m_kept;

        public void Restart() { m_kept = false; m_check = 0f; DropSigil(); }
        void OnDisable() { DropSigil(); }

        void Update()
        {
            m_check -= Time.deltaTime;
            if (m_check > 0f) return;
            m_check = 0.1f;
            m_kept = WardenKeeper.Keeps(transform.position);
            if (m_kept && m_sigil == null && VhorrulFx.SigilFlame != null)
                m_sigil = ModAttach.Spawn(VhorrulFx.SigilFlame, gameObject, new Vector2(0f, 10f), 0.05f, true);
            else if (!m_kept) DropSigil();

            // Kept: from frame 27 on the burn jumps back to frame 5, so it never gutters.
            if (!m_kept) return;
            if (m_anim == null) m_anim = GetComponent<exSpriteAnimation>();
            var cur = m_anim != null ? m_anim.GetCurrentAnimation() : null;
            if (cur == null) return;                        // nothing playing
            if (m_anim.GetCurFrameIndex() >= 27)
                m_anim.Play(cur.clip, 5);
        }

        void DropSigil()
        {
            if (m_sigil != null && m_sigil.activeInHierarchy) SystemPool.Despawn(m_sigil);
            m_sigil = null;
        }
    }

    /// <summary>The hero's walking path, recorded as one point per 3px walked, only while
    /// something wants it. The list is capped, and baseIndex keeps a user's index valid
    /// when old points are dropped. The component lives on the hero.</summary>
    public class VhHeroTrail : MonoBehaviour
    {
        public const float Step = 3f;                       // one point per 3px walked
        public readonly List<Vector2> points = new List<Vector2>();
        public int baseIndex;                               // index of points[0]: a fuse's index survives the cap
        int m_users;

        public static VhHeroTrail On(GameObject hero)      // one trail per hero, shared
        {
            if (hero == null) return null;
            return hero.GetComponent<VhHeroTrail>() ?? hero.AddComponent<VhHeroTrail>();
        }
        public int Begin()                                 // the first user starts a fresh trail where he stands
        {
            if (m_users++ == 0)
            { points.Clear(); baseIndex = 0; points.Add(transform.position); }
            return baseIndex + points.Count - 1;
        }
        public void End() { m_users = Mathf.Max(0, m_users - 1); }
        public Vector2 At(int i)
        { return points.Count > 0 ? points[Mathf.Clamp(i - baseIndex, 0, points.Count - 1)] : (Vector2)transform.position; }
        public int Last => baseIndex + points.Count - 1;

        void Update()
        {
            if (m_users <= 0) return;
            var p = (Vector2)transform.position;
            if (points.Count == 0 || (p - points[points.Count - 1]).sqrMagnitude >= Step * Step) points.Add(p);
            if (points.Count > 600) { points.RemoveRange(0, 100); baseIndex += 100; }  // keep the list bounded
        }
    }

    /// <summary>The fuse itself: it walks the hero's own footstep line, oldest first, from
    /// where it was cast, and runs until it catches him - wax it reaches is lit and makes it
    /// faster. Four seconds at most; a smoke every 6px; a blast where it catches.</summary>
    public class VhFuseSparkFx : MonoBehaviour
    {
        public const float SpeedOfHero = 1.5f;              // times the hero's top speed
        public const float PerPool = 0.2f, Life = 4f, Catch = 6f, SmokeEvery = 6f;

        VhHeroTrail m_trail;
        int m_next;
        float m_t, m_speed, m_smoke;
        bool m_running;
        DamageSource m_src;

        public void Restart()
        {
            if (m_running && m_trail != null) m_trail.End();   // give the trail back
            m_running = false;
            m_trail = null;
        }
        // Disabling without a Restart must give the trail back as well, or it keeps recording.
        void OnDisable() { Restart(); }

        void Begin()
        {
            var hero = ModUtil.Hero();
            m_trail = VhHeroTrail.On(hero);
            if (m_trail == null) { SystemPool.Despawn(gameObject); return; }
            m_next = m_trail.Begin();                       // from the latest point of his trail
            m_src = FxFactory.SourceOf(gameObject);
            var pm = hero.GetComponent<PlayerMovement>();
            float topSpeed = pm != null ? R.Get<float>(pm, "m_speedMax") : 80f;  // his top speed
            m_speed = SpeedOfHero * Mathf.Clamp(topSpeed, 50f, 140f);
            m_t = 0f;
            m_smoke = 0f;
            m_running = true;
        }

        void Update()
        {
            if (!m_running) { Begin(); if (!m_running) return; }  // starts on its first frame
            m_t += Time.deltaTime;
            var hero = ModUtil.Hero();
            if (m_t > Life || hero == null) { SystemPool.Despawn(gameObject); return; }

            float step = m_speed * Time.deltaTime;          // walk it along the trail, oldest first
            var at = (Vector2)transform.position;
            while (step > 0f)
            {
                var to = m_next <= m_trail.Last ? m_trail.At(m_next) : (Vector2)hero.transform.position;
                var diff = to - at;
                float dist = diff.magnitude;
                if (dist <= step) { at = to; step -= dist; if (m_next > m_trail.Last) break; m_next++; }
                else { at += diff / dist * step; step = 0f; }
            }
            m_smoke += ((Vector2)transform.position - at).magnitude;
            transform.position = new Vector3(at.x, at.y, transform.position.z);
            if (m_smoke >= SmokeEvery && VhorrulFx.FuseSmoke != null)
            { m_smoke = 0f; FxFactory.SpawnOwned(VhorrulFx.FuseSmoke, at, m_src); }

            var w = Registered<WaxPuddleFx>.Nearest(at, 10f);   // wax where it IS, not where it was
            if (w != null) { w.Ignite(m_src); m_speed *= 1f + PerPool; }
            if (((Vector2)hero.transform.position - at).sqrMagnitude < Catch * Catch)
            {
                if (VhorrulFx.FuseBlast != null) FxFactory.SpawnOwned(VhorrulFx.FuseBlast, at, m_src);
                SystemPool.Despawn(gameObject);
            }
        }
    }
}
