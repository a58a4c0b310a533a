/*
 * Runs the ghost abilities and the props they act on. GhostAbilityFx sits on a player: an
 * animation event fires the current form's active, and each frame it keeps the Kindler's spark on
 * the nearest owned fuse and shows or hides the Miser's hoard aura. KindlerFuse keeps a static
 * list of enabled fuses, which both Ignite and the spark search. MimicHoard multiplies a body's
 * health once by its body count. SextonGrave runs a timed appear, rest and sink cycle that either
 * raises an owned fodder or refunds the Ectoplasm. Spawns from GhostFodder templates are skipped
 * when the template is null.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Ghosts
{
    /// <summary>The ghost forms' actives (Banshee wail, Kindler ignite, Mason rouse), the Miser's
    /// hoard aura and the Kindler's spark on its nearest fuse.</summary>
    public class GhostAbilityFx : MonoBehaviour
    {
        public GhostForm form;
        /// <summary>
        /// Null when there is no Player component, so callers that need player data check it first.
        /// </summary>
        private PlayerData Pd { get { return m_player != null ? m_player.GetPlayerData(): null; } }
        private Player m_player;
        private GameObject m_hoardAura;
        private float m_cooldown;
        /// <summary>
        /// The fuse currently showing the spark indicator, kept so that the old indicator can be
        /// switched off when the nearest fuse changes.
        /// </summary>
        private KindlerFuse m_lit;

        private void Awake()
        {
            m_player = GetComponent<Player>();
        }
        /// <summary>
        /// Resets the component for a new form: any leftover aura is removed and any lit fuse is
        /// unmarked.
        /// </summary>
        public void Setup(GhostForm f)
        {
            form = f;
            m_cooldown = 0.5f;
            ShowHoard(false);
            UpdateSpark(false);
        }
        private void OnDisable()
        {
            ShowHoard(false);
            UpdateSpark(false);
        }
        /// <summary>Animation event: runs the active of the current form.</summary>
        private void AnimModGhostAbility()
        {
            // A failing ability is logged and swallowed, so the animation carries on; forms
            // without a case do nothing.
            try
            {
                switch (form)
                {
                    case GhostForm.Banshee:
                        Wail(); break;
                    case GhostForm.Kindler:
                        Ignite(); break;
                    case GhostForm.Mason:
                        Rouse(); break;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Ghost ability " + form + " failed: " + ex);
            }
        }

        private Vector2 Pos { get { return transform.position; } }

        /// <summary>Spends 3 Ectoplasm (fizzles if it can't) and slows the hero when within 40 units.</summary>
        private void Wail()
        {
            PlayerData pd = Pd;
            if (pd == null) return;
            // The balance check runs before SpendEctoplasm, so a ghost with less than 3 Ectoplasm
            // fizzles without a spend attempt.
            if (pd.Ectoplasm < 3f || !pd.SpendEctoplasm(3f))
            {
                if (GhostFodder.WailFizzle != null)
                    SystemPool.Spawn(GhostFodder.WailFizzle, Pos + new Vector2(8f, 14f));
                return;
            }
            if (GhostFodder.WailRing != null)
                SystemPool.Spawn(GhostFodder.WailRing, Pos + new Vector2(0f, 12f));
            GameObject hero = ModUtil.Hero();
            if (hero == null) return;
            // Distance is measured from a point 6 units above the ghost. Example: ghost at (0,0)
            // and hero at (30,30) give a delta of (30,24), about 38.4, which is inside 40, so the
            // hero is slowed. A hero out of range still costs the Ectoplasm already spent.
            if (((Vector2)hero.transform.position - (Pos + new Vector2(0f, 6f))).magnitude > 40f) return;
            Player p = hero.GetComponent<Player>();
            PlayerStatusManager sm = p != null ? p.GetStatusManager() : null;
            if (sm != null && ModStatus.Slow != null)
                sm.AddStatus(ModStatus.Slow, new DamageSource(gameObject, gameObject, pd), "ModGhostWail");
        }

        private void Ignite()
        {
            PlayerData pd = Pd;
            // Searches the same 140-unit radius as the spark, so the marked fuse is the one that
            // detonates.
            KindlerFuse fuse = KindlerFuse.Nearest(pd, Pos, 140f);
            if (fuse == null)
            {
                if (GhostFodder.IgniteFizzle != null)
                    SystemPool.Spawn(GhostFodder.IgniteFizzle, Pos + new Vector2(10f, 12f));
                return;
            }
            fuse.Detonate(pd);
        }

        /// <summary>Marks the nearest owned fuse while the Kindler is a ghost and not over a fodder.</summary>
        private void UpdateSpark(bool ghost)
        {
            // Passing false, or standing over a fodder, makes want null, which clears the spark.
            KindlerFuse want = ghost && !OverBody() ? KindlerFuse.Nearest(Pd, Pos, 140f) : null;
            // Returning early when nothing changed avoids resetting the indicator on every frame.
            if (want == m_lit) return;
            // The old fuse is unmarked before the new one is marked, so at most one fuse shows the
            // spark.
            if (m_lit != null) ModInd.Set(m_lit.gameObject, GhostFodder.FuseSpark, false, 0f);
            m_lit = want;
            if (m_lit != null) ModInd.Set(m_lit.gameObject, GhostFodder.FuseSpark, true, 0f);
        }

        /// <summary>True when a usable fodder prop is in reach of the player.</summary>
        private bool OverBody()
        {
            PlayerData pd = Pd;
            // Props are read from the player's m_props field; a null Pd or list means the player
            // is treated as not over a body.
            var props = pd != null ? R.Get<System.Collections.Generic.List<Prop>>(m_player, "m_props") : null;
            if (props == null) return false;
            foreach (Prop pr in props)
                if (pr != null && pr is PropFodder && pr.GetCanAction(pd, false)) return true;
            return false;
        }

        /// <summary>
        /// Every owned fodder in the current room raises dust and throws a stone at the hero.
        /// </summary>
        private void Rouse()
        {
            PlayerData pd = Pd;
            GameObject hero = ModUtil.Hero();
            int n = 0;
            // Scans every ModMonster in the scene and keeps only fodders owned as "ModFodGargling"
            // that lie in the current room.
            foreach (ModMonster m in FindObjectsOfType<ModMonster>())
            {
                Player fp = m.GetComponent<Player>();
                if (!GhostFodder.Owns(fp, pd, "ModFodGargling")) continue;
                if (!SystemLevel.GetInCurrentRoom(fp.transform.position)) continue;
                Vector2 at = (Vector2)fp.transform.position + new Vector2(0f, 11f);
                if (GhostFodder.RouseDust != null) SystemPool.Spawn(GhostFodder.RouseDust, at);
                if (hero == null || GhostFodder.Stone == null) continue;
                // The stone is aimed at a point 6 units above the hero. Example: at = (0,11) and
                // hero at (10,5) give to = (10,0), an angle of 0 degrees.
                Vector2 to = (Vector2)hero.transform.position + new Vector2(0f, 6f) - at;
                FxFactory.SpawnOwned(GhostFodder.Stone, at, new DamageSource(null,
                    fp.gameObject, pd), Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg);
                // Counts only stones thrown. With no hero or no stone template, n stays 0 and dust
                // also appears beside the ghost.
                n++;
            }
            // Without any thrown stone, dust beside the ghost shows that the rouse went off.
            if (n == 0 && GhostFodder.RouseDust != null)
                SystemPool.Spawn(GhostFodder.RouseDust, Pos + new Vector2(10f, 12f));
        }
        /// <summary>The ambient effects (Miser's hoard aura; Kindler's spark).</summary>
        private void Update()
        {
            if (m_player == null) return;
            bool ghost = ModUtil.IsGhost(m_player);
            // Also runs while a fuse is still lit after the form has changed, so that the stale
            // spark is cleared.
            if (form == GhostForm.Kindler || m_lit != null) UpdateSpark(ghost && form == GhostForm.Kindler);
            if (!ghost) return;
            m_cooldown -= Time.deltaTime;
            try
            {
                // The aura shows while at least 2 fodder are available.
                if (form == GhostForm.Miser) ShowHoard(Pd != null && Pd.GetFodderAvailable() >= 2);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Ghost " + form + " update failed: " + ex);
                // Falling back to Wisp stops the failing branch from throwing again on every
                // frame.
                form = GhostForm.Wisp;
            }
        }
        private void ShowHoard(bool on)
        {
            // Spawns only when no aura exists yet, so repeated calls with true keep one aura.
            if (on && m_hoardAura == null && GhostFodder.HoardAura != null)
            {
                m_hoardAura = SystemPool.Spawn(GhostFodder.HoardAura, transform.position);
                if (m_hoardAura != null)
                {
                    // Parented to the player so the aura follows it, offset 0.5 along z.
                    m_hoardAura.transform.parent = transform;
                    m_hoardAura.transform.localPosition = new Vector3(0f, 0f, 0.5f);
                }
            }
            else if (!on && m_hoardAura != null)
            {
                SystemPool.Despawn(m_hoardAura);
                m_hoardAura = null;
            }
        }
    }


    /// <summary>The Kindler's fuse on one fodder: detonating it spawns the fuse blast and kills
    /// the body; its own blow-up animation only kills the body.</summary>
    public class KindlerFuse : MonoBehaviour
    {
        /// <summary>
        /// Filled by OnEnable and emptied by OnDisable, so only enabled fuses can be found;
        /// Contains keeps a re-enabled fuse from being listed twice.
        /// </summary>
        private static readonly List<KindlerFuse> s_live = new List<KindlerFuse>();
        private void OnEnable()
        {
            if (!s_live.Contains(this)) s_live.Add(this);
        }
        private void OnDisable()
        {
            s_live.Remove(this);
        }
        /// <summary>The nearest matching Kindler's fuse within range, or null.</summary>
        public static KindlerFuse Nearest(PlayerData owner, Vector2 from, float range)
        {
            KindlerFuse best = null;
            // Squared distances are compared to avoid square roots. With range 140, bs is 19600; a
            // fuse at (100,100) from the origin has 20000, so it is out of range.
            float bs = range * range;
            foreach (KindlerFuse f in s_live)
            {
                Player gp = f != null ? f.GetComponent<Player>() : null;
                if (!GhostFodder.Owns(gp, owner, "ModFodFusebelly")) continue;
                Vector2 ds = (Vector2)gp.transform.position - from;
                float s = ds.sqrMagnitude;
                // The comparison is strict, so a fuse exactly at range is excluded, and on a tie
                // the earlier fuse in the list wins.
                if (s < bs) { bs = s; best = f; }
            }
            return best;
        }

        /// <summary>Animation event at the end of the blow-up: the body dies without a blast.</summary>
        private void AnimModBlowUp()
        {
            Die();
        }
        public void Detonate(PlayerData owner)
        {
            if (GhostFodder.FuseBlast != null)
                FxFactory.SpawnOwned(GhostFodder.FuseBlast, transform.position, new DamageSource(null, gameObject, owner), 0f);
            Die();
        }
        private void Die()
        {
            Health hp = GetComponent<Health>();
            // Skips a missing or already dead body, so a detonation followed by the blow-up event
            // kills only once.
            if (hp == null || !hp.IsAlive()) return;
            hp.InstaKill(new DamageInfo(1f, 0f, 0f, Vector2.zero,
                new DamageSource(gameObject, null, (PlayerData)null)));
        }
    }


    /// <summary>A Mimic's hoard: with more than one body, the maximum and current health are
    /// multiplied by the body count once, and the hoard indicator is shown.</summary>
    public class MimicHoard : MonoBehaviour
    {
        public int bodies;
        private int m_applied;
        private float m_baseMax;
        private void Update()
        {
            // Polls until there is more than one body and the current count has not yet been
            // applied; a later change of bodies applies again.
            if (bodies <= 1 || m_applied == bodies) return;
            Health hp = GetComponent<Health>();
            if (hp == null || !hp.IsAlive()) return;
            // The base maximum is read only once, so a reapply multiplies the original value.
            // Example: base 20 with 3 bodies gives 60; if bodies then becomes 4, the result is 80,
            // not 240.
            if (m_baseMax <= 0f) m_baseMax = R.Get<float>(hp, "m_healthMaxFinal");
            float baseMax = m_baseMax;
            if (baseMax <= 0f) return;
            R.Set(hp, "m_healthMaxFinal", baseMax * bodies);
            // Current health is also set to the new maximum, so the body starts at full health.
            R.Set(hp, "m_healthCurrent", baseMax * bodies);
            m_applied = bodies;
            ModInd.Set(gameObject, GhostFodder.HoardInd, true, 0f);
        }
        private void OnDisable()
        {
            // The indicator is only cleared if it was set. The fields are reset so that a
            // re-enabled body computes its health from scratch.
            if (m_applied > 0) ModInd.Set(gameObject, GhostFodder.HoardInd, false, 0f);
            bodies = 0;
            m_applied = 0;
            m_baseMax = 0f;
        }
    }


    /// <summary>Sexton's grave: rests, glowing while its ghost owner is near, then raises an owned
    /// fodder after 10 seconds or when the hero comes close, and sinks. Outside the current room,
    /// or when no fodder can be raised, the Ectoplasm is refunded.</summary>
    public class SextonGrave : MonoBehaviour
    {
        /// <summary>
        /// Clips are shared by all graves and built on the first Begin that finds the "FxGrave"
        /// sheet; if the sheet is missing, they stay null and Play does nothing.
        /// </summary>
        private static global::exSpriteAnimClip s_idle;
        private static global::exSpriteAnimClip s_glow;
        private static global::exSpriteAnimClip s_sink;

        private static readonly List<SextonGrave> s_live = new List<SextonGrave>();
        /// <summary>Number of graves of this player that have not started sinking.</summary>
        public static int CountFor(PlayerData pd)
        {
            int n = 0;
            foreach (SextonGrave g in s_live)
                if (g != null && g.m_owner == pd && g.m_state < 2) n++;
            return n;
        }

        private PlayerData m_owner;
        private Vector2 m_pos;
        private float m_t;
        private int m_state; // 0 appearing, 1 resting, 2 sinking away
        private bool m_glow;
        private exSpriteAnimation m_anim;

        /// <summary>
        /// Must be called before the grave does anything, since Update is inert while m_owner is
        /// null.
        /// </summary>
        public void Begin(PlayerData owner, Vector2 pos)
        {
            m_owner = owner;
            m_pos = pos;
            m_t = 0f;
            m_state = 0;
            m_glow = false;
            m_anim = GetComponent<exSpriteAnimation>();
            if (s_idle == null)
            {
                global::CrawlFurther.Art.SpriteSheet fx =
                    global::CrawlFurther.Art.SpriteSheets.Get("FxGrave");
                if (fx != null)
                {
                    s_idle = new global::CrawlFurther.Art.ClipBuilder(fx, "Idle", "ModGhostGraveIdle")
                        .Loop().Build();
                    s_glow = new global::CrawlFurther.Art.ClipBuilder(fx, "Glow", "ModGhostGraveGlow")
                        .Loop().Build();
                    s_sink = new global::CrawlFurther.Art.ClipBuilder(fx, "Sink", "ModGhostGraveSink")
                        .Once().Build();
                }
            }
            if (!s_live.Contains(this)) s_live.Add(this);
        }

        private void OnDisable()
        {
            s_live.Remove(this);
            m_owner = null;
        }

        private void Play(global::exSpriteAnimClip c)
        {
            if (m_anim != null && c != null) m_anim.Play(c);
        }

        private void Update()
        {
            // No owner means Begin has not run yet or the grave has already finished, so the grave
            // stays idle.
            if (m_owner == null) return;
            m_t += Time.deltaTime;
            if (m_state == 0 && m_t > 0.4f)
            {
                m_state = 1;
                Play(s_idle);
            }
            if (m_state == 2)
            {
                // Sink reset m_t, so the grave despawns 0.45 seconds after it starts sinking.
                if (m_t > 0.45f)
                {
                    m_owner = null;
                    ExtentionsMethodsPool.Despawn(gameObject);
                }
                return;
            }
            // A grave left outside the current room refunds the fodder cost and sinks without
            // raising anything.
            if (!SystemLevel.GetInCurrentRoom(m_pos))
            {
                GhostFodder.Refund(m_owner, SystemBalance.EctoplasmFodderCost);
                Sink();
                return;
            }
            GameObject owner = m_owner.GameObject;
            Player op = owner != null ? owner.GetComponent<Player>() : null;
            bool glow = op != null && ModUtil.IsGhost(op) && ((Vector2)owner.transform.position - m_pos).magnitude < 40f;
            // Glow changes only while resting, so the appearing phase is not interrupted.
            if (m_state == 1 && glow != m_glow)
            {
                m_glow = glow;
                Play(glow ? s_glow : s_idle);
            }
            GameObject hero = ModUtil.Hero();
            // m_t counts from Begin, so the 10-second limit includes the 0.4-second appearance.
            // The hero trigger, within 52 units, works only while resting.
            if (m_t > 10f || (hero != null && m_state == 1 && ((Vector2)hero.transform.position - m_pos).magnitude < 52f))
            {
                Player gp = op;
                // If the owner has no Player or the spawn returns null, the Ectoplasm is refunded;
                // either way the grave then sinks.
                if (gp == null || GhostFodder.SpawnOwnFodder(gp, m_pos,
                    GhostFodder.Revenant != null ? GhostFodder.Revenant.gameObject : null) == null)
                    GhostFodder.Refund(m_owner, SystemBalance.EctoplasmFodderCost);
                Sink();
            }
        }

        private void Sink()
        {
            m_state = 2;
            m_t = 0f;
            Play(s_sink);
        }
    }
}
