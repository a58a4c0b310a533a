/*
 * Runs a hero's item effects: timed potions and a burn, a coin flip at the start of each fight, a
 * wanted marker, bandage and phoenix rescues on incoming hits, bonuses on outgoing hits and kills,
 * and pooled ferret and firefly followers. Update drives most of it each frame. When the owner is
 * not a live hero, it tears everything down once. When the PlayerGameData list changes, it strips
 * the stale modifiers. It then ticks potions, follows the door lock to start and end fights, and
 * moves the followers. Every stat change is a PlayerGameData modifier under a named source, so it
 * is undone by removing that source, and the public On* hooks read and change the same fields.
 */
using System.Collections;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Content.Weapons;
using CrawlFurther.Monsters;
using CrawlFurther.UI;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Items
{
    public class HeroPerks3 : MonoBehaviour
    {
        /// <summary>
        /// Modifier source names. Removing a source strips every modifier added under it, which is
        /// how each effect is undone without tracking the individual modifiers.
        /// </summary>
        const string CoinSrc = "moditem3coin";
        const string PotionSrc = "moditem3potion";
        const string DanceSrc = "moditem3dance";

        /// <summary>
        /// BootsSrc is a const, so using it above its declaration is fine. The tally source is left
        /// out of this list on purpose; ResetTally clears it instead.
        /// </summary>
        static readonly string[] TimedSources = new string[] { CoinSrc, PotionSrc, DanceSrc, BootsSrc };

        // Dying clears on respawn, a map change must not leak a potion into the next run.
        public static void StripTimed(PlayerGameData gd)
        {
            if (gd == null) return;
            // A null list is ignored, so callers can pass a cached list that was never set.
            foreach (string s in TimedSources) gd.RemoveModifiers(s);
        }

        const string BootsSrc = "moditem3boots";
        /// <summary>
        /// Harmony field references read and write Player's private fields by name. OnKill writes
        /// the special charge, and Update reads the state.
        /// </summary>
        static readonly AccessTools.FieldRef<Player, float> s_charge = AccessTools.FieldRefAccess<Player, float>("m_specialCharge");
        static readonly AccessTools.FieldRef<Player, Player.ePlayerState> s_state = AccessTools.FieldRefAccess<Player, Player.ePlayerState>("m_state");

        Player m_player;
        Health m_health;
        bool m_inFight;
        /// <summary>
        /// -1 means no flip this fight. 0 is heads (might and aim cooldown) and 1 is tails (run
        /// speed). Cleanup and EndFight use it to know which indicator to turn off.
        /// </summary>
        int m_coin = -1;
        bool m_bandage;
        bool m_wasSpecial;
        /// <summary>
        /// These record whether Show set each overlay row, so Show only calls ModInd when the
        /// wanted state changes.
        /// </summary>
        bool m_hatShown, m_keyShown, m_heartShown;
        int m_partyKills;
        float m_fightT;
        float m_coinAt;
        float m_pipe, m_duckCd, m_clankCd, m_danceT, m_danceStep;
        float m_scan, m_markScan;
        float m_orbit;
        float m_potionT, m_burnT, m_burnTick;
        /// <summary>
        /// This is static and keyed by player id, so tally kills are counted per seat across every
        /// instance of this component.
        /// </summary>
        static readonly Dictionary<int, int> s_tally = new Dictionary<int, int>();
        Vector3 m_lastPos;
        GameObject m_marked;
        /// <summary>
        /// The three firefly slots. Followers and Update treat a null in slot 0 as "no swarm".
        /// </summary>
        readonly GameObject[] m_flies = new GameObject[3];
        readonly float[] m_flyRest = new float[3];
        GameObject m_ferret;
        exSpriteAnimation m_ferretAnim;
        bool m_ferretRunning;
        Vector2 m_ferretAt;
        readonly List<Pickup> m_gold = new List<Pickup>();
        PlayerGameData m_gd;
        bool m_bootsOn;
        /// <summary>
        /// Cleanup sets this true, and Update sets it false once it runs as a hero. As a result, a
        /// run of non-hero frames calls Cleanup only once.
        /// </summary>
        bool m_clean = true;
        /// <summary>
        /// -1 means no owner has been seen yet; ClearTimers does nothing in that case.
        /// </summary>
        int m_pid = -1;
        Powerup m_potion;
        const string PotionTimer = "item3.potion";
        const string BurnTimer = "item3.burn";
        /// <summary>
        /// Both durations are counted in fight time only, because TickPotions advances nothing
        /// while the doors are open.
        /// </summary>
        public const float PotionTime = 15f;
        public const float BurnTime = 3f;

        void Awake()
        {
            m_player = GetComponent<Player>();
            m_health = GetComponent<Health>();
        }

        void OnEnable()
        {
            ResetState();
            // Seeding the last position keeps the first frame's movement check from reading a jump
            // from a stale position.
            m_lastPos = transform.position;
        }

        void OnDisable()
        {
            Cleanup();
            // The overlay flags are reset here and not in Cleanup. This lets Show set the rows
            // again after the component is re-enabled.
            m_hatShown = m_keyShown = m_heartShown = false;
        }

        void ResetState()
        {
            m_inFight = false;
            m_coin = -1;
            m_coinAt = 0f;
            m_bandage = false;
            m_marked = null;
            m_potionT = 0f;
            m_burnT = 0f;
            m_danceT = 0f;
            m_fightT = 0f;
        }

        // Strips this brain's modifiers and teardown all at once.
        public void Cleanup()
        {
            // The live GameData is preferred. The list cached by the last Update is the fallback
            // once the player data is gone.
            PlayerGameData gd = Data != null && Data.GameData != null ? Data.GameData : m_gd;
            StripTimed(gd);
            // When the live list differs from the cached one, both are stripped so neither keeps
            // potion, coin, dance or boots modifiers.
            if (m_gd != null && Data != null && Data.GameData != m_gd) StripTimed(m_gd);
            // The coin and dance indicators are turned off by the same m_coin and m_danceT values
            // that turned them on, so this must run before ResetState clears those values.
            if (m_coin == 0) ModInd.Might(gameObject, false);
            if (m_coin == 1) ModInd.Haste(gameObject, false);
            if (m_danceT > 0f) ModInd.Haste(gameObject, false);
            ModInd.Set(gameObject, ItemPack3.IndSluggish, false);
            ModInd.Set(gameObject, ItemPack3.IndShaky, false);
            ModInd.Set(gameObject, ItemPack3.IndBurn, false);
            ModInd.Set(gameObject, ItemPack3.IndBandage, false);
            // Unmark removes the wanted marker from the target, and Followers(false, false)
            // despawns the ferret and the fireflies.
            Unmark();
            Followers(false, false);
            ClearTimers();
            ResetState();
            // With this false, the next hero Update sees a mismatch and adds the boots modifier
            // again if the item is still held.
            m_bootsOn = false;
            m_clean = true;
        }

        PlayerData Data
        {
            get { return m_player != null ? m_player.GetPlayerData() : null; }
        }

        PlayerGameData GD
        {
            get
            {
                PlayerData data = Data;
                // This falls back to the cached list, so teardown still reaches the modifiers
                // after the player data has dropped its GameData.
                return data != null && data.GameData != null ? data.GameData : m_gd;
            }
        }

        bool Has(Powerup pu)
        {
            return HeroPerks.Has(Data, pu);
        }

        bool IsHero
        {
            get
            {
                PlayerData data = Data;
                // A hero counts only while its Health component exists and reports alive.
                return data != null && data.IsHero && m_health != null && m_health.IsAlive();
            }
        }

        public void Refresh()
        {
            // Zeroing the scan timer makes the ferret rescan gold on its next frame instead of
            // waiting up to 0.3 seconds.
            m_scan = 0f;
        }

        static void Pop(GameObject fx, Vector2 at) { ItemArt.Pop(fx, at, null); }

        public void OnCollect(Powerup pu)
        {
            Vector2 at = transform.position;
            // q indexes ItemPack3.Quaff. A powerup outside these eight keeps -1 and plays no quaff
            // effect.
            int q = -1;
            if (pu == ItemPack3.TrollMarrow) q = 0;
            else if (pu == ItemPack3.WyrmBlood) q = 1;
            else if (pu == ItemPack3.HaresDew) q = 2;
            else if (pu == ItemPack3.BerserkerGrog) q = 3;
            else if (pu == ItemPack3.Stoneskin) q = 4;
            else if (pu == ItemPack3.Quicksilver) q = 5;
            else if (pu == ItemPack3.ChaosBrew) q = 6;
            else if (pu == ItemPack3.GildedHeart) q = 7;
            // The quaff effect plays before the GameData check, so it shows even if the stat
            // change below is skipped.
            if (q >= 0) Pop(ItemPack3.Quaff[q], at);
            PlayerGameData gd = Data != null ? Data.GameData : null;
            if (gd == null) return;
            if (pu == ItemPack3.TrollMarrow)
            {
                // Replaces, never stacks.
                EndPotion();
                // TrollMarrow adds a 0.8 multiplier on div_hero_runspeed under PotionSrc, and the
                // sluggish indicator goes with it.
                gd.AddBaseModifier(PotionSrc, new PlayerModifier { m_modify = PlayerModifier.eType.div_hero_runspeed, m_type = ValueModifier.eModifierType.Multiplier, m_value = 0.8f });
                m_potionT = PotionTime;
                m_potion = pu;
                ModInd.Set(gameObject, ItemPack3.IndSluggish, true);
            }
            else if (pu == ItemPack3.HaresDew)
            {
                // EndPotion runs first, so HaresDew replaces a running TrollMarrow, and an active
                // burn ends too.
                EndPotion();
                gd.AddBaseModifier(PotionSrc, new PlayerModifier { m_modify = PlayerModifier.eType.mult_might, m_type = ValueModifier.eModifierType.Multiplier, m_value = 0.8f });
                gd.AddBaseModifier(PotionSrc, new PlayerModifier { m_modify = PlayerModifier.eType.div_aim_CoolDown, m_type = ValueModifier.eModifierType.Multiplier, m_value = 0.8f });
                m_potionT = PotionTime;
                m_potion = pu;
                ModInd.Set(gameObject, ItemPack3.IndShaky, true);
            }
            else if (pu == ItemPack3.WyrmBlood)
            {
                // WyrmBlood does not call EndPotion, so a burn runs alongside a potion. Collecting
                // it again restarts the three seconds, and the first tick lands after one second
                // of fight time.
                m_burnT = BurnTime;
                m_burnTick = 1f;
                ModInd.Set(gameObject, ItemPack3.IndBurn, true);
            }
            else if (pu == ItemPack3.ChaosBrew)
            {
                // up is 0 to 2. Adding 1 or 2 modulo 3 means down is always a different stat. For
                // example, up=2 with an offset of 2 gives down=(2+2)%3=1.
                int up = UnityEngine.Random.Range(0, 3);
                int down = (up + UnityEngine.Random.Range(1, 3)) % 3;
                gd.IncrementHeroStat((eHeroStatTypes)up, 2);
                gd.IncrementHeroStat((eHeroStatTypes)down, -1);
                // This maps the six ordered pairs to 0 to 5. Pairs run (0,1)=0, (0,2)=1, (1,0)=2,
                // (1,2)=3, (2,0)=4 and (2,1)=5. For example, up=2 and down=1 gives 2*2+1=5.
                int r = up * 2 + (down > up ? down - 1 : down);
                // The roll effect waits 0.35 seconds and reads the hero's position when it plays,
                // not when the brew was collected.
                StartCoroutine(Later(0.35f, delegate() { Pop(ItemPack3.ChaosRolls[r], transform.position); }));
            }
            // Every collect forces an immediate gold rescan for the ferret.
            Refresh();
        }

        IEnumerator Later(float s, System.Action a)
        {
            yield return new WaitForSeconds(s);
            if (a != null) a();
        }

        void EndPotion()
        {
            // GD is used so the potion can still be stripped after the live player data is gone.
            PlayerGameData gd = GD;
            if (gd != null) gd.RemoveModifiers(PotionSrc);
            m_potionT = 0f;
            m_potion = null;
            ModInd.Set(gameObject, ItemPack3.IndSluggish, false);
            ModInd.Set(gameObject, ItemPack3.IndShaky, false);
            // Ending a potion also puts out a burn. This is why a new TrollMarrow or HaresDew
            // cancels WyrmBlood.
            if (m_burnT > 0f)
            {
                m_burnT = 0f;
                ModInd.Set(gameObject, ItemPack3.IndBurn, false);
            }
            ClearTimers();
        }

        // Dies with the hero, a dropped one must not linger on the portrait.
        void ClearTimers()
        {
            if (m_pid < 0) return;
            HudTimers.Clear(m_pid, PotionTimer);
            HudTimers.Clear(m_pid, BurnTimer);
        }

        // Fight time only: drinks pause while the doors are open.
        void TickPotions(float dt)
        {
            // Outside a fight the timers do not move. The HUD is still updated with the paused
            // flag set to !m_inFight.
            float w = m_inFight ? dt : 0f;
            if (m_potionT > 0f)
            {
                m_potionT -= w;
                if (m_potionT <= 0f) EndPotion();
                else HudTimers.Set(m_pid, PotionTimer, m_potionT, Icon(m_potion), !m_inFight);
            }
            if (m_burnT > 0f)
            {
                m_burnT -= w;
                m_burnTick -= w;
                // Floors at half a heart: the fire singes, it never drops a hero.
                if (m_burnTick <= 0f)
                {
                    m_burnTick = 1f;
                    float hp = m_health.GetHealthCurrent();
                    // For example, starting at 1.0 the ticks leave 0.85, then 0.70, then 0.55. At
                    // 0.55 the hp > 0.65 test fails, and a tick from 0.66 takes min(0.15, 0.16)
                    // and leaves 0.51.
                    if (hp > 0.65f) m_health.DamageNoSource(Mathf.Min(0.15f, hp - 0.5f));
                }
                if (m_burnT <= 0f)
                {
                    ModInd.Set(gameObject, ItemPack3.IndBurn, false);
                    HudTimers.Clear(m_pid, BurnTimer);
                }
                else HudTimers.Set(m_pid, BurnTimer, m_burnT, Icon(ItemPack3.WyrmBlood), !m_inFight);
            }
        }

        // Bitmap icons off the pack-3 atlas, baked with the trinkets so the names line up.
        static SpriteSheet Icon(Powerup pu)
        {
            // Any other powerup gets a null icon.
            string n = pu == ItemPack3.TrollMarrow ? "IconTrollMarrow" : pu == ItemPack3.HaresDew ? "IconHaresDew" : pu == ItemPack3.WyrmBlood ? "IconWyrmBlood" : null;
            return n == null ? null : SpriteSheets.Get(n);
        }

        void Update()
        {
            PlayerData data = Data;
            if (data == null || !data.IsHero || m_health == null || !m_health.IsAlive())
            {
                // A dead, missing or non-hero owner triggers one teardown and then nothing until
                // it is a live hero again.
                if (!m_clean) Cleanup();
                return;
            }
            // Respawn keeps the component but installs a fresh save list, which
            // takes every one of these edits with it. The list is the only
            // trustworthy change signal; gametime resets, so it was not one.
            if (m_gd != null && data.GameData != m_gd) { StripTimed(m_gd); Cleanup(); }
            // The list is cached every hero frame, so teardown can still reach it after the player
            // data changes.
            m_gd = data.GameData;
            // One brain serves all four seats, so the timers belong to whoever holds it.
            if (m_pid != data.Id) { ClearTimers(); m_pid = data.Id; }
            // The clean flag is cleared only once the component is live, so the next non-hero
            // frame tears down.
            m_clean = false;
            float dt = Time.deltaTime;
            Vector2 me = transform.position;
            // The game's own determination for "the part is moving", 0.04 sqr magnitude.
            bool stepped = (transform.position - m_lastPos).sqrMagnitude > 0.04f;
            m_lastPos = transform.position;
            // Potions tick before the door check, so this frame's drain uses the previous frame's
            // fight state.
            TickPotions(dt);
            bool boots = Has(ItemPack3.IronBoots);
            // The boots modifier changes only when ownership changes. It is removed before it is
            // added so it never stacks, and it sets a multiplier of 0 on div_walkspeed.
            if (boots != m_bootsOn)
            {
                m_bootsOn = boots;
                data.GameData.RemoveModifiers(BootsSrc);
                if (boots) data.GameData.AddBaseModifier(BootsSrc, new PlayerModifier { m_modify = PlayerModifier.eType.div_walkspeed, m_type = ValueModifier.eModifierType.Multiplier, m_value = 0f });
            }
            // Status rows follow the component, and dying clears them.
            Show(ref m_hatShown, ItemPack3.IndHat, Has(ItemPack3.PartyHat));
            Show(ref m_keyShown, ItemPack3.IndKey, Has(ItemPack3.SkeletonKey));
            Show(ref m_heartShown, ItemPack3.IndHeart, Has(ItemPack3.GildedHeart));

            // The doors being locked is the only fight signal. Each edge runs StartFight or
            // EndFight exactly once.
            bool fight = ModUtil.DoorsLocked();
            if (fight && !m_inFight) StartFight();
            else if (!fight && m_inFight) EndFight();
            if (m_inFight)
            {
                m_fightT += dt;
                // m_coinAt is 0 when no coin was held at fight start, so no flip happens. Once
                // flipped, m_coin is 0 or 1 and the test fails for the rest of the fight.
                if (m_coin < 0 && m_coinAt > 0f && m_fightT >= m_coinAt) FlipCoin();
                // The marker is only sought while in a fight and while the poster is held.
                if (Has(ItemPack3.WantedPoster)) Mark(dt);
            }

            // The special move's rising edge.
            bool special = s_state(m_player) == Player.ePlayerState.SpecialMove;
            // Starting a new special move while dancing restarts the two seconds. The remove
            // before the add keeps the 1.25 run speed multiplier from stacking.
            if (special && !m_wasSpecial && Has(ItemPack3.DancingShoes))
            {
                PlayerGameData gd = data.GameData;
                gd.RemoveModifiers(DanceSrc);
                gd.AddBaseModifier(DanceSrc, new PlayerModifier { m_modify = PlayerModifier.eType.div_hero_runspeed, m_type = ValueModifier.eModifierType.Multiplier, m_value = 1.25f });
                m_danceT = 2f;
                m_danceStep = 0f;
                ModInd.Haste(gameObject, true, 2f);
            }
            m_wasSpecial = special;
            if (m_danceT > 0f)
            {
                m_danceT -= dt;
                m_danceStep -= dt;
                // Footstep effects play at most every 0.16 seconds, and only on frames where the
                // hero moved.
                if (stepped && m_danceStep <= 0f) { m_danceStep = 0.16f; Pop(ItemPack3.DanceStep, me); }
                // Only the run speed modifier is removed here. The haste indicator was given its
                // own two second length.
                if (m_danceT <= 0f) data.GameData.RemoveModifiers(DanceSrc);
            }

            // Bubble Pipe: the arc follows the move, two and a half seconds of moving apart.
            if (Has(ItemPack3.BubblePipe) && stepped)
            {
                // The pipe timer only grows on moving frames, so a bubble comes after 2.5 seconds
                // of actual movement.
                m_pipe += dt;
                if (m_pipe >= 2.5f && ItemPack3.Bubble != null)
                {
                    m_pipe = 0f;
                    // By default the bubble fires along the hero's facing. A speed above 2
                    // (squared above 4) overrides that with the velocity's angle.
                    float bangle = transform.lossyScale.x < 0f ? 180f : 0f;
                    Rigidbody rb = m_player.GetComponent<Rigidbody>();
                    if (rb != null && rb.velocity.sqrMagnitude > 4f)
                        bangle = Mathf.Atan2(rb.velocity.y, rb.velocity.x) * Mathf.Rad2Deg;
                    // bsign puts the spawn point 5 units to the side the bubble is heading and 9
                    // units up.
                    float bsign = Mathf.Cos(bangle * Mathf.Deg2Rad) < 0f ? -1f : 1f;
                    FxFactory.SpawnOwned(ItemPack3.Bubble, me + new Vector2(5f * bsign, 9f), ModUtil.HeroSource(), bangle);
                }
            }

            // Both cooldowns count down in real time, whether or not a fight is on.
            if (m_duckCd > 0f) m_duckCd -= dt;
            if (m_clankCd > 0f) m_clankCd -= dt;

            // Followers is called every frame with the items currently held, so dropping an item
            // despawns its follower on the next frame.
            Followers(Has(ItemPack3.PetFerret), Has(ItemPack3.FireflyJar));
            if (m_ferret != null) Ferret(dt, me);
            if (m_flies[0] != null) Fireflies(dt, me);
        }

        // Overlay rows track the component, and a teardown removes its own.
        void Show(ref bool shown, StatusOverlayDef d, bool want)
        {
            // A missing overlay definition is skipped.
            if (d == null) return;
            if (want)
            {
                StatusOverlays o = GetComponent<StatusOverlays>();
                // If the overlay component no longer reports the row, shown is ignored and the row
                // is set again.
                if (shown && o != null && o.Showing(d)) return;
                shown = true;
                ModInd.Set(gameObject, d, true);
            }
            else if (shown)
            {
                shown = false;
                ModInd.Set(gameObject, d, false);
            }
        }

        // One coin a fight, flipped shortly after the doors lock.
        void StartFight()
        {
            m_inFight = true;
            m_fightT = 0f;
            // The coin, marker and fight clock reset per fight. The first marker scan waits one
            // second.
            m_coin = -1;
            m_marked = null;
            m_markScan = 1f;
            // The coin flips 0.6 seconds of fight time after the doors lock. Zero means no flip
            // this fight.
            m_coinAt = Has(ItemPack3.GamblersCoin) ? 0.6f : 0f;
            // The bandage is armed only if the item is held at fight start. Picking it up mid
            // fight does nothing until the next fight.
            m_bandage = Has(ItemPack3.Bandage);
            if (m_bandage) ModInd.Set(gameObject, ItemPack3.IndBandage, true);
            // One heal as the fight starts.
            if (Has(ItemPack3.GildedHeart) && m_health != null)
            {
                // The heart heals 0.5 once at each fight start, not over time.
                m_health.Heal(0.5f);
                Pop(ItemPack3.HeartGlow, transform.position);
                ModInd.Heal(gameObject);
            }
        }

        void EndFight()
        {
            m_inFight = false;
            PlayerGameData gd = GD;
            // Coin modifiers only last for the fight they were flipped in.
            if (gd != null) gd.RemoveModifiers(CoinSrc);
            if (m_coin == 0) ModInd.Might(gameObject, false);
            if (m_coin == 1) ModInd.Haste(gameObject, false);
            m_coin = -1;
            // An unused bandage is dropped at fight end and is not carried to the next fight.
            if (m_bandage) ModInd.Set(gameObject, ItemPack3.IndBandage, false);
            m_bandage = false;
            Unmark();
        }

        void FlipCoin()
        {
            PlayerGameData gd = Data != null ? Data.GameData : null;
            if (gd == null) return;
            gd.RemoveModifiers(CoinSrc);
            // A value below 0.5 gives heads (0) and anything else gives tails (1), roughly even
            // odds.
            m_coin = UnityEngine.Random.value < 0.5f ? 0 : 1;
            Pop(m_coin == 0 ? ItemPack3.CoinHeads : ItemPack3.CoinTails, transform.position);
            if (m_coin == 0)
            {
                // Heads adds a 1.2 multiplier to both mult_might and div_aim_CoolDown under
                // CoinSrc. EndFight strips them together.
                gd.AddBaseModifier(CoinSrc, new PlayerModifier { m_modify = PlayerModifier.eType.mult_might, m_type = ValueModifier.eModifierType.Multiplier, m_value = 1.2f });
                gd.AddBaseModifier(CoinSrc, new PlayerModifier { m_modify = PlayerModifier.eType.div_aim_CoolDown, m_type = ValueModifier.eModifierType.Multiplier, m_value = 1.2f });
                ModInd.Might(gameObject, true);
            }
            else
            {
                gd.AddBaseModifier(CoinSrc, new PlayerModifier { m_modify = PlayerModifier.eType.div_hero_runspeed, m_type = ValueModifier.eModifierType.Multiplier, m_value = 1.2f });
                ModInd.Haste(gameObject, true);
            }
        }

        // The toughest live monster in range takes a wanted marker overhead.
        void Mark(float dt)
        {
            if (m_marked != null)
            {
                // The current target is kept while it stays active and alive. Otherwise it is
                // unmarked and a rescan is due one second later.
                Health mh = m_marked.GetComponent<Health>();
                if (m_marked.activeInHierarchy && mh != null && mh.IsAlive()) return;
                Unmark();
                m_markScan = 1f;
            }
            m_markScan -= dt;
            if (m_markScan > 0f) return;
            // After the first scan, a new one runs every 0.5 seconds until a target is found.
            m_markScan = 0.5f;
            GameObject best = null;
            float bestHp = 0f;
            GameObject self = gameObject;
            foreach (Player candidate in FindObjectsOfType<Player>())
            {
                // The isAlive flag is latch-set only, a corpse reads live.
                if (!ItemFixes.LiveMonster(candidate, self)) continue;
                // Only monsters within 320 units count. The comparison uses squared distance, so
                // 320 is squared.
                if (((Vector2)candidate.transform.position - (Vector2)transform.position).sqrMagnitude > 320f * 320f) continue;
                Health h = candidate.GetComponent<Health>();
                float max = h != null ? h.GetHealthMax() : 0f;
                // The monster with the highest max health wins, and the first one wins a tie. A
                // monster with no Health or zero max never beats the starting 0.
                if (max <= bestHp) continue;
                bestHp = max;
                best = candidate.gameObject;
            }
            if (best == null) return;
            m_marked = best;
            ModInd.Set(best, ItemPack3.IndWanted, true);
        }

        void Unmark()
        {
            if (m_marked != null) ModInd.Set(m_marked, ItemPack3.IndWanted, false);
            m_marked = null;
        }

        public bool OnIncoming(Health h, DamageInfo damage, float predicted)
        {
            // Only direct player hits, never the fire that bought the rescue.
            bool direct = !damage.m_isDamageFromStatus;
            GameObject dealer = damage.m_source != null ? damage.m_source.m_sourceOwnerPlayer : null;
            // A raised guard takes the blow before any defensive trinket
            // does, so Bandage and Phoenix Feather are not spent on an absorbed hit.
            if (direct && dealer != null)
            {
                WeaponRuntime wr = GetComponent<WeaponRuntime>();
                // A raised guard returns true at once. The phoenix check below is also skipped for
                // that hit.
                if (wr != null && wr.GuardUp) return true;
            }
            if (direct && dealer != null)
            {
                // The bandage is spent only inside a fight, and only on the first direct hit.
                if (m_bandage && m_inFight)
                {
                    m_bandage = false;
                    // Halved in the damage as well as the prediction.
                    damage.m_amount *= 0.5f;
                    predicted *= 0.5f;
                    ModInd.Set(gameObject, ItemPack3.IndBandage, false);
                    Pop(ItemPack3.BandageAbsorb, transform.position);
                }
                if (Has(ItemPack3.RubberDuck) && m_duckCd <= 0f && ItemPack3.DuckSquawk != null)
                {
                    // The duck squawks at most once every 3 seconds, and the boots clank at most
                    // once every half second.
                    m_duckCd = 3f;
                    FxFactory.SpawnOwned(ItemPack3.DuckSquawk, transform.position, ModUtil.HeroSource());
                }
                if (Has(ItemPack3.IronBoots) && m_clankCd <= 0f)
                {
                    m_clankCd = 0.5f;
                    Pop(ItemPack3.BootsClank, transform.position);
                }
            }
            // The feather fires when the predicted damage would bring health to zero, within a
            // 0.001 margin. This check is not gated on direct hits, so status damage can use it
            // too.
            if (Has(ItemPack3.PhoenixFeather) && predicted >= h.GetHealthCurrent() - 0.001f)
            {
                PlayerData data = Data;
                // The feather is removed from the inventory, so it saves the hero once per
                // feather.
                if (data != null) data.GameData.RemovePowerupPrefab(ItemPack3.PhoenixFeather);
                if (h.GetHealthCurrent() > 0.5f) h.ChangeHealth(0.5f);
                h.StartInvincibility("moditem3phoenix", 1.5f);
                Pop(ItemPack3.PhoenixBurst, transform.position);
                ModInd.Heal(gameObject);
                // This is the only path that returns false. Every other path returns true.
                return false;
            }
            return true;
        }

        // Whetstone: one-time fifty percent on the first hit on each foe.
        public float OnOutgoing(GameObject victim, float amount)
        {
            if (victim == null) return amount;
            // The WhetMark component marks a victim as already sharpened, so each victim object
            // gets the bonus only once. Only objects with a Player component qualify.
            if (Has(ItemPack3.Whetstone) && victim.GetComponent<WhetMark>() == null && victim.GetComponent<Player>() != null)
            {
                victim.AddComponent<WhetMark>();
                amount *= 1.5f;
                Pop(ItemPack3.WhetSpark, ItemFixes.AimPoint(victim));
            }
            // The bonuses multiply together. For example, a first hit of 10 on the marked target
            // with both items gives 10*1.5*1.4=21.
            if (m_marked != null && victim == m_marked && Has(ItemPack3.WantedPoster)) amount *= 1.4f;
            return amount;
        }

        // Called with the health just granted, the fork adds half of it again.
        public void OnHealthPickup(float healed)
        {
            // For example, a pickup that healed 1.0 adds another 0.5. Zero or negative healing
            // adds nothing.
            if (!Has(ItemPack3.GluttonsFork) || m_health == null || healed <= 0f) return;
            m_health.Heal(healed * 0.5f);
            Pop(ItemPack3.ForkHeal, transform.position);
        }

        public static void ResetTally(PlayerData pd)
        {
            if (pd == null) return;
            // The count goes back to zero and the special modifiers under the tally's name are
            // removed.
            s_tally[pd.Id] = 0;
            if (ItemPack3.TallyStick != null) pd.GameData.RemoveModifiers(ItemPack3.TallyStick.name);
        }

        public void OnKill(PlayerData victim)
        {
            PlayerData data = Data;
            if (data == null) return;
            // Kill effects play at the victim's aim point, or at the hero when the victim has no
            // object.
            Vector2 at = victim != null && victim.GameObject != null ? ItemFixes.AimPoint(victim.GameObject) : (Vector2)transform.position;
            if (Has(ItemPack3.PartyHat))
            {
                Pop(ItemPack3.Confetti, at);
                // This count never resets in ResetState, so every eighth kill with the hat spawns
                // gold across fights.
                if (++m_partyKills % 8 == 0)
                {
                    GameObject item = FxFactory.Vanilla("GoldPickup5");
                    if (item != null) SystemPool.Spawn(item, new Vector3(at.x, at.y - 6f, 0f));
                }
            }
            if (Has(ItemPack3.SiphonGem) && m_player != null)
            {
                float max = m_player.GetSpecialChargeTime();
                // A kill adds one unit of charge, capped at the charge time plus 0.01. A negative
                // charge time counts as 0.
                s_charge(m_player) = Mathf.Min(s_charge(m_player) + 1f, Mathf.Max(max, 0f) + 0.01f);
                Pop(ItemPack3.SiphonWisp, transform.position);
            }
            if (Has(ItemPack3.TallyStick))
            {
                int n;
                s_tally.TryGetValue(data.Id, out n);
                n += 1;
                s_tally[data.Id] = n;
                // Tiers are reached at 8, 16, 24, 32 and 40 kills. For example, n=16 gives tier 2,
                // b=1.08 and TallyPops[1]. Past 40 the bonus stays at 1.20.
                if (n % 8 == 0 && n / 8 <= 5)
                {
                    int tier = n / 8;
                    string src = ItemPack3.TallyStick.name;
                    // The tier modifiers replace each other. They are special modifiers under the
                    // item's name, outside TimedSources, so StripTimed leaves them.
                    data.GameData.RemoveModifiers(src);
                    float b = 1f + 0.04f * tier;
                    data.GameData.AddSpecialModifier(src, new PlayerModifier { m_modify = PlayerModifier.eType.mult_might, m_type = ValueModifier.eModifierType.Multiplier, m_value = b });
                    data.GameData.AddSpecialModifier(src, new PlayerModifier { m_modify = PlayerModifier.eType.div_aim_CoolDown, m_type = ValueModifier.eModifierType.Multiplier, m_value = b });
                    Pop(ItemPack3.TallyPops[tier - 1], transform.position);
                }
            }
        }

        // --- Ferret and fireflies ---
        void Followers(bool ferret, bool flies)
        {
            if (ferret && m_ferret == null && ItemPack3.FerretTmpl != null)
            {
                // The ferret first appears 12 units to the hero's left.
                m_ferretAt = (Vector2)transform.position + new Vector2(-12f, 0f);
                m_ferret = SystemPool.Spawn(ItemPack3.FerretTmpl, new Vector3(m_ferretAt.x, m_ferretAt.y, 0f));
                m_ferretAnim = m_ferret != null ? m_ferret.GetComponent<exSpriteAnimation>() : null;
                m_ferretRunning = true;
                // The running flag is set true first so this call sees a change and sets the idle
                // animation.
                SetFerretRun(false);
            }
            else if (!ferret && m_ferret != null)
            {
                // A pooled object that is already inactive is only dropped, not despawned a second
                // time.
                if (m_ferret.activeInHierarchy) SystemPool.Despawn(m_ferret);
                m_ferret = null;
                m_ferretAnim = null;
            }
            if (flies && m_flies[0] == null && ItemPack3.FireflyTmpl != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    m_flies[i] = SystemPool.Spawn(ItemPack3.FireflyTmpl, transform.position);
                    m_flyRest[i] = 0f;
                    // The template animator resets on spawn, the glow bakes are authoritative.
                    ItemArt.Ensure(m_flies[i] != null ? m_flies[i].GetComponent<exSpriteAnimation>() : null, ItemPack3.FireflyGlow);
                }
            }
            else if (!flies && m_flies[0] != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (m_flies[i] != null && m_flies[i].activeInHierarchy) SystemPool.Despawn(m_flies[i]);
                    m_flies[i] = null;
                }
            }
        }

        void SetFerretRun(bool run)
        {
            if (m_ferretAnim == null || run == m_ferretRunning) return;
            m_ferretRunning = run;
            ItemArt.Ensure(m_ferretAnim, run ? ItemPack3.FerretRun : ItemPack3.FerretIdle);
        }

        // Glides after the hero and tugs nearby gold toward them.
        void Ferret(float dt, Vector2 me)
        {
            // If the pool deactivated the ferret, the reference is dropped and Followers spawns a
            // new one next frame.
            if (!m_ferret.activeInHierarchy) { m_ferret = null; return; }
            // The ferret sits 13 units behind the hero's facing and 1 unit lower.
            float side = transform.lossyScale.x < 0f ? 13f : -13f;
            Vector2 want = me + new Vector2(side, -1f);
            Vector2 dv = want - m_ferretAt;
            float dist = dv.magnitude;
            // Far behind: snap rather than glide.
            bool run = dist > 3f;
            if (dist > 120f) m_ferretAt = want;
            else if (run) m_ferretAt += (dv / dist) * Mathf.Min(dist, Mathf.Max(70f, dist * 4f) * dt);
            SetFerretRun(run);
            // Only the drawn position is rounded to whole units. m_ferretAt keeps the exact value,
            // so slow glides still add up.
            m_ferret.transform.position = new Vector3(Mathf.Round(m_ferretAt.x), Mathf.Round(m_ferretAt.y), m_ferret.transform.position.z);
            // Faces its own travel while running, the hero once it is close.
            Vector3 fs = m_ferret.transform.localScale;
            // A zero horizontal difference counts as positive, so the facing never collapses to a
            // zero scale.
            float dir = run ? Mathf.Sign(dv.x == 0f ? 1f : dv.x) : Mathf.Sign(me.x - m_ferretAt.x == 0f ? 1f : me.x - m_ferretAt.x);
            m_ferret.transform.localScale = new Vector3(Mathf.Abs(fs.x) * dir, fs.y, fs.z);
            m_scan -= dt;
            if (m_scan <= 0f)
            {
                // Gold is rescanned every 0.3 seconds. Frames between scans use the cached list
                // and skip entries that have gone inactive.
                m_scan = 0.3f;
                m_gold.Clear();
                foreach (Pickup p in FindObjectsOfType<Pickup>())
                    if (p != null && p.gameObject.activeInHierarchy && p.GetMessage() == "MsgCollectGold") m_gold.Add(p);
            }
            foreach (Pickup p in m_gold)
            {
                if (p == null || !p.gameObject.activeInHierarchy) continue;
                Vector2 d = me - (Vector2)p.transform.position;
                float pd = d.magnitude;
                // Gold between 1 and 70 units away moves toward the hero at up to 110 units per
                // second. Below 1 unit it is left alone, which also avoids dividing by zero.
                if (pd > 70f || pd < 1f) continue;
                p.transform.Translate((Vector3)(d / pd * Mathf.Min(pd, 110f * dt)), UnityEngine.Space.World);
            }
        }

        void Fireflies(float dt, Vector2 me)
        {
            // The orbit angle grows 2.2 radians per second, and each fly is offset by about a
            // third of a turn.
            m_orbit += dt * 2.2f;
            for (int i = 0; i < 3; i++)
            {
                GameObject f = m_flies[i];
                if (f == null || !f.activeInHierarchy)
                {
                    // If any fly is missing, the whole swarm is despawned and slot 0 goes null.
                    // Followers then spawns all three again next frame.
                    for (int j = 0; j < 3; j++)
                    {
                        if (m_flies[j] != null && m_flies[j].activeInHierarchy) SystemPool.Despawn(m_flies[j]);
                        m_flies[j] = null;
                    }
                    return;
                }
                float a = m_orbit + i * 2.094f;
                // The flies trace an ellipse 17 units wide and 7 units tall, centred 8 units above
                // the hero.
                Vector2 at = me + new Vector2(Mathf.Cos(a) * 17f, 8f + Mathf.Sin(a) * 7f);
                f.transform.position = new Vector3(Mathf.Round(at.x), Mathf.Round(at.y), f.transform.position.z);
                if (m_flyRest[i] > 0f)
                {
                    m_flyRest[i] -= dt;
                    if (m_flyRest[i] <= 0f) ItemArt.Ensure(f.GetComponent<exSpriteAnimation>(), ItemPack3.FireflyGlow);
                    continue;
                }
                // The nearest monster within 30 units of the fly is zapped only if its aim point
                // is within 11 units.
                GameObject target = ItemFixes.NearestMonster(at, 30f);
                if (target == null) continue;
                Vector2 hit = ItemFixes.AimPoint(target);
                if ((hit - at).sqrMagnitude > 11f * 11f) continue;
                // The zap plays at the enemy, the fly dims while it rests.
                m_flyRest[i] = 2f;
                ItemArt.Ensure(f.GetComponent<exSpriteAnimation>(), ItemPack3.FireflyDim);
                Pop(ItemPack3.FireflyZap, hit);
                if (ItemPack3.FireflyZapHit != null)
                    FxFactory.SpawnOwned(ItemPack3.FireflyZapHit, hit, ModUtil.HeroSource());
            }
        }
    }
}
