/*
 * Runs the silver and gold ghost slots each frame and supplies the components and Harmony patches
 * they rely on. GhostSlotRunner ticks every human player in Silver or Gold form: it counts down
 * the slot cooldown and passes the state to GhostSlots. SilverOrb, SilverAscended and ThrallMark
 * are components put on game objects. Each undoes its own changes in OnDisable, and the latter two
 * also destroy themselves. The patches reset slots at game start, scale thrall damage, spark on
 * ascended hits, reapply health multipliers after the game recomputes max health, and route silver
 * spawns and kills through GhostSlots.
 */
using System;
using BepInEx.Logging;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using CrawlFurther.Content.Items;
using CrawlFurther.Content.Secrets;

namespace CrawlFurther.Content.Ghosts
{
    // Ticks the slot state of every human player in gold or silver ghost form.
    public class GhostSlotRunner : MonoBehaviour
    {
        private void Update()
        {
            // Does nothing without a level or while the game is paused, so cooldowns freeze during
            // a pause.
            if (!Singleton<SystemLevel>.HasInstance() || SystemTime.Paused) return;
            // An exception is logged and the remaining players are skipped for this frame only.
            try
            {
                var players = SystemPlayers.GetPlayers();
                if (players == null) return;
                for (int i = 0; i < players.Length; i++)
                {
                    PlayerData p = players[i];
                    if (p == null || !p.IsHuman) continue;
                    GhostForm form = GhostPack.FormOf(p);
                    if (form != GhostForm.Gold && form != GhostForm.Silver) continue;
                    var st = GhostSlots.For(p);
                    // The cooldown drops by frame time with no floor at zero. GhostSlots decides
                    // what a value at or below zero allows.
                    st.cd -= Time.deltaTime;
                    if (form == GhostForm.Silver) GhostSlots.UpdateSilver(p, st);
                    else GhostSlots.UpdateThralls(p, st);
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Ghost slots: " + e); }
        }
    }

    // An orb that hops to its spot and waits there; the owner collects it by reaching it as a ghost.
    // It blinks before it runs out and goes away after 20 s or when its room is left.
    public class SilverOrb : MonoBehaviour
    {
        private PlayerData m_owner;
        private Vector2 m_from, m_to;
        /// <summary>
        /// Seconds since Begin, including the delay before the hop starts.
        /// </summary>
        private float m_t;
        private float m_delay;
        private bool m_live;
        private exSprite m_spr;

        /// <summary>
        /// Resets the colour because a pooled orb may still carry the faded blink alpha.
        /// </summary>
        public void Begin(PlayerData owner, Vector2 from, Vector2 to, float delay)
        {
            m_owner = owner;
            m_from = from;
            m_to = to;
            m_t = 0f;
            m_delay = delay;
            m_live = true;
            m_spr = GetComponent<exSprite>();
            if (m_spr != null) m_spr.color = Color.white;
        }

        /// <summary>
        /// Leaves a pooled orb inert until Begin is called on it again.
        /// </summary>
        private void OnDisable()
        {
            m_live = false;
            m_owner = null;
        }

        private void Update()
        {
            if (!m_live) return;
            float dt = Time.deltaTime;
            // Zero-time frames make no progress, so a paused orb neither moves nor ages.
            if (dt <= 0f) return;
            m_t += dt;
            // Hop progress: 0 until m_delay has passed, then 1 after another 0.35 s. With a delay
            // of 0.1 and m_t of 0.275, s is 0.5, and the sine arc lifts the orb 10 units above the
            // midpoint.
            float s = Mathf.Clamp01((m_t - m_delay) / 0.35f);
            Vector2 p = Vector2.Lerp(m_from, m_to, s) + new Vector2(0f, Mathf.Sin(s * Mathf.PI) * 10f);
            transform.position = new Vector3(p.x, p.y, transform.position.z);
            // Expiry is checked after moving: the orb has outlived OrbLife, its target is no
            // longer in the current room, or the owner is gone or inactive.
            if (m_t > GhostSlots.OrbLife || !SystemLevel.GetInCurrentRoom(m_to) || m_owner == null || !m_owner.IsActive)
            {
                End();
                return;
            }
            if (m_spr != null)
            {
                // After 17 s the orb toggles every eighth of a second. When (int)(m_t * 8) is
                // even, it drops to 35 % alpha.
                bool blink = m_t > 17f && ((int)(m_t * 8f)) % 2 == 0;
                m_spr.color = new Color(1f, 1f, 1f, blink ? 0.35f : 1f);
            }
            // The orb cannot be collected while it is still hopping.
            if (s < 1f) return;
            GameObject go = m_owner.GameObject;
            Player pl = go != null ? go.GetComponent<Player>() : null;
            if (pl == null || !ModUtil.IsGhost(pl)) return; // only the owner's ghost can pick it up
            Vector2 d = (Vector2)go.transform.position - m_to;
            // The pickup box reaches OrbReach to either side and from OrbReach below to 17 above
            // the orb.
            if (Mathf.Abs(d.x) < GhostSlots.OrbReach && d.y > -GhostSlots.OrbReach && d.y < 17f)
            {
                GhostSlots.Collect(m_owner, m_to);
                End();
            }
        }

        private void End()
        {
            m_live = false;
            if (m_spr != null) m_spr.color = Color.white;
            ExtentionsMethodsPool.Despawn(gameObject);
        }
    }

    // An ascended silver ghost: more health, its own look (a variant or the silver tint) and an aura.
    public class SilverAscended : MonoBehaviour
    {
        /// <summary>
        /// At 1, both the LateUpdate resizing and the scale restore in OnDisable are skipped.
        /// </summary>
        private const float AscendSize = 1f;

        private float m_baseX = 1f;
        private float m_baseY = 1f;
        private float m_origMax;
        private bool m_on;
        private exSprite m_spr;

        public void Begin()
        {
            // Scale x is stored as an absolute value because its sign only flips facing. A
            // near-zero width falls back to 1.
            m_baseX = Mathf.Abs(transform.localScale.x);
            m_baseY = transform.localScale.y;
            if (m_baseX < 0.01f) m_baseX = 1f;
            Health h = GetComponent<Health>();
            if (h != null)
            {
                m_origMax = R.Get<float>(h, "m_healthMaxFinal");
                if (m_origMax > 0f)
                {
                    // Both max and current health become the old max times AscendHealth, so a max
                    // of 10 refills to 10 × AscendHealth.
                    R.Set(h, "m_healthMaxFinal", m_origMax * GhostSlots.AscendHealth);
                    R.Set(h, "m_healthCurrent", m_origMax * GhostSlots.AscendHealth);
                }
            }
            m_spr = GetComponent<exSprite>();
            bool skinned = false;
            try { skinned = SilverVariants.Apply(gameObject); }
            catch (Exception e) { Plugin.Log.LogError("Silver variant: " + e); }
            // The silver tint is used only when no variant skin was applied.
            if (m_spr != null && !skinned) m_spr.color = GhostSlots.SilverTint;
            ModInd.Set(gameObject, GhostSlots.AscendAura, true, 0f);
            m_on = true;
        }

        public bool On { get { return m_on; } }

        /// <summary>
        /// Called by the health patch with the new unmultiplied max, so OnDisable restores the
        /// latest base value.
        /// </summary>
        internal void Recomputed(float raw)
        {
            if (raw > 0f) m_origMax = raw;
        }

        // the size is applied last in the frame, after any other scale changes
        private void LateUpdate()
        {
            if (!m_on || Mathf.Approximately(AscendSize, 1f)) return;
            Vector3 s = transform.localScale;
            float want = m_baseX * AscendSize;
            if (Mathf.Abs(Mathf.Abs(s.x) - want) > 1e-3f || Mathf.Abs(s.y - m_baseY * AscendSize) > 1e-3f)
                transform.localScale = new Vector3(s.x < 0f ? -want : want, m_baseY * AscendSize, s.z);
        }

        private void OnDisable()
        {
            // Clearing m_on first makes any later disable a no-op. Current health is not reduced,
            // only the max is restored.
            if (!m_on) return;
            m_on = false;
            try
            {
                if (!Mathf.Approximately(AscendSize, 1f))
                {
                    Vector3 s = transform.localScale;
                    transform.localScale = new Vector3(s.x < 0f ? -m_baseX : m_baseX, m_baseY, s.z);
                }
                Health h = GetComponent<Health>();
                if (h != null && m_origMax > 0f) R.Set(h, "m_healthMaxFinal", m_origMax);
                if (m_spr != null) m_spr.color = Color.white;
                SilverVariants.Restore(gameObject);
                ModInd.Set(gameObject, GhostSlots.AscendAura, false, 0f);
            }
            catch { }
            // The component removes itself, so a reused monster starts without the ascended state.
            Destroy(this);
        }
    }

    // A monster kept by the gold ghost: tinted and marked, it uses its special ability on its own and
    // refunds ectoplasm to its owner when it falls. Everything is undone when the mark is removed.
    public class ThrallMark : MonoBehaviour
    {
        /// <summary>
        /// A snapshot of the AI references on the Player and its PlayerMovement, taken before the
        /// monster was turned into a thrall. Apply writes them back.
        /// </summary>
        public class Undo
        {
            private readonly Player m_p;
            private readonly PlayerMovement m_mv;
            private readonly PlayerAI m_pAI;
            private readonly PlayerAI m_mvAI;
            private readonly bool m_mvIsAI;

            public Undo(Player p)
            {
                m_p = p;
                m_pAI = R.Get<PlayerAI>(p, "m_playerAI");
                m_mv = p.GetComponent<PlayerMovement>();
                if (m_mv != null)
                {
                    m_mvAI = R.Get<PlayerAI>(m_mv, "m_playerAI");
                    m_mvIsAI = R.Get<bool>(m_mv, "m_ai");
                }
            }

            public void Apply()
            {
                if (m_p != null) R.Set(m_p, "m_playerAI", m_pAI);
                if (m_mv != null)
                {
                    R.Set(m_mv, "m_playerAI", m_mvAI);
                    R.Set(m_mv, "m_ai", m_mvIsAI);
                }
            }
        }

        private PlayerData m_owner;
        private PlayerAI m_addedAI;
        private float m_origMax;
        private PropFodder m_fodder;
        private Health m_health;
        private exSprite m_spr;
        private bool m_done;
        private Undo m_undo;
        private float m_specialTimer;
        private Player m_player;

        // The thrall is alive and still bound.
        public bool Live { get { return !m_done && this != null && gameObject.activeInHierarchy && m_health != null && m_health.IsAlive(); } }

        internal void Recomputed(float raw)
        {
            if (raw > 0f) m_origMax = raw;
        }

        /// <summary>
        /// The thrall's max health stays adjusted until m_done is set, either by death or by
        /// removal of the mark.
        /// </summary>
        internal bool Halved { get { return !m_done; } }

        /// <summary>
        /// origMax is the caller's unadjusted max, which OnDisable restores.
        /// </summary>
        public void Init(PlayerData owner, PlayerAI addedAI, PropFodder fodder, float origMax, Undo undo)
        {
            m_owner = owner;
            m_addedAI = addedAI;
            m_fodder = fodder;
            m_origMax = origMax;
            m_undo = undo;
            m_health = GetComponent<Health>();
            m_spr = GetComponent<exSprite>();
            if (m_spr != null) m_spr.color = GhostSlots.GoldTint;
            ModInd.Set(gameObject, GhostSlots.Mark, true, 0f);
            ModInd.Set(gameObject, GhostSlots.Sigil, true, 0f);
        }

        private void Update()
        {
            if (m_done) return;
            // Death is handled once: m_done stops further updates, the marks are removed and the
            // burst runs.
            if (m_health == null || !m_health.IsAlive())
            {
                m_done = true;
                ModInd.Set(gameObject, GhostSlots.Mark, false, 0f);
                ModInd.Set(gameObject, GhostSlots.Sigil, false, 0f);
                Burst();
                return;
            }
            DriveSpecial();
        }

        // lets the thrall use its special ability
        private void DriveSpecial()
        {
            if (m_player == null) m_player = GetComponent<Player>();
            // The timer is passed by ref so it carries over between frames.
            AiSpecial.Drive(m_player, ref m_specialTimer);
        }

        private void Burst()
        {
            if (GhostSlots.ThrallBurst != null) SystemPool.Spawn(GhostSlots.ThrallBurst, transform.position);
            PlayerData p = m_owner;
            // No refund once the owner is inactive or has become a hero again.
            if (p == null || !p.IsActive || p.IsHero) return; // no refund once the owner is a hero again
            GameObject go = p.GameObject;
            if (go != null && go.GetComponent<Ghost>() != null)
            {
                // two ectoplasm pickups for the owner's ghost
                for (int i = 0; i < 2; i++)
                    go.SendMessage("MsgCollectEctoplasm", new MsgParams { m_float = 1f },
                        SendMessageOptions.DontRequireReceiver);
            }
            else p.OnEctoplasmCollected(GhostSlots.ThrallBurstEcto);
        }

        /// <summary>
        /// The saved AI references are written back before the added AI is destroyed, then max
        /// health and the fodder action are restored. m_done is set and the component removed even
        /// if a step throws.
        /// </summary>
        private void OnDisable()
        {
            try
            {
                ModInd.Set(gameObject, GhostSlots.Mark, false, 0f);
                ModInd.Set(gameObject, GhostSlots.Sigil, false, 0f);
                if (m_spr != null) m_spr.color = Color.white;
                if (m_undo != null)
                {
                    m_undo.Apply();
                    m_undo = null;
                }
                if (m_addedAI != null)
                {
                    Destroy(m_addedAI);
                    m_addedAI = null;
                }
                if (m_health != null && m_origMax > 0f) R.Set(m_health, "m_healthMaxFinal", m_origMax);
                if (m_fodder != null) m_fodder.EnableAction();
            }
            catch { }
            m_done = true;
            Destroy(this);
        }
    }

    // Clears the slot state at the start of every run.
    [global::HarmonyLib.HarmonyPatch(typeof(SystemGame), "OnStartGame")]
    internal static class Patch_GhostSlotsNewRun
    {
        private static void Postfix()
        {
            try { GhostSlots.ResetRun(); }
            catch (Exception e) { Plugin.Log.LogWarning("Ghost slots new run: " + e.Message); }
        }
    }

    [global::HarmonyLib.HarmonyPatch(typeof(Health), "Damage", new Type[] { typeof(DamageInfo), typeof(bool) })]
    internal static class Patch_GhostSlotDamage
    {
        // Damage dealt by a live thrall is cut to 60 %.
        private static void Prefix(DamageInfo damage)
        {
            // Only positive damage with a known owner is scaled, before Health.Damage applies it.
            if (damage == null || damage.m_source == null || damage.m_amount <= 0f) return;
            GameObject dealer = damage.m_source.m_sourceOwner;
            if (dealer == null) return;
            ThrallMark tm = dealer.GetComponent<ThrallMark>();
            if (tm != null && tm.Live) damage.m_amount *= GhostSlots.ThrallDamage;
        }

        // A hit landed by an ascended silver ghost throws a spark.
        private static void Postfix(Health __instance, DamageInfo damage, bool __result)
        {
            // Only successful positive hits count. The owner falls back to the owning player, and
            // self-hits are ignored.
            if (!__result || damage == null || damage.m_source == null || damage.m_amount <= 0f) return;
            GameObject source = damage.m_source.m_sourceOwner ?? damage.m_source.m_sourceOwnerPlayer;
            if (source == null || source == __instance.gameObject) return;
            SilverAscended s = source.GetComponent<SilverAscended>();
            if (s != null && s.On && GhostSlots.AscendSpark != null)
                SystemPool.Spawn(GhostSlots.AscendSpark, (Vector2)__instance.transform.position + new Vector2(0f, 8f));
        }
    }

    // When the game resolves a max-health change, the ascended ghost's extra health and the thrall's
    // halved health are applied again on top of the new value.
    [global::HarmonyLib.HarmonyPatch(typeof(Health), "Update")]
    internal static class Patch_GhostSlotHealthKeep
    {
        /// <summary>
        /// Captured in the Prefix. A mult of 0 tells the Postfix to leave health alone.
        /// </summary>
        private struct Before
        {
            public float max, cur, mult;
            public SilverAscended asc;
            public ThrallMark tm;
        }

        private static readonly HarmonyLib.AccessTools.FieldRef<Health, ValueModifierStack> s_queued =
            HarmonyLib.AccessTools.FieldRefAccess<Health, ValueModifierStack>("m_maxHealthModifierQueued");
        private static readonly HarmonyLib.AccessTools.FieldRef<Health, float> s_max =
            HarmonyLib.AccessTools.FieldRefAccess<Health, float>("m_healthMaxFinal");
        private static readonly HarmonyLib.AccessTools.FieldRef<Health, float> s_cur =
            HarmonyLib.AccessTools.FieldRefAccess<Health, float>("m_healthCurrent");

        /// <summary>
        /// Acts only while a max-health modifier is queued. An ascended ghost takes precedence over
        /// a thrall mark.
        /// </summary>
        private static void Prefix(Health __instance, out Before __state)
        {
            __state = new Before();
            if (s_queued(__instance) == null) return; // only when a max-health change is about to be resolved
            SilverAscended asc = __instance.GetComponent<SilverAscended>();
            ThrallMark tm = __instance.GetComponent<ThrallMark>();
            if (asc != null && asc.On) { __state.mult = GhostSlots.AscendHealth; __state.asc = asc; }
            else if (tm != null && tm.Halved) { __state.mult = GhostSlots.ThrallMaxHealth; __state.tm = tm; }
            else return;
            __state.max = s_max(__instance);
            __state.cur = s_cur(__instance);
        }

        private static void Postfix(Health __instance, Before __state)
        {
            // Runs only if the Prefix captured state, the queue has since been resolved and the
            // monster is alive.
            if (__state.mult <= 0f || s_queued(__instance) != null || !__instance.IsAlive()) return;
            try
            {
                float raw = s_max(__instance);
                float target = raw * __state.mult;
                // If the new max grows past the old one, current health rises by the gain;
                // otherwise it is capped at the new max. With an old max of 20, current 12, raw 15
                // and mult 2, the target is 30 and current becomes 22. With raw 8 the target is 16
                // and current stays 12.
                float cur = __state.max > 0f && target > __state.max
                    ? __state.cur + (target - __state.max)
                    : Mathf.Min(__state.cur, target);
                s_max(__instance) = target;
                // A floor of 0.5 keeps the recompute from killing the monster.
                s_cur(__instance) = Mathf.Max(0.5f, cur);
                if (__state.asc != null) __state.asc.Recomputed(raw);
                if (__state.tm != null) __state.tm.Recomputed(raw);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Ghost slot health keep: " + e.Message); }
        }
    }

    // Lets the silver ghost change the monsters it spawns and follow up on each spawn.
    [global::HarmonyLib.HarmonyPatch(typeof(SystemLevel), "SpawnMonster",
        new Type[] { typeof(PlayerData), typeof(GameObject), typeof(Vector2), typeof(bool) })]
    internal static class Patch_SilverUpgrade
    {
        private static void Prefix(PlayerData plrData, ref GameObject monsterPrefab)
        {
            try
            {
                // Applies only to a silver player who is neither a hero nor alive. BeforeSpawn may
                // swap the prefab through the ref.
                if (plrData == null || plrData.IsHero || plrData.IsAlive || !GhostSlots.IsSilver(plrData)) return;
                GhostSlots.BeforeSpawn(plrData, ref monsterPrefab);
            }
            catch (Exception e) { Plugin.Log.LogError("Silver upgrade failed: " + e); }
        }

        private static void Postfix(PlayerData plrData, bool __result)
        {
            // Reports the spawn result to GhostSlots for any silver player, with no hero or alive
            // check.
            try { if (GhostSlots.IsSilver(plrData)) GhostSlots.AfterSpawn(plrData, __result); }
            catch (Exception e) { Plugin.Log.LogError("Silver upgrade failed: " + e); }
        }
    }

    // A silver player's monster killed outside a boss fight drops orbs.
    [global::HarmonyLib.HarmonyPatch(typeof(SystemLevel), "OnPlayerKilled")]
    internal static class Patch_SilverOrbs
    {
        private static void Prefix(Player killed)
        {
            try
            {
                // Runs before the game handles the kill. Ghost deaths and kills during a boss
                // encounter drop no orbs, and the orbs start at the dead monster's position.
                if (killed == null || ModUtil.IsGhost(killed)) return; // ghosts drop nothing
                PlayerData p = killed.GetPlayerData();
                if (p == null || p.IsHero || !GhostSlots.IsSilver(p) || SystemLevel.GetBossEncounterActive()) return;
                GhostSlots.DropOrbs(p, killed.transform.position);
            }
            catch (Exception e) { Plugin.Log.LogError("Silver orbs failed: " + e); }
        }
    }
}
