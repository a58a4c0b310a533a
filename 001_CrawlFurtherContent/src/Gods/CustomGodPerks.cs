/*
 * Harmony patches that apply a custom god's borrowed perk and suppress a god's own effect for
 * players whose perk was swapped away, with CustomPerks holding the shared state and coroutines
 * behind them. Every perk patch does nothing unless CustomGod.InUse is set, and the SetDeity and
 * Unassign postfixes recompute that flag. The Ysveld and Kaurn patches skip YsvMonster.Update, or
 * hide Kaurn units from Rescan, for players whose perk was swapped away. The Umbrael patch
 * forwards suitable damage effects to CustomPerks.Echo, and the Jinx patch calls
 * CustomPerks.WildCard when a player goes down; both act only for non-hero players whose custom
 * god record names that perk. The arcs, echo and wild card patches catch failures and log them
 * once per kind through CustomPerks.Warn.
 */
using System.Collections;
using System.Collections.Generic;
using CrawlFurther.Content.Gods.Jinx;
using CrawlFurther.Content.Gods.Kaurn;
using CrawlFurther.Content.Gods.Umbrael;
using CrawlFurther.Content.Gods.Ysveld;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods
{
    [HarmonyPatch(typeof(YsvMonster), "Update")]
    internal static class Patch_CustomPerkNoIceSpeed
    {
        /// <summary>
        /// Returning false skips YsvMonster.Update entirely for a player whose Ysveld perk was
        /// swapped away; returning true lets Update run as normal.
        /// </summary>
        private static bool Prefix(YsvMonster __instance)
        {
            if (!CustomGod.InUse)
                return true;
            try
            {
                return !CustomGod.PerkSwappedAway(__instance.GetComponent<Player>(), "Ysveld");
            }
            catch
            {
                // Any failure falls back to running the original Update.
                return true;
            }
        }
    }

    [HarmonyPatch(typeof(KaurnConduction), "Rescan")]
    internal static class Patch_CustomPerkNoArcs
    {
        /// <summary>
        /// Units are taken out of the shared registry only while Rescan runs and are passed to the
        /// postfix in __state, which stays null when nothing was removed.
        /// </summary>
        private static void Prefix(out List<KaurnUnit> __state)
        {
            __state = null;
            if (!CustomGod.InUse)
                return;
            try
            {
                // Walking backwards keeps RemoveAt from shifting an unvisited entry into the
                // current index.
                for (int i = Registered<KaurnUnit>.All.Count - 1; i >= 0; i--)
                {
                    KaurnUnit ku = Registered<KaurnUnit>.All[i];
                    if (ku != null && CustomGod.PerkSwappedAway(ku.GetComponent<Player>(), "Kaurn"))
                    {
                        (__state ?? (__state = new List<KaurnUnit>())).Add(ku);
                        Registered<KaurnUnit>.All.RemoveAt(i);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Units removed before the failure are already in __state, so the postfix still
                // restores them.
                CustomPerks.Warn("arcs", e);
            }
        }

        /// <summary>
        /// Re-adds only units that are still active and enabled and not already registered, so a
        /// unit disabled during Rescan stays out and none is listed twice.
        /// </summary>
        private static void Postfix(List<KaurnUnit> __state)
        {
            if (__state == null)
                return;
            foreach (KaurnUnit ku in __state)
            {
                if (ku != null && ku.isActiveAndEnabled && !Registered<KaurnUnit>.All.Contains(ku))
                    Registered<KaurnUnit>.All.Add(ku);
            }
        }
    }

    [HarmonyPatch(typeof(PlayerData), "SetDeity", new System.Type[] { typeof(Deity) })]
    internal static class Patch_CustomGodInUse
    {
        // CustomGod.InUse gates every perk patch here, so it is recomputed whenever a deity is
        // assigned.
        private static void Postfix()
        {
            CustomGod.RefreshInUse();
        }
    }

    [HarmonyPatch(typeof(PlayerData), "Unassign")]
    internal static class Patch_CustomGodInUseLeave
    {
        /// <summary>
        /// Leaving recomputes the flag as well, so it can drop back to false.
        /// </summary>
        private static void Postfix()
        {
            CustomGod.RefreshInUse();
        }
    }

    /// <summary>
    /// HarmonyAfter orders this postfix after the patches registered under that Harmony id on the
    /// same method.
    /// </summary>
    [HarmonyPatch(typeof(Attacks), "SpawnEffect",
        new System.Type[] { typeof(DamageEffectData), typeof(int) })]
    [HarmonyAfter(new string[] { "com.valtalin.crawlfurther.core" })]
    internal static class Patch_CustomPerkEcho
    {
        // Cached accessors for the non-public m_owner and m_state fields.
        private static readonly AccessTools.FieldRef<Attacks, IAttacksOwner> s_owner = AccessTools.FieldRefAccess<Attacks, IAttacksOwner>("m_owner");
        private static readonly AccessTools.FieldRef<Player, Player.ePlayerState> s_state = AccessTools.FieldRefAccess<Player, Player.ePlayerState>("m_state");

        private static void Postfix(Attacks __instance, DamageEffectData effectData, GameObject __result)
        {
            if (!CustomGod.InUse || __result == null || effectData == null || effectData.m_object == null)
                return;
            try
            {
                Player p = s_owner(__instance) as Player;
                // Only effects spawned by a player in the Default state are echoed.
                if (p == null || s_state(p) != Player.ePlayerState.Default)
                    return;
                PlayerData pd = CustomPerks.Owner(p);
                CustomGod.Record r = pd != null && !pd.IsHero ? CustomGod.Of(pd.GetDeity()) : null;
                if (r == null || r.perk != "Umbrael")
                    return;
                ModMonster mod = p.GetComponent<ModMonster>();
                // Players whose ModMonster traits already have echo set are left out here.
                if (mod != null && mod.Traits.echo)
                    return;
                // Only templates carrying a DamageEffect are echoed.
                if (effectData.m_object.GetComponent<DamageEffect>() == null)
                    return;
                CustomPerks.Echo(p, effectData.m_object, __result);
            }
            catch (System.Exception e)
            {
                CustomPerks.Warn("echo", e);
            }
        }
    }

    [HarmonyPatch(typeof(Player), "SetState", new System.Type[] { typeof(Player.ePlayerState) })]
    internal static class Patch_CustomPerkWildCard
    {
        private static void Postfix(Player __instance, Player.ePlayerState state)
        {
            // Runs whenever SetState is called with Down; every other state returns at once.
            if (state != Player.ePlayerState.Down || !CustomGod.InUse)
                return;
            try
            {
                PlayerData pd = CustomPerks.Owner(__instance);
                CustomGod.Record r = pd != null && !pd.IsHero ? CustomGod.Of(pd.GetDeity()) : null;
                if (r == null || r.perk != "Jinx")
                    return;
                ModMonster mod = __instance.GetComponent<ModMonster>();
                // A player whose ModMonster traits are JinxTraits is left out here.
                if (mod != null && mod.Traits is JinxTraits)
                    return;
                CustomPerks.WildCard(__instance, pd);
            }
            catch (System.Exception e)
            {
                CustomPerks.Warn("wild card", e);
            }
        }
    }

    /// <summary>
    /// Static collections keyed by template, player and PlayerData hold echo and buff state across
    /// calls; the instance exists only to run coroutines.
    /// </summary>
    public class CustomPerks : MonoBehaviour
    {
        private static readonly HashSet<string> s_warned = new HashSet<string>();
        private static readonly Dictionary<GameObject, GameObject> s_echo = new Dictionary<GameObject, GameObject>();
        private static readonly Dictionary<Player, float> s_lastEcho = new Dictionary<Player, float>();
        private static readonly Dictionary<PlayerData, int> s_buffs = new Dictionary<PlayerData, int>();
        private static readonly Dictionary<KeyValuePair<PlayerData, PlayerModifier.eType>, int> s_buffLatest = new Dictionary<KeyValuePair<PlayerData, PlayerModifier.eType>, int>();

        public static void Warn(string what, System.Exception e)
        {
            // HashSet.Add returns false for a key it already holds, so each perk kind logs only
            // its first failure.
            if (s_warned.Add(what))
                Plugin.Log.LogWarning($"Custom god perk ({what}): {e.Message}");
        }

        private static CustomPerks s_inst;
        /// <summary>
        /// Created on first use and marked DontDestroyOnLoad, so coroutines started on it keep
        /// running across scene loads; a destroyed instance compares equal to null and is rebuilt.
        /// </summary>
        private static CustomPerks I
        {
            get
            {
                if (s_inst == null)
                {
                    var go = new GameObject("CrawlFurther.CustomPerks");
                    DontDestroyOnLoad(go);
                    s_inst = go.AddComponent<CustomPerks>();
                }
                return s_inst;
            }
        }

        public static PlayerData Owner(Player p)
        {
            if (p == null)
                return null;
            // The m_spawner lookup is used only when the m_playerData one returns null.
            return R.Get<PlayerData>(p, "m_playerData") ?? R.Get<PlayerData>(p, "m_spawner");
        }

        private const float EchoDelay = 0.6f;

        public static void Echo(Player p, GameObject template, GameObject spawned)
        {
            float last;
            // The time is stored only when an echo is accepted: with an echo accepted at 1.0s, a
            // call at 1.2s is dropped and one at 1.3s goes through.
            if (s_lastEcho.TryGetValue(p, out last) && Time.time - last < 0.25f)
                return;
            s_lastEcho[p] = Time.time;

            GameObject echo = FxKit.FindEcho(template);
            // FxKit.FindEcho is tried first. Otherwise the result of FxKit.EchoOf is cached per
            // template, even when it is null, and a cached null makes later calls for that
            // template return without retrying.
            if (echo == null && !s_echo.TryGetValue(template, out echo))
            {
                echo = FxKit.EchoOf(template, 0.5f);
                s_echo[template] = echo;
            }
            if (echo == null)
                return;

            exSprite es = p.GetComponent<exSprite>();
            if (es != null)
                AfterimageFx.Spawn(es, p.transform.position, 0.75f);
            if (UmbraelFx.EchoSmear != null)
                SystemPool.Spawn(UmbraelFx.EchoSmear, p.transform.position);

            // Position, rotation, world scale and damage source are captured now, so the echo
            // appears where the original was spawned, 0.6 seconds later, even if the original has
            // moved or gone.
            I.StartCoroutine(I.EchoLater(echo, spawned.transform.position, spawned.transform.rotation,
                spawned.transform.lossyScale, FxFactory.SourceOf(spawned)));
        }

        private IEnumerator EchoLater(GameObject tmpl, Vector3 pos, Quaternion rot, Vector3 scale, DamageSource src)
        {
            yield return new WaitForSeconds(EchoDelay);
            // The template may have been destroyed during the wait.
            if (tmpl == null)
                yield break;
            var fx = SystemPool.SpawnBegin(tmpl, pos, rot);
            if (fx == null)
                yield break;
            // The captured world scale is applied as local scale on the new effect.
            fx.transform.localScale = scale;
            // The damage source is handed on before SpawnFinalize, and a receiver for the message
            // is optional.
            if (src != null)
                fx.SendMessage(Constants.MSG_SETSPAWNER, ModUtil.HandOn(src, fx, false), SendMessageOptions.DontRequireReceiver);
            SystemPool.SpawnFinalize(fx);
        }

        public static void WildCard(Player p, PlayerData pd)
        {
            // The int overload of Random.Range excludes its upper bound, so roll is 0 to 3 and
            // picks both the suit face and the effect.
            int roll = Random.Range(0, 4);
            if (JinxFx.WildCard != null)
            {
                GameObject card = SystemPool.Spawn(JinxFx.WildCard, (Vector2)p.transform.position + new Vector2(0f, 18f));
                var anim = card != null ? card.GetComponent<exSpriteAnimation>() : null;
                // The face is shown only when Suits has a non-null entry at roll.
                if (anim != null && JinxFx.Suits != null && JinxFx.Suits.Length > roll && JinxFx.Suits[roll] != null)
                    I.StartCoroutine(ShowSuit(anim, JinxFx.Suits[roll]));
            }
            switch (roll)
            {
                case 0:
                    Health h = p.GetComponent<Health>();
                    if (h != null)
                    {
                        h.Heal(1f);
                        ModInd.Heal(p.gameObject);
                    }
                    break;
                case 1:
                    I.StartCoroutine(I.Buff(p, pd, PlayerModifier.eType.CoreThrowSpeed, 1.5f, 3f, true));
                    break;
                case 2:
                    I.StartCoroutine(I.Buff(p, pd, PlayerModifier.eType.PrecogCooldown, 1.3f, 3f, true));
                    break;
                // Roll 3 gives an attack cooldown multiplier of 1.4 for 2.5 seconds, with no aura.
                default:
                    I.StartCoroutine(I.Buff(p, pd, PlayerModifier.eType.AttackCooldown, 1.4f, 2.5f, false));
                    break;
            }
        }

        private static IEnumerator ShowSuit(exSpriteAnimation anim, exSpriteAnimClip face)
        {
            // Waits 0.32 seconds before switching the card to its suit, and skips the switch if
            // the animation is gone or disabled by then.
            yield return new WaitForSeconds(0.32f);
            if (anim != null && anim.isActiveAndEnabled)
                anim.Play(face);
        }

        private IEnumerator Buff(Player p, PlayerData pd, PlayerModifier.eType t, float mult, float time, bool aura)
        {
            // Each type has one modifier source name, so buffs of different types stack while a
            // new buff of the same type replaces the old one.
            string src = "modidolwild" + (int)t;
            int n;
            // n comes from a per-PlayerData counter, and s_buffLatest records which call last
            // buffed each type.
            s_buffs.TryGetValue(pd, out n);
            s_buffs[pd] = ++n;
            var key = new KeyValuePair<PlayerData, PlayerModifier.eType>(pd, t);
            s_buffLatest[key] = n;
            pd.GameData.RemoveModifiers(src);
            pd.GameData.AddBaseModifier(src, new PlayerModifier
            {
                m_modify = t,
                m_type = ValueModifier.eModifierType.Multiplier,
                m_value = mult
            });
            GameObject fx = null;
            if (aura && JinxFx.SurgeAura != null && p != null)
                fx = ModAttach.Spawn(JinxFx.SurgeAura, p.gameObject, Vector2.zero, 0.01f, true);
            yield return new WaitForSeconds(time);
            int latest;
            // Only the latest buff of this type removes the modifier. A buff at 0s (n=1) and
            // another at 2s (n=2) leave latest at 2, so the first coroutine's expiry at 3s does
            // nothing and the second removes the modifier at 5s.
            if (s_buffLatest.TryGetValue(key, out latest) && latest == n)
            {
                s_buffLatest.Remove(key);
                pd.GameData.RemoveModifiers(src);
            }
            // The aura is despawned either way, so each call's aura lasts only its own duration.
            if (fx != null)
                fx.Despawn();
        }
    }
}
