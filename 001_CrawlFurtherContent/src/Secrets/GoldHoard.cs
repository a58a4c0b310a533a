/*
 * Gives modded monsters gold-themed behaviours and tracks the status marks they put on the hero,
 * all hooked into the game's damage flow through Harmony. After Player.Awake, one GoldBrain
 * subclass is attached per recognised prefab name. Each brain reacts to its own attacks landing on
 * the hero in MsgOnAttackContact, and those hits set timed marks on a GoldMarks component that is
 * added to the hero on first use. Patch_GoldDamage's prefix rewrites damage the hero deals,
 * through tax, warden front guard, vault deposit and jewel guard in that order. It also snapshots
 * the hero's health while in debt, so the postfix can record how much health was lost.
 */
using System;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Secrets
{
    /// <summary>
    /// Shared base for the gold monsters: it caches components in Awake and provides position,
    /// hit-filter, spawning and resistance helpers. A subclass that overrides Awake must call the
    /// base, or the cached fields stay null.
    /// </summary>
    public abstract class GoldBrain : MonoBehaviour
    {
        /// <summary>
        /// Cached in Awake, and null when the GameObject lacks that component; Alive, Feet, Resist
        /// and Owner all check for that.
        /// </summary>
        protected Health m_health;
        protected Player m_player;
        protected exSprite m_sprite;
        protected virtual void Awake()
        {
            m_health = GetComponent<Health>();
            m_player = GetComponent<Player>();
            m_sprite = GetComponent<exSprite>();
        }

        /// <summary>
        /// A deactivated object counts as dead even if its health is positive, so every brain stops
        /// reacting when it is switched off.
        /// </summary>
        public bool Alive
        {
            get { return m_health != null && m_health.IsAlive() && gameObject.activeInHierarchy; }
        }

        /// <summary>
        /// Raises the pivot by the sprite's vertical offset plus 2; e.g. offset.y = -10 puts Feet 8
        /// units below the transform. Without a sprite it is the transform position.
        /// </summary>
        public Vector2 Feet
        {
            get
            {
                return (Vector2)transform.position
                     + new Vector2(0f, m_sprite != null ? m_sprite.offset.y + 2f : 0f);
            }
        }

        /// <summary>
        /// Sign of the horizontal scale, so a mirrored sprite faces -1; a scale of exactly 0 counts
        /// as +1.
        /// </summary>
        protected float Facing
        {
            get { return transform.localScale.x < 0f ? -1f : 1f; }
        }

        /// <summary>
        /// Damage source naming this monster, passed to every owned spawn and to LoseGold so
        /// effects and gold loss are attributed to it.
        /// </summary>
        public DamageSource Own()
        {
            return ModUtil.MonsterSource(gameObject);
        }

        /// <summary>
        /// Matches by name prefix on the hit's source object, so instance names with a suffix still
        /// count; any null along the chain gives false.
        /// </summary>
        protected static bool From(DamageInfo d, string prefix)
        {
            GameObject g = d != null && d.m_source != null ? d.m_source.m_source : null;
            return g != null && g.name.StartsWith(prefix);
        }

        protected static bool OnHero(DamageInfo d)
        {
            GameObject hero = ModUtil.Hero();
            return d != null && hero != null && d.m_victim == hero;
        }

        /// <summary>
        /// A null template is skipped silently; spawns are unrotated and owned by this monster.
        /// </summary>
        protected void Spawn(GameObject t, Vector2 at)
        {
            if (t != null)
                FxFactory.SpawnOwned(t, at, Own(), 0f);
        }

        /// <summary>
        /// m_base is the resistance value before any multiplier; m_mult is the active multiplier,
        /// where 1 means none is applied.
        /// </summary>
        float m_base = 1f;
        float m_mult = 1f;

        /// <summary>
        /// Base is captured only while no multiplier is active, so repeated calls scale the
        /// original value instead of compounding: base 2, Resist(4) twice leaves 8, not 32.
        /// </summary>
        protected void Resist(float mult)
        {
            if (m_health == null)
                return;
            if (m_mult == 1f)
                m_base = R.Get<float>(m_health, "m_damageResistanceFinal");
            m_mult = mult;
            R.Set(m_health, "m_damageResistanceFinal", m_base * mult);
        }

        /// <summary>
        /// Restores the base only if m_damageResistanceFinal still equals base times multiplier
        /// within 1e-3, so a change made elsewhere meanwhile is kept; the multiplier is cleared
        /// either way.
        /// </summary>
        protected void Unresist()
        {
            if (m_mult == 1f || m_health == null)
                return;
            if (Mathf.Abs(R.Get<float>(m_health, "m_damageResistanceFinal") - m_base * m_mult) < 1e-3f)
                R.Set(m_health, "m_damageResistanceFinal", m_base);
            m_mult = 1f;
        }
    }

    /// <summary>
    /// A chest monster that steals gold from the hero with its snap and, while playing dead, drops
    /// gold when struck. The feign lasts at most MaxFeign seconds under resistance ×4 and ends
    /// early when the hero comes within Range.
    /// </summary>
    public class CofferMimic : GoldBrain
    {
        public const int SpringFrame = 11;
        public const int GoldMin = 1;
        public const int GoldMax = 4;
        public const float Range = 26f;
        public const float Resistance = 4f;
        public const float MaxFeign = 3f;

        /// <summary>
        /// m_lurk allows one early spring when the hero approaches; m_feign is the remaining feign
        /// time in seconds.
        /// </summary>
        bool m_lurk;
        float m_feign;

        /// <summary>
        /// Both reset on enable and disable; disabling also restores resistance in case the mimic
        /// was switched off mid-feign.
        /// </summary>
        void OnEnable() { m_lurk = false; m_feign = 0f; }
        void OnDisable() { Unresist(); m_lurk = false; m_feign = 0f; }

        /// <summary>
        /// This monster's own PlayerData; null when there is no Player component.
        /// </summary>
        PlayerData Owner
        {
            get
            {
                return m_player != null
                    ? R.Get<PlayerData>(m_player, "m_playerData")
                    : null;
            }
        }

        /// <summary>
        /// A snap hit moves 1 to 4 gold (Random.Range's upper bound is exclusive) from the hero's
        /// data to the mimic's owner. It refuses when the owner is missing or is itself the hero.
        /// </summary>
        void MsgOnAttackContact(DamageInfo d)
        {
            if (!Alive || !OnHero(d) || !From(d, "ModGoldMimicSnap"))
                return;
            PlayerData from = Owner;
            if (from == null || from.IsHero)
                return;
            PlayerData to = SystemPlayers.GetHeroPlayerData();
            int n = Move(to, from, UnityEngine.Random.Range(GoldMin, GoldMax + 1));
            if (n <= 0)
                return;
            Spawn(GoldFx.Coins, Feet);
            FloatNumber.RollOver(gameObject, n, 4, 2f);
        }

        /// <summary>
        /// Only while feigning: each hit with a source object costs the owner 1 to 4 gold. The gold
        /// goes to the hero only when the hero's PlayerData dealt the hit; otherwise it is lost
        /// with no recipient.
        /// </summary>
        void OnDamaged(DamageInfo d)
        {
            if (m_feign <= 0f || !Alive || d == null || d.m_source == null
                || d.m_source.m_source == null)
                return;
            PlayerData to = SystemPlayers.GetHeroPlayerData();
            PlayerData atk = d.m_source.m_sourcePlayer;
            int n = Move(Owner, atk != null && atk == to ? to : null,
                         UnityEngine.Random.Range(GoldMin, GoldMax + 1));
            if (n <= 0)
                return;
            Spawn(GoldFx.Coins, Feet);
            FloatNumber.Show(n.ToString(), NumberTone.Gold, FloatNumber.OverHead(gameObject, 2f), gameObject);
        }

        /// <summary>
        /// Takes at most the whole gold the payer holds; e.g. n = 4 with 2.7 gold moves 2. The
        /// recipient is credited only after LoseGold succeeds, and the amount actually moved is
        /// returned (0 on any refusal).
        /// </summary>
        int Move(PlayerData from, PlayerData to, int n)
        {
            if (from == null || from.GameData == null)
                return 0;
            int avail = Mathf.Min(n, Mathf.FloorToInt(from.GameData.Gold));
            if (avail <= 0 || !from.LoseGold(avail, Own()))
                return 0;
            if (to != null)
                to.OnGoldCollected(avail);
            return avail;
        }

        /// <summary>
        /// Starts the feign: the lurk flag, a MaxFeign-second timer and raised resistance.
        /// </summary>
        public void GoldFeignOn()
        {
            m_lurk = true;
            m_feign = MaxFeign;
            Resist(Resistance);
        }
        /// <summary>
        /// Ends the feign, restores resistance and turns toward the hero if one exists. Update
        /// searches the play-dead clip for an event calling this method by name.
        /// </summary>
        public void GoldFeignOff()
        {
            m_lurk = false;
            m_feign = 0f;
            Unresist();
            ModMonster brain = GetComponent<ModMonster>();
            if (brain != null && ModUtil.Hero() != null)
                brain.FaceHero();
        }

        void Update()
        {
            // The timer ends the feign even if no animation event ever fires.
            if (m_feign > 0f)
            {
                m_feign -= Time.deltaTime;
                if (m_feign <= 0f)
                    GoldFeignOff();
            }
            if (!m_lurk)
                return;
            GameObject hero = ModUtil.Hero();
            if (hero == null || !Alive)
                return;
            // Compares squared distance against Range squared to avoid a square root.
            if (((Vector2)hero.transform.position - Feet).sqrMagnitude > Range * Range)
                return;
            // Lurk is cleared before the clip checks, so the hero's approach triggers at most one
            // attempt per feign, even when the current clip is not a play-dead clip.
            m_lurk = false;
            var anims = GetComponent<exSpriteAnimation>();
            exSpriteAnimState st = anims != null ? anims.GetCurrentAnimation() : null;
            if (st == null || st.clip == null)
                return;
            if (!st.clip.name.StartsWith("ModGoldMimicPlayDead"))
                return;
            foreach (var ev in st.clip.eventInfos)
            {
                if (ev.methodName == "GoldFeignOff")
                {
                    // Jumps playback to 0.002 s before the GoldFeignOff event, so the event fires
                    // on the next step and the mimic springs at once; the time is clamped at 0.
                    anims.Play(st.name, Mathf.Max(0f, ev.time - 0.002f));
                    return;
                }
            }
        }
    }

    /// <summary>
    /// A guard whose key hits shackle the hero to it. The damage patch cuts the hero's hits from
    /// its front side to 70% and shows a clank effect.
    /// </summary>
    public class WardenGuard : GoldBrain
    {
        public const float FrontMult = 0.7f;

        float m_clank;

        void MsgOnAttackContact(DamageInfo d)
        {
            if (!Alive || !OnHero(d) || !From(d, "ModGoldKey"))
                return;
            GoldMarks.On(d.m_victim).Shackle(this);
        }

        /// <summary>
        /// Front means the attacker's x offset has the same sign as Facing; e.g. facing -1 with the
        /// attacker 5 units to the left gives (-5)(-1) = 5 ≥ 0. Equal x also counts as front.
        /// </summary>
        public bool InFront(GameObject attacker)
        {
            return attacker != null
                && (attacker.transform.position.x - transform.position.x) * Facing >= 0f;
        }

        /// <summary>
        /// Throttled: at most one clank effect per 0.2 s, placed 9 units ahead on the facing side.
        /// </summary>
        public void Clanked()
        {
            if (m_clank > 0f)
                return;
            m_clank = 0.2f;
            Spawn(GoldFx.Clank, Feet + new Vector2(Facing * 9f, 0f));
        }

        void Update()
        {
            if (m_clank > 0f)
                m_clank -= Time.deltaTime;
        }
    }

    /// <summary>
    /// A ruler whose seal hits tax the hero. Each taxed hit heals it by Toll, and it shows a ripple
    /// every Every seconds while the hero is within Near.
    /// </summary>
    public class RegentCourt : GoldBrain
    {
        public const float Near = 22f;
        public const float Every = 4f;
        public const float Toll = 0.3f;

        float m_cd;

        /// <summary>
        /// The first ripple can come 1 s after enabling.
        /// </summary>
        void OnEnable() { m_cd = 1f; }

        void MsgOnAttackContact(DamageInfo d)
        {
            if (!Alive || !OnHero(d) || !From(d, "ModGoldSeal"))
                return;
            GoldMarks.On(d.m_victim).Tax(this);
        }

        /// <summary>
        /// The cooldown restarts only when a ripple spawns, so while the hero is away the check
        /// runs each frame and the ripple fires as soon as the hero comes within 22 units.
        /// </summary>
        void Update()
        {
            if (m_cd > 0f)
            {
                m_cd -= Time.deltaTime;
                return;
            }
            GameObject hero = ModUtil.Hero();
            if (hero == null || !Alive)
                return;
            Health hh = hero.GetComponent<Health>();
            if (hh == null || !hh.IsAlive())
                return;
            if (((Vector2)hero.transform.position - Feet).sqrMagnitude > Near * Near)
                return;
            m_cd = Every;
            Spawn(GoldFx.Ripple, Feet);
        }

        /// <summary>
        /// Called from GoldMarks.Taxing for each taxed hit; it heals only when below max health,
        /// but the tithe effect spawns on every call while alive.
        /// </summary>
        public void Collect()
        {
            if (!Alive)
                return;
            if (m_health.GetHealthCurrent() < m_health.GetHealthMax())
            {
                m_health.Heal(Toll);
                ModInd.Heal(gameObject);
            }
            Spawn(GoldFx.Tithe, Feet);
        }
    }

    /// <summary>
    /// A wyrm whose maul toggles gilding on the hero: a gilded hero is ungilded with a shatter
    /// effect at its position, otherwise gilded. Molten hits always gild or refresh the gild timer.
    /// </summary>
    public class WyrmGild : GoldBrain
    {
        void MsgOnAttackContact(DamageInfo d)
        {
            if (!Alive || !OnHero(d))
                return;
            GoldMarks gilds = GoldMarks.On(d.m_victim);
            if (From(d, "ModGoldWyrmMaul"))
            {
                if (gilds.Gilded)
                {
                    gilds.Ungild();
                    Spawn(GoldFx.Shatter, d.m_victim.transform.position);
                }
                else
                {
                    gilds.Gild();
                }
            }
            else if (From(d, "ModGoldMolten"))
            {
                gilds.Gild();
            }
        }
    }

    /// <summary>
    /// A vault monster that banks part of each hero hit instead of taking it, then releases the
    /// bank in GoldPayout as a damaging effect plus a fan of ingots aimed at the hero.
    /// </summary>
    public class VaultBank : GoldBrain
    {
        public const float Share = 0.25f;
        public const float MaxBank = 2.4f;
        public const float Bar = 0.8f;
        public const float BaseDamage = 0.6f;
        public const float PerBanked = 0.5f;
        public const float ChestY = 14f;

        float m_bank;
        public float Banked { get { return m_bank; } }

        void OnEnable() { m_bank = 0f; }
        void OnDisable() { ModInd.Count(gameObject, GoldFx.IndBank, 0); }

        /// <summary>
        /// Absorbs 25% of the hit up to the MaxBank cap and returns the rest; e.g. 2.0 banks 0.5
        /// and returns 1.5, while bank 2.2 takes only 0.2 and returns 1.8. When dead or full, the
        /// amount is returned unchanged.
        /// </summary>
        public float Deposit(float amount)
        {
            if (!Alive || m_bank >= MaxBank)
                return amount;
            float land = Mathf.Min(amount * Share, MaxBank - m_bank);
            m_bank += land;
            // Indicator pips are ceil(bank/0.8 - 0.01) clamped to 1..3: 0.5 gives 1, 1.6 gives 2,
            // 2.4 gives 3. The -0.01 stops an exact multiple from rounding up to the next pip.
            ModInd.Count(gameObject, GoldFx.IndBank,
                         Mathf.Clamp(Mathf.CeilToInt(m_bank / Bar - 0.01f), 1, 3));
            return amount - land;
        }

        public void GoldPayout()
        {
            if (!Alive)
                return;
            DamageSource own = Own();
            GameObject payout = GoldFx.Payout != null
                ? FxFactory.SpawnOwned(GoldFx.Payout, Feet, own, 0f)
                : null;
            DamageEffect de = payout != null ? payout.GetComponent<DamageEffect>() : null;
            if (de != null)
                R.Set(de, "m_damage", BaseDamage + m_bank * PerBanked);
            // One ingot per full 0.8 banked; the +0.01 absorbs float error so 2.4/0.8 gives 3, not
            // 2.
            int bars = Mathf.FloorToInt(m_bank / Bar + 0.01f);
            GameObject hero = ModUtil.Hero();
            Vector2 at = Feet + new Vector2(0f, ChestY);
            // Aims from 14 units above the feet at a point 6 above the hero; with no hero it fires
            // horizontally toward Facing.
            Vector2 aim = hero != null
                ? (Vector2)hero.transform.position + new Vector2(0f, 6f) - at
                : new Vector2(Facing, 0f);
            float ang = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            for (int i = 0; i < bars && GoldFx.Ingot != null; i++)
                FxFactory.SpawnOwned(GoldFx.Ingot, at, own, ang + (i - (bars - 1) * 0.5f) * ChestY);
            m_bank = 0f;
            ModInd.Count(gameObject, GoldFx.IndBank, 0);
        }
    }

    /// <summary>
    /// A monarch with up to Max gems orbiting above it. Each hero hit breaks one gem, halves the
    /// damage and fires a shard back at the hero; a missing gem regrows every Regrow seconds.
    /// </summary>
    public class SovereignJewels : GoldBrain
    {
        public const int Max = 3;
        public const float Regrow = 5f;
        public const float RX = 15f;
        public const float RY = 6f;
        public const float Height = 16f;
        public const float Spin = 140f;
        public const float HitMult = 0.5f;

        /// <summary>
        /// Live gems in spawn order; Guard consumes the last one first.
        /// </summary>
        readonly System.Collections.Generic.List<GameObject> m_gems =
            new System.Collections.Generic.List<GameObject>();

        float m_regrow;
        float m_t;
        bool m_started;
        public int Count { get { return m_gems.Count; } }

        /// <summary>
        /// m_started makes the first live Update spawn a full set; the regrow timer restarts on
        /// each enable.
        /// </summary>
        void OnEnable() { m_started = false; m_regrow = Regrow; }
        void OnDisable() { Clear(); }

        void Clear()
        {
            foreach (GameObject g in m_gems)
                if (g != null && g.activeInHierarchy)
                    SystemPool.Despawn(g);
            m_gems.Clear();
        }

        /// <summary>
        /// Does nothing at Max gems or without a prefab; a failed spawn is not recorded.
        /// </summary>
        void Add()
        {
            if (GoldFx.Jewel == null || m_gems.Count >= Max)
                return;
            GameObject g = SystemPool.Spawn(GoldFx.Jewel, Feet + new Vector2(0f, Height));
            if (g != null)
                m_gems.Add(g);
        }

        void Update()
        {
            // A dead or deactivated monarch drops its gems.
            if (!Alive)
            {
                if (m_gems.Count > 0)
                    Clear();
                return;
            }
            if (!m_started)
            {
                m_started = true;
                Clear();
                for (int i = 0; i < Max; i++)
                    Add();
            }
            // Drops entries that were destroyed or despawned elsewhere, so they count as missing
            // and regrow.
            m_gems.RemoveAll(g => g == null || !g.activeInHierarchy);
            if (m_gems.Count < Max)
            {
                // The timer runs only while below Max, and a full set leaves it where it was.
                m_regrow -= Time.deltaTime;
                if (m_regrow <= 0f)
                {
                    m_regrow = Regrow;
                    Add();
                }
            }
            m_t += Time.deltaTime * Spin;
            Vector2 c = Feet + new Vector2(0f, Height);
            for (int i = 0; i < m_gems.Count; i++)
            {
                // Gems are spaced evenly around an ellipse 15 wide and 6 high, 16 above the feet,
                // turning 140° per second; e.g. three gems sit 120° apart.
                float a = (m_t + i * 360f / Mathf.Max(1, m_gems.Count)) * Mathf.Deg2Rad;
                Vector2 p = c + new Vector2(Mathf.Cos(a) * RX, Mathf.Sin(a) * RY);
                // z is offset +0.5 on the lower half of the ellipse and -0.5 on the upper half, so
                // depth order swaps as a gem goes round.
                m_gems[i].transform.position = new Vector3(
                    p.x, p.y, transform.position.z + (Mathf.Sin(a) < 0f ? 0.5f : -0.5f));
            }
        }

        /// <summary>
        /// Called by the damage patch for each hero hit on this monster. With gems, it breaks the
        /// newest one, aims a shard at a point 6 above the hero, restarts regrowth and halves the
        /// damage, e.g. 1.0 becomes 0.5.
        /// </summary>
        public float Guard(float amount, GameObject hero)
        {
            if (!Alive || m_gems.Count == 0)
                return amount;
            GameObject g = m_gems[m_gems.Count - 1];
            m_gems.RemoveAt(m_gems.Count - 1);
            // If the gem object is gone, the break effect appears at the orbit centre instead.
            Vector2 at = g != null ? (Vector2)g.transform.position
                                   : Feet + new Vector2(0f, Height);
            if (g != null && g.activeInHierarchy)
                SystemPool.Despawn(g);
            if (GoldFx.JewelBreak != null)
                SystemPool.Spawn(GoldFx.JewelBreak, at);
            if (GoldFx.Shard != null && hero != null)
            {
                Vector2 aim = (Vector2)hero.transform.position + new Vector2(0f, 6f) - at;
                FxFactory.SpawnOwned(GoldFx.Shard, at, Own(),
                                     Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg);
            }
            m_regrow = Regrow;
            return amount * HitMult;
        }
    }

    /// <summary>
    /// A treasurer whose mark hits put the hero in debt. Any hit on it of at least Cap, with 0.001
    /// tolerance, shows a stamp effect, throttled to once per 0.3 s.
    /// </summary>
    public class TreasurerBooks : GoldBrain
    {
        public const float Cap = 1.2f;

        float m_stamp;

        void MsgOnAttackContact(DamageInfo d)
        {
            if (!Alive || !OnHero(d) || !From(d, "ModGoldMark"))
                return;
            GoldMarks.On(d.m_victim).Debt(this);
        }
        void OnDamaged(DamageInfo d)
        {
            if (d == null || m_stamp > 0f || d.m_amount < Cap - 0.001f)
                return;
            m_stamp = 0.3f;
            Spawn(GoldFx.Stamp, Feet);
        }
        void Update()
        {
            if (m_stamp > 0f)
                m_stamp -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Per-hero store of the timed marks set by the gold monsters: shackle, tax, gild and debt.
    /// Each is active while its timer is positive, and each start turns on its ModInd indicator.
    /// Timers count down in Update, and all of them end at once when the hero dies.
    /// </summary>
    public class GoldMarks : MonoBehaviour
    {
        public const float ShackleTime = 2.5f;
        public const float Leash = 45f;
        public const float Haul = 150f;
        public const float TaxTime = 4f;
        public const float TaxMult = 0.7f;
        public const float GildTime = 4f;
        public const float DebtTime = 5f;
        public const float DebtShare = 0.375f;
        public const float DebtMin = 0.05f;
        public const float DebtMax = 1.875f;

        readonly System.Collections.Generic.List<GameObject> m_links =
            new System.Collections.Generic.List<GameObject>();

        WardenGuard m_warden;
        float m_shackle;
        float m_haul;
        RegentCourt m_regent;
        float m_tax;
        float m_gild;

        TreasurerBooks m_books;
        DamageSource m_bookSrc;
        float m_debt;
        float m_owed;

        /// <summary>
        /// Gets the hero's tracker, adding one on first use; hero must not be null.
        /// </summary>
        public static GoldMarks On(GameObject hero)
        {
            return hero.GetComponent<GoldMarks>() ?? hero.AddComponent<GoldMarks>();
        }

        public bool Taxed { get { return m_tax > 0f; } }
        public bool Gilded { get { return m_gild > 0f; } }
        public bool InDebt { get { return m_debt > 0f; } }
        public bool Shackled { get { return m_shackle > 0f; } }

        /// <summary>
        /// Refreshing the shackle replaces the warden, so the latest one anchors the chain.
        /// </summary>
        public void Shackle(WardenGuard w)
        {
            m_warden = w;
            m_shackle = ShackleTime;
            ModInd.Set(gameObject, GoldFx.IndShackle, true, 0f);
        }

        public void Tax(RegentCourt r)
        {
            m_regent = r;
            m_tax = TaxTime;
            ModInd.Set(gameObject, GoldFx.IndTax, true, 0f);
        }

        public void Gild()
        {
            m_gild = GildTime;
            ModInd.Set(gameObject, GoldFx.IndGilded, true, 0f);
        }

        public void Ungild()
        {
            m_gild = 0f;
            ModInd.Set(gameObject, GoldFx.IndGilded, false, 0f);
        }

        /// <summary>
        /// Owed health resets only when no debt is running, so a fresh mark during debt extends the
        /// timer and keeps the running total. The bill is charged to the latest treasurer's source.
        /// </summary>
        public void Debt(TreasurerBooks t)
        {
            if (m_debt <= 0f)
                m_owed = 0f;
            m_books = t;
            m_bookSrc = t.Own();
            m_debt = DebtTime;
            ModInd.Set(gameObject, GoldFx.IndDebt, true, 0f);
        }

        /// <summary>
        /// Fed by Patch_GoldDamage's postfix with the health the hero lost to a non-hero hit.
        /// </summary>
        public void Owe(float lost)
        {
            if (m_debt > 0f && lost > 0f)
                m_owed += lost;
        }

        /// <summary>
        /// Each taxed hit heals a live regent and passes on 70%, e.g. 1.0 becomes 0.7; if the
        /// regent is gone, the cut still applies.
        /// </summary>
        public float Taxing(float amount)
        {
            if (m_tax <= 0f)
                return amount;
            if (m_regent != null && m_regent.Alive)
                m_regent.Collect();
            return amount * TaxMult;
        }

        void OnDisable()
        {
            EndShackle();
            m_tax = m_gild = m_debt = 0f;
        }

        /// <summary>
        /// Despawns every live chain link and turns the shackle indicator off.
        /// </summary>
        void EndShackle()
        {
            m_shackle = 0f;
            m_warden = null;
            foreach (GameObject g in m_links)
                if (g != null && g.activeInHierarchy)
                    SystemPool.Despawn(g);
            m_links.Clear();
            ModInd.Set(gameObject, GoldFx.IndShackle, false, 0f);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            Health hh = gameObject.GetComponent<Health>();
            bool alive = hh != null && hh.IsAlive();
            if (m_shackle > 0f)
            {
                m_shackle -= dt;
                // Ends when time runs out, the hero dies, or the warden is missing or dead.
                if (m_shackle <= 0f || !alive || m_warden == null || !m_warden.Alive)
                    EndShackle();
                else
                    Chain(dt);
            }
            if (m_tax > 0f)
            {
                m_tax -= dt;
                if (m_tax <= 0f || !alive)
                {
                    m_tax = 0f;
                    ModInd.Set(gameObject, GoldFx.IndTax, false, 0f);
                }
            }
            if (m_gild > 0f)
            {
                m_gild -= dt;
                if (m_gild <= 0f || !alive)
                    Ungild();
            }
            if (m_debt > 0f)
            {
                m_debt -= dt;
                if (m_debt <= 0f || !alive)
                {
                    m_debt = 0f;
                    ModInd.Set(gameObject, GoldFx.IndDebt, false, 0f);
                    // A bill is sent only if the debt ran out while the hero lived and at least
                    // DebtMin was owed. It deals 37.5% of the owed health capped at 1.875; e.g. 2
                    // owed gives 0.75, and 6 owed would give 2.25 but is capped.
                    if (alive && m_owed >= DebtMin && GoldFx.Interest != null
                        && m_bookSrc != null)
                    {
                        GameObject bill = FxFactory.SpawnOwned(GoldFx.Interest,
                            transform.position, m_bookSrc, 0f);
                        DamageEffect de =
                            bill != null ? bill.GetComponent<DamageEffect>() : null;
                        if (de != null)
                            R.Set(de, "m_damage", Mathf.Min(DebtMax, m_owed * DebtShare));
                    }
                    // Cleared whether or not a bill was sent.
                    m_owed = 0f;
                    m_books = null;
                    m_bookSrc = null;
                }
            }
        }

        /// <summary>
        /// Pulls the hero back toward a point 12 above the warden's feet when they are more than
        /// Leash apart, at most once per 0.1 s. It also lays out chain links between the two.
        /// </summary>
        void Chain(float dt)
        {
            Vector2 anchor = m_warden.Feet + new Vector2(0f, 12f);
            Vector2 reach = (Vector2)transform.position + new Vector2(0f, 2f) - anchor;
            float dist = reach.magnitude;
            m_haul -= dt;
            if (dist > Leash && m_haul <= 0f)
            {
                m_haul = 0.1f;
                ModUtil.Pull(gameObject, anchor, Haul);
            }
            if (GoldFx.ChainLink == null)
                return;
            const float LinkLen = 5f;
            // One link per 5 units, clamped to 1..24; e.g. 47 units needs 10 links. Spawning stops
            // early if the pool returns nothing.
            int want = Mathf.Clamp(Mathf.CeilToInt(dist / LinkLen), 1, 24);
            while (m_links.Count < want)
            {
                GameObject g = SystemPool.Spawn(GoldFx.ChainLink, anchor);
                if (g == null)
                    break;
                m_links.Add(g);
            }
            while (m_links.Count > want)
            {
                GameObject g = m_links[m_links.Count - 1];
                m_links.RemoveAt(m_links.Count - 1);
                if (g != null && g.activeInHierarchy)
                    SystemPool.Despawn(g);
            }
            float ang = Mathf.Atan2(reach.y, reach.x) * Mathf.Rad2Deg;
            // Slack is zero at or beyond the leash and grows as the hero closes in; links follow a
            // parabola that sags most at the middle. E.g. at 25 units slack is 3, so the middle
            // link hangs about 3 units low.
            float slack = Mathf.Max(0f, Leash - dist) * 0.15f;
            for (int i = 0; i < m_links.Count; i++)
            {
                if (m_links[i] == null)
                    continue;
                float f = (i + 0.5f) / m_links.Count;
                Vector2 p = anchor + reach * f
                          + new Vector2(0f, -slack * 4f * f * (1f - f));
                // Links sit 0.2 below the hero's z and are all rotated to the chain's angle.
                m_links[i].transform.position = new Vector3(p.x, p.y, transform.position.z - 0.2f);
                m_links[i].transform.rotation = Quaternion.Euler(0f, 0f, ang);
            }
        }
    }

    /// <summary>
    /// Low priority, so among prefixes this one runs later; it still checks __runOriginal and does
    /// nothing when an earlier prefix has cancelled the damage call.
    /// </summary>
    [HarmonyPatch(typeof(Health), "Damage", new[] { typeof(DamageInfo), typeof(bool) })]
    [HarmonyPriority(Priority.Low)]
    internal static class Patch_GoldDamage
    {
        static void Prefix(Health __instance, DamageInfo damage, bool hitFriendly,
                           bool __runOriginal, out float __state)
        {
            // -1 tells the postfix there is no health snapshot to compare.
            __state = -1f;
            if (!__runOriginal)
                return;
            try
            {
                // Zero damage, status damage and hits with no source are left untouched.
                if (damage == null || damage.m_source == null || damage.m_amount <= 0f
                    || damage.m_isDamageFromStatus)
                    return;
                GameObject hero = ModUtil.Hero();
                if (hero == null)
                    return;
                GameObject attacker = damage.m_source.m_sourceOwnerPlayer;
                GameObject victim = __instance.gameObject;
                // A hit on the hero is never rescaled here; only while in debt, and when a
                // non-hero dealt the hit, is the hero's current health saved for the postfix.
                if (victim == hero)
                {
                    GoldMarks vm = victim.GetComponent<GoldMarks>();
                    if (vm != null && vm.InDebt && attacker != null && attacker != hero)
                        __state = __instance.GetHealthCurrent();
                    return;
                }
                // From here on only hits by the hero on a target it can damage are changed.
                if (attacker != hero || !__instance.CanDamage(damage.m_source, hitFriendly))
                    return;
                GoldMarks hm = hero.GetComponent<GoldMarks>();
                // The reductions stack in order; e.g. 2.0 taxed is 1.4, front-guarded 0.98,
                // vault-banked 0.735, jewel-guarded 0.3675, if one victim had all of them.
                if (hm != null && hm.Taxed)
                    damage.m_amount = hm.Taxing(damage.m_amount);
                WardenGuard warden = victim.GetComponent<WardenGuard>();
                if (warden != null && warden.Alive && warden.InFront(hero))
                {
                    damage.m_amount *= WardenGuard.FrontMult;
                    warden.Clanked();
                }
                VaultBank vault = victim.GetComponent<VaultBank>();
                if (vault != null)
                    damage.m_amount = vault.Deposit(damage.m_amount);
                SovereignJewels jewels = victim.GetComponent<SovereignJewels>();
                if (jewels != null)
                    damage.m_amount = jewels.Guard(damage.m_amount, hero);
            }
            catch (Exception e)
            {
                // A failure is logged and the damage goes ahead with whatever reductions were
                // already applied.
                Plugin.Log.LogWarning("Gold damage rules: " + e.Message);
            }
        }

        static void Postfix(Health __instance, float __state)
        {
            if (__state < 0f)
                return;
            try
            {
                // Health lost across the original call is the snapshot minus current health; only
                // a positive loss adds to the debt.
                float lost = __state - __instance.GetHealthCurrent();
                GoldMarks gm = __instance.GetComponent<GoldMarks>();
                if (gm != null && lost > 0f)
                    gm.Owe(lost);
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(Player), "Awake")]
    internal static class Patch_GoldSecretAwake
    {
        /// <summary>
        /// Attaches the matching gold brain by prefab name, skipping an existing one so it is never
        /// added twice; other prefabs are left unchanged.
        /// </summary>
        static void Postfix(Player __instance)
        {
            if (__instance == null)
                return;
            GameObject go = __instance.gameObject;
            switch (ModUtil.PrefabName(go))
            {
                case "ModGoldMimic":
                    if (go.GetComponent<CofferMimic>() == null)
                        go.AddComponent<CofferMimic>();
                    break;
                case "ModGoldWarden":
                    if (go.GetComponent<WardenGuard>() == null)
                        go.AddComponent<WardenGuard>();
                    break;
                case "ModGoldRegent":
                    if (go.GetComponent<RegentCourt>() == null)
                        go.AddComponent<RegentCourt>();
                    break;
                case "ModGoldWyrm":
                    if (go.GetComponent<WyrmGild>() == null)
                        go.AddComponent<WyrmGild>();
                    break;
                case "ModGoldVault":
                    if (go.GetComponent<VaultBank>() == null)
                        go.AddComponent<VaultBank>();
                    break;
                case "ModGoldSovereign":
                    if (go.GetComponent<SovereignJewels>() == null)
                        go.AddComponent<SovereignJewels>();
                    break;
                case "ModGoldTreasurer":
                    if (go.GetComponent<TreasurerBooks>() == null)
                        go.AddComponent<TreasurerBooks>();
                    break;
            }
        }
    }
}
