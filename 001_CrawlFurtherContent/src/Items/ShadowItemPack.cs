/*
 * Runs the per-hero effects of the ItemPack2 trinkets. HeroPerks2 polls movement, player state and
 * health each frame for the passive items, and exposes hooks that scale incoming and outgoing
 * damage and react to hits and kills. A Harmony postfix on Player.MsgOnAttackContact feeds each
 * landed hit on a non-hero player into OnHitMonster. Item ownership is checked through
 * HeroPerks.Has on every use, so gaining or losing an item takes effect at the next check.
 * Overlapping joker boons share one modifier key, and the count of live boons is kept in m_boons.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using CrawlFurther;
using CrawlFurther.Content;
using CrawlFurther.Content.Gods.Umbrael;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Items {

    /// <summary>Per-hero runtime: gains/fires the ItemPack2 trinkets.</summary>
    public class HeroPerks2 : MonoBehaviour {
        private Player m_player;
        private Health m_health;
        private int m_hits;          // jester attacks
        private float m_still;       // seconds standing still
        /// <summary>
        /// Countdown in seconds to the next tide burst; set to 12 on enable and after each burst.
        /// </summary>
        private float m_tide;        // tide burst timer
        /// <summary>
        /// Heal accumulated while low on health; paid out once it reaches 0.1.
        /// </summary>
        private float m_regen;       // brine flask heal mote
        /// <summary>
        /// Time of the last mask crack, used to space cracks at least 0.4 seconds apart.
        /// </summary>
        private float m_crackAt;     // glass mask crack gate
        private Vector3 m_lastPos;
        private GameObject m_shell;  // live barnacle loop
        private bool m_wasSpecial;   // raised special on the hourglass
        /// <summary>
        /// Number of running joker boons; the shared modifier is removed only when this falls to
        /// zero.
        /// </summary>
        private int m_boons;         // live joker stat boons

        /// <summary>
        /// Reflection handle to Player's private m_state field; if the lookup returns null, the
        /// hourglass check in Update is skipped.
        /// </summary>
        private static readonly FieldInfo s_state =
            AccessTools.Field(typeof(Player), "m_state");

        private void Awake() { m_player = GetComponent<Player>(); m_health = GetComponent<Health>(); }
        /// <summary>
        /// ClearBoon strips any joker modifiers left over from before the component was disabled.
        /// </summary>
        private void OnEnable() { m_hits = 0; m_still = 0f; m_tide = 12f; ClearBoon(); }
        private void OnDisable() { ClearBoon(); Shell(false); }

        /// <summary>
        /// Spawns the pooled barnacle loop as a child half a unit below the hero when on is true,
        /// and returns it to the pool when on is false.
        /// </summary>
        private void Shell(bool on) {
            // An inactive shell means the pool took the object back, so the reference is dropped
            // and a fresh one can spawn.
            if (m_shell != null && !m_shell.activeSelf) m_shell = null; // pool slot stolen
            if (on && m_shell == null && ItemPack2.BarnacleLoop != null) {
                Vector3 fpos = transform.position + new Vector3(0f, -0.5f, 0f);
                m_shell = SystemPool.Spawn(ItemPack2.BarnacleLoop, fpos);
                if (m_shell != null) m_shell.transform.parent = transform;
            } else if (!on && m_shell != null) {
                if (m_shell.activeSelf) SystemPool.Despawn(m_shell);
                m_shell = null;
            }
        }

        /// <summary>
        /// Removes every modifier under the joker key and resets the counter, ending all boons at
        /// once.
        /// </summary>
        private void ClearBoon() {
            PlayerGameData gd = Data == null ? null : Data.GameData;
            if (gd != null) gd.RemoveModifiers("modjokerswild");
            m_boons = 0;
        }

        private PlayerData Data => m_player != null ? m_player.GetPlayerData() : null;
        private bool Has(Powerup pu) { return HeroPerks.Has(Data, pu); }

        private void Update() {
            PlayerData pd = Data;
            if (pd == null || !pd.IsHero || m_health == null || !m_health.IsAlive()) return;

            float moved = (transform.position - m_lastPos).sqrMagnitude;
            // A squared move under 0.05 (about 0.22 units) in one frame counts as standing still;
            // any larger step resets the timer.
            m_still = moved < 0.05f ? m_still + Time.deltaTime : 0f;
            m_lastPos = transform.position;
            // The shell shows only after more than one second of standing still, the same test
            // that gives the damage cut in OnIncoming.
            Shell(Has(ItemPack2.BarnacleShell) && m_still > 1.0f);

            if (s_state != null && m_player != null) {
                // Fires on the rising edge only: the frame the state becomes Special after not
                // being Special.
                bool sp = (Player.ePlayerState)s_state.GetValue(m_player) == Player.ePlayerState.Special;
                if (sp && !m_wasSpecial && Has(ItemPack2.AshHourglass))
                    ItemArt.Pop(ItemPack2.HourglassTurn, transform.position);
                m_wasSpecial = sp;
            }

            if (Has(ItemPack2.Tidecaller)) {
                m_tide -= Time.deltaTime;
                // Once the timer reaches zero it waits there until the doors are locked, then
                // fires on that frame and restarts at 12.
                if (m_tide <= 0f && ModUtil.DoorsLocked()) {
                    m_tide = 12f;
                    if (ItemPack2.TideBurst != null)
                        FxFactory.SpawnOwned(ItemPack2.TideBurst, transform.position, ModUtil.HeroSource());
                }
            }
            if (Has(ItemPack2.BrineFlask) && m_health.GetHealthCurrent() < m_health.GetHealthMax() * 0.5f) {
                // Accrues 0.06 per second, so the 0.1 threshold is reached about every 1.7 seconds
                // and pays out at least 0.1.
                m_regen += Time.deltaTime * 0.06f;
                if (m_regen >= 0.1f) {
                    m_health.Heal(m_regen);
                    m_regen = 0f;
                    ItemArt.Pop(ItemPack2.BrineRegen, transform.position);
                }
            }
        }

        // ---- combat hooks ------------------------------------------------------------------

        /// <summary>Incoming damage. Dodge / shell / marionette / mask.</summary>
        public float OnIncoming(float amount, GameObject attacker) {
            // A 10% dodge returns before every later check, so a dodged hit gets no shell cut, no
            // dizzy and no crack.
            if (Has(ItemPack2.LuckyDie) && Random.value < 0.10f) {
                ItemArt.Pop(ItemPack2.LuckyDodge, transform.position);
                FloatNumber.Show("DODGE", NumberTone.Heal, (Vector2)transform.position + new Vector2(0f, 35f), gameObject);
                return 0f;
            }
            // Cuts damage by 35% while still, e.g. 10 becomes 6.5.
            if (Has(ItemPack2.BarnacleShell) && m_still > 1.0f) amount *= 0.65f;

            // Dizzy is applied to any attacker that has a Player component, whatever the damage
            // amount.
            if (attacker != null && Has(ItemPack2.MarionetteCross)) {
                Player ap = attacker.GetComponent<Player>();
                Status dz = FxFactory.GetStatus("StatusDizzy");
                if (ap != null && dz != null) {
                    ap.AddStatus(dz, ModUtil.HeroSource(), "modmarionette");
                    ItemArt.Pop(ItemPack2.MarionetteTug, ap.transform.position);
                }
            }
            // The crack shows for damage above zero and at most once per 0.4 seconds.
            if (amount > 0f && Has(ItemPack2.GlassMask) && Time.time - m_crackAt > 0.4f) {
                m_crackAt = Time.time;
                ItemArt.Pop(ItemPack2.GlassCrack, transform.position);
            }
            return amount;
        }

        /// <summary>Outgoing damage; every 6th attack is a jester crit.</summary>
        public float OnOutgoing(float amount) {
            if (!Has(ItemPack2.JestersBell)) return amount;
            // The counter only advances while the bell is owned; hits 6, 12, 18 and so on deal
            // double, e.g. 10 becomes 20.
            if (++m_hits % 6 != 0) return amount;
            ItemArt.Pop(ItemPack2.JesterCrit, transform.position);
            return amount * 2f;
        }

        /// <summary>Called when MY attack hit a monster.</summary>
        public void OnHitMonster(Player victim) {
            if (victim == null) return;
            DamageSource src = ModUtil.HeroSource();
            // Each proc is rolled on its own, so one hit can apply more than one status.
            if (Has(ItemPack2.EmberHeart) && Random.value < 0.20f)
                Afflict(victim, "StatusOnFire", src, ItemPack2.EmberProc);
            if (Has(ItemPack2.VenomGland) && Random.value < 0.25f)
                Afflict(victim, "StatusPoisoned", src, ItemPack2.VenomProc);
            if (Has(ItemPack2.RimeRing) && Random.value < 0.08f)
                Afflict(victim, "StatusFrozen", src, ItemPack2.RimeProc);
        }

        /// <summary>
        /// Skips quietly when the named status cannot be found.
        /// </summary>
        private static void Afflict(Player p, string status, DamageSource src, GameObject flare) {
            Status s = FxFactory.GetStatus(status);
            if (s == null) return;
            p.AddStatus(s, src, "moditem");
            ItemArt.Pop(flare, ItemFixes.AimPoint(p.gameObject));
        }

        /// <summary>Monster I killed: leech heal, wild boon chance.</summary>
        public void OnKill() {
            if (Has(ItemPack2.LeechSeed) && m_health != null) {
                m_health.Heal(0.15f);
                ItemArt.Pop(ItemPack2.LeechHeal, transform.position);
            }
            // Each kill rolls 20%; several boon coroutines may run at once.
            if (Has(ItemPack2.JokersWild) && Random.value < 0.20f)
                StartCoroutine(Boon());
        }

        private IEnumerator Boon() {
            // The integer overload excludes the upper bound, giving 0 to 3.
            int suit = Random.Range(0, 4); // 0 heart 1 spade 2 diamond 3 club
            GameObject face = ItemArt.Pop(ItemPack2.JokerFlip, transform.position);
            exSpriteAnimation anim = face != null ? face.GetComponent<exSpriteAnimation>() : null;
            exSpriteAnimClip clip = ItemPack2.JokerSuits[suit];
            // When the flip animation and suit clip both exist, the suit face shows after 0.32
            // seconds; otherwise the effect applies at once.
            if (anim != null && clip != null) {
                yield return new WaitForSeconds(0.32f);
                // Checked again because the animation object may be destroyed during the wait.
                if (anim != null) ItemArt.Ensure(anim, clip, true);
            }

            PlayerGameData gd = Data == null ? null : Data.GameData;
            switch (suit) {
                case 0:
                    if (m_health != null) { m_health.Heal(0.5f); ModInd.Heal(gameObject); }
                    break;
                case 2:
                    HeroPerks hp = GetComponent<HeroPerks>();
                    if (hp != null) hp.AddPlate();
                    break;
                default:
                    if (gd != null) {
                        // Spade multiplies GROWTH by 1.5, club multiplies HASTE by 1.3.
                        PlayerModifier.eType t = suit == 1 ? PlayerModifier.eType.GROWTH : PlayerModifier.eType.HASTE;
                        gd.AddBaseModifier("modjokerswild", new PlayerModifier {
                            m_modify = t, m_type = ValueModifier.eModifierType.Multiply,
                            m_value = suit == 1 ? 1.50f : 1.30f
                        });
                        m_boons++;
                        if (suit == 1) ModInd.Might(gameObject, true, 4f); else ModInd.Haste(gameObject, true, 4f);
                        yield return new WaitForSeconds(4f);
                        // Only the last live boon removes the shared modifiers, so one boon ending
                        // does not cut short another that is still running.
                        if (--m_boons <= 0) {
                            m_boons = 0;
                            gd.RemoveModifiers("modjokerswild");
                            if (suit == 1) ModInd.Might(gameObject, false); else ModInd.Haste(gameObject, false);
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Hooks the hero's outgoing attacks (Player.MsgOnAttackContact) so item effects can fire when
    /// MY attack lands.
    /// </summary>
    [HarmonyPatch(typeof(Player), "MsgOnAttackContact")]
    internal static class Patch_HeroAttackContact {
        /// <summary>
        /// Runs after every attack contact and ignores status-tick damage, attackers without
        /// HeroPerks2 and victims without a Player; any exception is swallowed so the game's own
        /// attack handling is not interrupted.
        /// </summary>
        private static void Postfix(Player __instance, DamageInfo damage) {
            try {
                if (damage == null || damage.m_victim == null || damage.m_isDamageFromStatus) return;
                HeroPerks2 perks = __instance.GetComponent<HeroPerks2>();
                if (perks == null) return;
                Player victim = damage.m_victim.GetComponent<Player>();
                // Victims whose m_isHero check returns true are skipped.
                if (victim == null || R.Get<bool>(victim, "m_isHero")) return;
                perks.OnHitMonster(victim);
            } catch { }
        }
    }
}
