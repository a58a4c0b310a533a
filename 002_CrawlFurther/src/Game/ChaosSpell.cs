/*
 * Gives a hero in chaos mode a second spell on the ghost button. The game's own hand field keeps
 * one spell, and a per-player Slot keeps the other with its own instance and charge. To cast the
 * second spell, Step trades the two into place with Exchange and starts the game's special attack.
 * It then watches the meter and the attack and trades them back when the cast ends. The Harmony
 * patches at the end route pickups through OnCollect and keep the Slot's instance in step with the
 * game's rebuilds and clears of powerups.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Ghosts;
using CrawlFurther.Util;

namespace CrawlFurther.Game
{
    /// <summary>
    /// In chaos mode a hero holds two spells, one on each button, each with its own charge.
    /// </summary>
    public static class ChaosSpells
    {
        public static bool Enabled = true;

        internal const string PickTitle = "_Drop a spell_";
        internal const string PickText = "You can hold two spells. Pick the one to drop for {0}.";

        /// <summary>
        /// Passed to PlayerGameData.Modify as an enum value built from this number, so chaos
        /// modifiers change the charge time the same way they do for the hand spell.
        /// </summary>
        private const int ModCooldownSpecial = 28;   // PlayerModifier.CooldownSpecial
        private const float CastWait = 0.6f;         // how long we wait for an attack we did not start
        private const float CastLimit = 6f;          // an attack that never ends

        /// <summary>
        /// Keyed by PlayerData.Id. An entry is made only when a spell is collected in chaos mode,
        /// and Cleared removes it.
        /// </summary>
        private static readonly Dictionary<int, Slot> s_slots = new Dictionary<int, Slot>();

        // The spell that is not in the hero's hand, with its own instance and charge.
        private class Slot
        {
            public Powerup prefab;      // the spell on the second button
            public Powerup inst;        // its own instance while it is not in the hand
            /// <summary>
            /// While true, the Slot holds the first-button spell and the game's hand holds the
            /// second, so prefab, inst and charge belong to the first spell until EndCast trades
            /// them back.
            /// </summary>
            public bool swapped;
            /// <summary>
            /// Time.time when the second button triggered the swap, used against CastWait.
            /// </summary>
            public float since;
            /// <summary>
            /// The game's meter just after the swap. A drop below it is how the start of the cast
            /// is detected.
            /// </summary>
            public float chargeAtSwap;
            public bool cast;
            public float castAt;
            public int idleFrames;
            /// <summary>
            /// Starts far above any charge time, so a spell put in the slot is ready at once.
            /// </summary>
            public float charge = 999f;
        }

        public static bool Active { get { return Enabled && ChaosMode.Active; } }

        internal static void Reset()
        {
            s_slots.Clear();
        }

        /// <summary>
        /// Returns null when the player has no slot and make is false. Callers that only read use
        /// that null as "no second spell".
        /// </summary>
        private static Slot Get(PlayerData pd, bool make)
        {
            Slot s;
            if (!s_slots.TryGetValue(pd.Id, out s) && make)
                s_slots[pd.Id] = s = new Slot();
            return s;
        }

        internal static bool IsSpell(Powerup p)
        {
            // Only swappable powerups count as spells. Any exception from the game's call is
            // treated as not a spell.
            try { return p != null && p.GetStackType() == Powerup.eStackType.Swappable; }
            catch { return false; }
        }

        /// <summary>The game's spell, the one on the first button.</summary>
        public static Powerup First(PlayerData pd)
        {
            if (pd == null) return null;
            Slot s = Get(pd, false);
            // Reports by button, not by field: while swapped the first-button spell sits in the
            // Slot.
            return s == null || !s.swapped ? pd.GameData.GetPowerupSwappablePrefab() : s.prefab;
        }

        /// <summary>The extra spell, or null.</summary>
        public static Powerup Second(PlayerData pd)
        {
            if (pd == null) return null;
            Slot s = Get(pd, false);
            if (s == null) return null;
            return s.swapped ? pd.GameData.GetPowerupSwappablePrefab() : s.prefab;
        }

        /// <summary>1 for a spell that is ready, 0 for one just cast.</summary>
        public static float Ratio(PlayerData pd, bool second)
        {
            // A player with no slot still gets a first-button ratio from the game's meter. The
            // second button then reads 0 because it has no slot charge.
            Slot s = pd != null ? Get(pd, false) : null;
            Player body = Body(pd);
            if (body == null) return 0f;
            // The game's meter belongs to the spell in the hand; the other one's is kept in the slot.
            float v = second == (s != null && s.swapped) ? R.Get<float>(body, "m_specialCharge") : (s != null ? s.charge : 0f);
            Powerup spell = second ? Second(pd) : First(pd);
            float t = ChargeTime(pd, spell);
            // For example, a charge of 5 against a charge time of 10 gives 0.5, and 14 against 10
            // clamps to 1. A charge time of zero or less counts as always ready.
            return t <= 0.001f ? 1f : Mathf.Clamp01(v / t);
        }

        private static Player Body(PlayerData pd)
        {
            try { return pd != null && pd.GameObject != null ? pd.GameObject.GetComponent<Player>() : null; }
            catch { return null; }
        }

        /// <summary>The game's own reading, including chaos modifiers aimed at PlayerModifier.CooldownSpecial.</summary>
        private static float ChargeTime(PlayerData pd, Powerup spell)
        {
            if (spell == null) return 0f;
            // The unmodified time. It is returned whenever the reflected Modify call cannot be
            // found or fails.
            float fallback = spell.GetSpecialChargeTime();
            try
            {
                if (s_modify == null)
                    s_modify = AccessTools.Method(typeof(PlayerGameData), "Modify");
                // The enum type is taken from Modify's own first parameter, so the number converts
                // without naming that type here.
                Type t = s_modify.GetParameters()[0].ParameterType;
                return (float)s_modify.Invoke(pd.GameData, new object[] { Enum.ToObject(t, ModCooldownSpecial), fallback });
            }
            catch { return fallback; }
        }

        // ---- instances ---------------------------------------------------------------------------

        private static void Spawn(PlayerData pd, Slot s)
        {
            // At most one instance per slot, and only for a living hero with a body. Otherwise the
            // slot keeps only the prefab until AfterInstantiate spawns it.
            if (s.prefab == null || s.inst != null) return;
            GameObject body = pd.GameObject;
            if (body == null || !pd.IsHero || !pd.IsAlive) return;
            GameObject go = ExtentionsMethodsPool.Spawn(s.prefab.gameObject, body.transform.position, Quaternion.identity);
            Powerup inst = go != null ? go.GetComponent<Powerup>() : null;
            if (inst == null) return;
            inst.Initialise(body, s.prefab);
            s.inst = inst;
        }

        private static void Despawn(Slot s)
        {
            // The reference is cleared even if the pool's despawn throws.
            if (s.inst != null) { try { ExtentionsMethodsPool.Despawn(s.inst.gameObject); } catch { } }
            s.inst = null;
        }

        /// <summary>Powerup.Collect's modifier step, without the HUD and the pickup count.</summary>
        private static void ApplyModifiers(Powerup prefab, PlayerData pd)
        {
            if (s_applyMods == null)
                s_applyMods = AccessTools.Method(typeof(Powerup), "ApplyPowerupModifiers");
            // Invoked with a null target because the reflected method is called as a static one.
            try { s_applyMods.Invoke(null, new object[] { prefab, pd }); }
            catch (Exception e) { FurtherCore.Log.LogWarning("Chaos spells: modifiers of " + prefab.name + ": " + e.Message); }
        }

        private static void Found(PlayerData pd, Powerup prefab)
        {
            try
            {
                if (s_libraryFound == null)
                {
                    // Searched by name and by shape: three parameters, the first a PlayerData.
                    // Nothing is cached until a match is found, and any failure here is ignored.
                    foreach (MethodInfo m in typeof(SystemLibrary).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (m.Name == "OnEntryFound" && ps.Length == 3 && ps[0].ParameterType == typeof(PlayerData))
                        { s_libraryFound = m; break; }
                    }
                }
                if (s_libraryFound != null)
                    s_libraryFound.Invoke(null, new object[] { pd, prefab.gameObject, null });
            }
            catch { }
        }

        // ---- the spell on the second button ------------------------------------------------------

        private static void Put(PlayerData pd, Slot s, Powerup prefab)
        {
            // The old spell's instance and its modifiers, removed by prefab name, go before the
            // new ones are applied, so two spells' modifiers never stack on the slot.
            Despawn(s);
            if (s.prefab != null) pd.GameData.RemoveModifiers(s.prefab.name);
            s.prefab = prefab;
            s.charge = 999f;                     // full when there is something to use
            ApplyModifiers(prefab, pd);
            Spawn(pd, s);
            FurtherCore.Log.LogInfo("Chaos: P" + (pd.Id + 1) + " holds " + Name(First(pd)) + " and " + Name(prefab));
        }

        internal static string Name(Powerup p)
        {
            if (p == null) return "nothing";
            try
            {
                string n = p.GetDisplayName();
                return string.IsNullOrEmpty(n) ? p.name : n;
            }
            catch { return p.name; }
        }

        // The spell in the hand and the extra one trade places, with their instances, charge and
        // special attack.
        private static void Exchange(PlayerData pd, Slot s)
        {
            PlayerGameData gd = pd.GameData;
            Powerup prefab = R.Get<Powerup>(gd, "m_powerupSwappablePrefab");
            Powerup inst = R.Get<Powerup>(gd, "m_powerupSwappable");
            R.Set(gd, "m_powerupSwappablePrefab", s.prefab);
            R.Set(gd, "m_powerupSwappable", s.inst);
            s.prefab = prefab;
            s.inst = inst;

            Player body = Body(pd);
            // Without a body only the prefab and instance fields are traded. The meter and the
            // special attack stay as they were.
            if (body == null) return;
            float c = R.Get<float>(body, "m_specialCharge");
            R.Set(body, "m_specialCharge", s.charge);
            s.charge = c;
            // Read back after the trade, so this is the spell now in the hand.
            Powerup now = R.Get<Powerup>(gd, "m_powerupSwappablePrefab");
            Attacks att = body.GetAttackComponent();
            if (att == null || !pd.IsHero || now == null) return;
            AttackData special = R.Get<AttackData>(now, "m_specialAttack");
            // A spell whose special attack has no front animation leaves the hero with no special
            // attack rather than the previous spell's.
            if (special != null && special.m_animationFront != null)
                att.SetSpecialAttack(special, R.Get<List<DamageEffectData>>(now, "m_specialAttackDamageEffects"));
            else
                att.RemoveSpecialAttack();
        }

        private static void EndCast(PlayerData pd, Slot s)
        {
            if (!s.swapped) return;
            // Cleared before Exchange so that a failure inside Exchange does not leave the slot
            // marked as mid-cast.
            s.swapped = false;
            Exchange(pd, s);
        }

        /// <summary>The charging, the casting and the second button, for every player.</summary>
        internal static void Tick()
        {
            // No slot has ever been made, so chaos spells have nothing to tick.
            if (s_slots.Count == 0) return;
            bool active = Active;
            float dt = Time.deltaTime;
            foreach (KeyValuePair<int, Slot> kv in s_slots)
            {
                PlayerData pd = null;
                try { pd = SystemPlayers.GetPlayer(kv.Key); } catch { }
                if (pd == null) continue;
                try { Step(pd, kv.Value, active, dt); }
                catch (Exception e) { FurtherCore.Log.LogWarning("Chaos spells: " + e.Message); kv.Value.swapped = false; }
            }
        }

        private static void Step(PlayerData pd, Slot s, bool active, float dt)
        {
            Player body = Body(pd);
            // The Slot's charge grows every frame a body exists, also while swapped. That keeps
            // the spell waiting outside the hand charging during the other spell's cast.
            if (body != null)
                s.charge += dt;

            if (s.swapped)
            {
                // A cast ends when its attack ends, or at once if the hero is gone.
                if (body == null || !pd.IsHero || !pd.IsAlive) { EndCast(pd, s); return; }
                float charge = R.Get<float>(body, "m_specialCharge");
                if (!s.cast)
                {
                    // Until the attack begins the meter is still the one left by the spell in the hand.
                    if (charge < s.chargeAtSwap - 0.0001f)
                    {
                        // The attack has started. The press time is pushed far into the past so
                        // the game does not read the same press again.
                        s.cast = true; s.castAt = Time.time; s.idleFrames = 0;
                        R.Set(body, "m_timePressedSpecial", -1000f);
                        return;
                    }
                    // Nothing fired within CastWait (0.6 s), so the press is cancelled and the
                    // spells trade back.
                    if (Time.time - s.since > CastWait)
                    {
                        R.Set(body, "m_timePressedSpecial", -1000f);
                        EndCast(pd, s);
                    }
                    return;
                }
                Attacks att = body.GetAttackComponent();
                bool going = att != null && att.GetAttacking();
                s.idleFrames = going ? 0 : s.idleFrames + 1;
                // The && binds first. The cast ends after two frames in a row without an attack
                // once 0.1 s have passed since it began, or after CastLimit (6 s) in any case.
                if (s.idleFrames >= 2 && Time.time - s.castAt > 0.1f || Time.time - s.castAt > CastLimit)
                    EndCast(pd, s);
                return;
            }

            // A cast already in progress is still finished above when chaos mode goes off. A new
            // one is only started while it is active.
            if (!active || s.prefab == null || body == null || !pd.IsHero || !pd.IsAlive) return;
            if (pd.IsBot)
            {
                // A bot standing still with its own spell not ready and the second one charged
                // takes the second one into its hand.
                Attacks att = body.GetAttackComponent();
                // A bot's exchange does not set swapped, so the two spells simply change buttons
                // for good. The spell it was holding keeps charging in the Slot.
                if (att != null && !att.GetAttacking() && !body.GetSpecialReady()
                    && s.charge > ChargeTime(pd, s.prefab))
                    Exchange(pd, s);
                return;
            }
            if (!GhostControls.Down(pd)) return;
            // The spell must be strictly over its charge time. With a time of 10 s, a charge of 10
            // waits, and 10.02 may cast.
            if (s.charge <= ChargeTime(pd, s.prefab)) return;
            Attacks a = body.GetAttackComponent();
            if (a == null || a.GetAttacking()) return;
            // The flag is set before Exchange, and chargeAtSwap is read after it, so the recorded
            // meter is the second spell's own charge.
            s.swapped = true;
            s.cast = false;
            s.since = Time.time;
            Exchange(pd, s);
            s.chargeAtSwap = R.Get<float>(body, "m_specialCharge");
            // The cast is triggered the way the hero's own input sets it.
            R.Set(body, "m_timePressedSpecial", Time.timeSinceLevelLoad);
        }

        /// <summary>A spell being collected while one is already held.</summary>
        internal static bool OnCollect(Powerup prefab, PlayerData pd, bool fromDeity, ref Powerup result)
        {
            // Returning true lets the game's Collect run as usual. Returning false skips it, with
            // result as the returned instance. s_bypass is set by Replace so its nested pickup
            // goes straight to the game.
            if (s_bypass || !Active || pd == null || !IsSpell(prefab) || pd.GameData == null) return true;
            Slot s = Get(pd, true);
            // The cast is ended first, so that the hand again holds the first-button spell before
            // anything is compared or replaced.
            EndCast(pd, s);                      // something new is being put down as well
            Powerup held = pd.GameData.GetPowerupSwappablePrefab();
            // With no spell held, or the same spell again, there is nothing to hold twice, so the
            // game handles it.
            if (held == null || !IsSpell(held) || held == prefab) return true;
            if (s.prefab == prefab) { result = s.inst; return false; }   // a second of the same scroll adds to it
            if (!fromDeity) Found(pd, prefab);                           // discover something new, only on our own pickup

            if (s.prefab == null) { Put(pd, s, prefab); result = s.inst; return false; }
            if (pd.IsBot)
            {
                // Costlier means stronger, and a bot will not tell the difference itself.
                if (held.m_cost <= s.prefab.m_cost) Replace(pd, prefab);
                else { Put(pd, s, prefab); result = s.inst; }
                return false;
            }
            // A player is asked, and the pickup is skipped with a null result. The spell lands
            // only when a prompt button runs.
            Ask(pd, prefab);
            result = null;
            return false;
        }

        private static void Replace(PlayerData pd, Powerup prefab)
        {
            // The flag makes the nested Collect's prefix step aside, and finally clears it even if
            // the game's pickup throws.
            s_bypass = true;
            try { Powerup.Collect(prefab, pd, true, false); }   // the game's own pickup
            finally { s_bypass = false; }
            FurtherCore.Log.LogInfo("Chaos: P" + (pd.Id + 1) + " holds " + Name(First(pd)) + " and " + Name(Second(pd)));
        }

        internal static bool s_bypass;

        private static MethodInfo s_modify;
        private static MethodInfo s_applyMods;
        private static MethodInfo s_libraryFound;

        private static void Ask(PlayerData pd, Powerup prefab)
        {
            Powerup f = First(pd), o = Second(pd);
            // The button named after the first spell drops it through the game's own pickup. The
            // one named after the second spell puts the new spell in the slot. The slot is fetched
            // again when the button runs because the state may have changed since the prompt
            // opened.
            Action replace = () => Safe(() => { Slot s = Get(pd, false); if (s != null) EndCast(pd, s); Replace(pd, prefab); });
            Action thisOne = () => Safe(() => { Slot s = Get(pd, true); EndCast(pd, s); Put(pd, s, prefab); });
            Singleton<SystemMenu>.Get.ShowPrompt(PickTitle, string.Format(PickText, Name(prefab)),
                Name(f), replace, Name(o), thisOne, pd.Id);
        }

        private static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { FurtherCore.Log.LogError("Chaos spells: " + e); }
        }

        // ---- about to rebuild the powerup instances (the hero level-up) --------------------------

        internal static void BeforeInstantiate(PlayerGameData gd)
        {
            PlayerData pd = Owner(gd);
            Slot s;
            if (pd == null || !s_slots.TryGetValue(pd.Id, out s)) return;
            // The prefab, instance and charge are traded back here. The special attack is left to
            // the game's rebuild.
            if (s.swapped)
            {
                // Mid-cast: the two spells trade back before the game rebuilds the instances.
                s.swapped = false;
                Powerup prefab = R.Get<Powerup>(gd, "m_powerupSwappablePrefab");
                Powerup inst = R.Get<Powerup>(gd, "m_powerupSwappable");
                R.Set(gd, "m_powerupSwappablePrefab", s.prefab);
                R.Set(gd, "m_powerupSwappable", s.inst);
                s.prefab = prefab;
                s.inst = inst;
                Player body = Body(pd);
                if (body != null)
                {
                    float c = R.Get<float>(body, "m_specialCharge");
                    R.Set(body, "m_specialCharge", s.charge);
                    s.charge = c;
                }
            }
            // The Slot's instance is despawned before the rebuild, and AfterInstantiate spawns a
            // fresh one afterwards.
            Despawn(s);
        }

        internal static void AfterInstantiate(PlayerGameData gd, GameObject body, bool isHero, bool isAlive, bool inhabiting)
        {
            PlayerData pd = Owner(gd);
            Slot s;
            if (pd == null || !s_slots.TryGetValue(pd.Id, out s) || s.prefab == null) return;
            // No instance is made for a ghost, a dead hero or an inhabiting body. The prefab stays
            // for a later rebuild.
            if (body != null && isHero && isAlive && !inhabiting) Spawn(pd, s);
        }

        internal static void Cleared(PlayerGameData gd)
        {
            PlayerData pd = Owner(gd);
            Slot s;
            if (pd == null || !s_slots.TryGetValue(pd.Id, out s)) return;
            Despawn(s);
            // The second spell's modifiers go along with the game's clear, and the whole slot is
            // forgotten, charge included.
            if (s.prefab != null) gd.RemoveModifiers(s.prefab.name);
            s_slots.Remove(pd.Id);
        }

        // ---- self check --------------------------------------------------------------------------

        internal static void SelfCheck(Action<string> bad, Action<string> note)
        {
            // Reports each reflected field or method that the chaos spell code reads and cannot
            // find, then notes whether the feature is off, on, or on with a chaos game running.
            foreach (string f in new string[] { "m_powerupSwappablePrefab", "m_powerupSwappable", "m_ownerPlayerId" })
                if (AccessTools.Field(typeof(PlayerGameData), f) == null) bad("PlayerGameData." + f + " not found");
            foreach (string f in new string[] { "m_specialCharge", "m_timePressedSpecial" })
                if (AccessTools.Field(typeof(Player), f) == null) bad("Player." + f + " not found");
            foreach (string f in new string[] { "m_specialAttack", "m_specialAttackDamageEffects" })
                if (AccessTools.Field(typeof(Powerup), f) == null) bad("Powerup." + f + " not found");
            if (AccessTools.Method(typeof(Powerup), "ApplyPowerupModifiers") == null) bad("Powerup.ApplyPowerupModifiers not found");
            if (AccessTools.Method(typeof(PlayerGameData), "Modify") == null) bad("PlayerGameData.Modify not found");
            if (AccessTools.Field(typeof(GUIPlayer), "m_barSpecial") == null) bad("GUIPlayer.m_barSpecial not found");
            if (AccessTools.Field(typeof(GUIHeroStats), "m_spell") == null) bad("GUIHeroStats.m_spell not found");
            if (AccessTools.Field(typeof(MenuMain), "m_menuMain") == null) bad("MenuMain.m_menuMain not found");
            note(!Enabled || !ChaosMode.Enabled ? "off" : (ChaosMode.Active ? "a chaos game is on" : "on (no chaos game right now)"));
        }

        private static PlayerData Owner(PlayerGameData gd)
        {
            try { return gd != null ? SystemPlayers.GetPlayer(R.Get<int>(gd, "m_ownerPlayerId")) : null; }
            catch { return null; }
        }
    }

    [HarmonyPatch(typeof(Powerup), "Collect")]
    internal static class Patch_ChaosSpellCollect
    {
        static bool Prefix(Powerup powerupPrefab, PlayerData player, bool fromDeity, ref Powerup __result)
        {
            try { return ChaosSpells.OnCollect(powerupPrefab, player, fromDeity, ref __result); }
            catch (Exception e) { FurtherCore.Log.LogWarning("Chaos spells (collect): " + e.Message); return true; }
        }
    }

    // The game rebuilds the powerup instances on every hero level-up, which would leave the spell
    // the hero is holding and the spell on the second button looking at each other's prefab.
    [HarmonyPatch(typeof(PlayerGameData), "InstantiatePowerups")]
    internal static class Patch_ChaosSpellInstances
    {
        static void Prefix(PlayerGameData __instance) { try { ChaosSpells.BeforeInstantiate(__instance); } catch (Exception e) { FurtherCore.Log.LogWarning("Chaos spells (rebuild): " + e.Message); } }
        static void Postfix(PlayerGameData __instance, GameObject playerObject, bool isHero, bool isAlive, bool inhabiting)
        { try { ChaosSpells.AfterInstantiate(__instance, playerObject, isHero, isAlive, inhabiting); } catch (Exception e) { FurtherCore.Log.LogWarning("Chaos spells (rebuild): " + e.Message); } }
    }

    [HarmonyPatch(typeof(PlayerGameData), "ClearPowerups")]
    internal static class Patch_ChaosSpellClear
    {
        static void Postfix(PlayerGameData __instance) { try { ChaosSpells.Cleared(__instance); } catch (Exception e) { FurtherCore.Log.LogWarning("Chaos spells (clear): " + e.Message); } }
    }
}
