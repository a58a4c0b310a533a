/*
 * Runs one placed object that players use with the action button or by walking into it, following
 * an ObjectDef. A button use goes through OnPlayerCanAction and GetCanAction. They check
 * readiness, user type, price, the room's fight state and the definition's canUse. OnAction then
 * takes the price and calls Fire, which counts the use, starts the cooldown, plays the art's
 * states and runs onUse. Touch objects skip the button path: Update polls the players in range and
 * calls Fire itself. Init must run first, since Update and the action checks do nothing while def
 * is null. ObjUse passes the user to the definition's scripts, with helpers that heal, pay, hurt
 * or label them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using BepInEx.Logging;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Objects
{
    /// <summary>
    /// One object. The use area and the behaviour come from the definition,
    /// and the prefab is only the art.
    /// </summary>
    public class ModObject : Prop
    {
        /// <summary>
        /// Null until Init; while it is null, Update returns at once and every action check answers
        /// no.
        /// </summary>
        public ObjectDef def;

        /// <summary>linked half of a pair</summary>
        public ModObject partner;

        /// <summary>game-state bag a script can keep its own store in</summary>
        public readonly Dictionary<string, object> data
            = new Dictionary<string, object>();

        /// <summary>
        /// Counts Fire calls since the last Init or Rearm.
        /// </summary>
        public int Uses
        {
            get { return m_uses; }
        }

        public bool IsSpent
        {
            get { return m_spent; }
        }

        public bool IsOff
        {
            get { return m_off; }
        }

        public Room Room
        {
            get { return GetRoom(); }
        }

        /// <summary>
        /// Name of the art's current state, or null when the prefab has no state machine.
        /// </summary>
        public string State
        {
            get {
                return m_states == null ? null : m_states.GetStateName();
            }
        }

        private AnimStateMachine m_states;
        private GameObject m_indicator;
        private int m_uses;
        /// <summary>
        /// Seconds left before Ready allows another use; each Fire sets it from def.cooldown and
        /// Update counts it down.
        /// </summary>
        private float m_cool;
        private bool m_spent;
        private bool m_off;
        /// <summary>
        /// Generation count that each Init raises; a timer from After compares it against the value
        /// captured when it was scheduled and drops its action on a mismatch.
        /// </summary>
        private int m_gen;

        /// <summary>
        /// Time of the last full action check that passed; starting at -10 keeps the indicator
        /// dark, since Update lights it only within 0.12 s of this.
        /// </summary>
        private float m_possibleAt = -10f;
        /// <summary>
        /// m_flashAt is the last time a hero standing here had the price flashed; m_flashId is the
        /// player whose gold display is flashing, or -1 for none.
        /// </summary>
        private float m_flashAt = -10f;
        private int m_flashId = -1;

        /// <summary>
        /// Per-player hold-off seconds, indexed by player id; with 8 slots, ids 8 and up are never
        /// polled by PollTouch and are ignored by HoldOff.
        /// </summary>
        private readonly float[] m_touchCool = new float[8];

        /// <summary>A reused object would still hold the last one's state.</summary>
        public void Init(ObjectDef d)
        {
            // Raising the generation and stopping coroutines together cancels every After timer
            // from the object's previous life.
            ++m_gen;
            StopAllCoroutines();

            def = d;
            partner = null;
            data.Clear();
            m_uses = 0;
            m_cool = 0f;
            m_spent = false;
            m_off = false;

            m_possibleAt = -10f;
            for (int i = 0; i < m_touchCool.Length; ++i) m_touchCool[i] = 0f;

            // Use goes back to Idle until the last use points it at Spent
            if (m_states == null) m_states = GetComponent<AnimStateMachine>();
            // Fire re-points Use at Spent on the last use, so a reused object must have the link
            // set back to Idle here.
            NextOf("Use", "Idle");

            // The reticule child is optional and is looked up by name on each Init.
            Transform ret = transform.Find("Select_Reticule");
            m_indicator = ret != null ? ret.gameObject : null;
            if (m_indicator != null) m_indicator.SetActive(false);
        }

        /// <summary>
        /// Runs the art's own state, if it has one.
        /// </summary>
        public void Play(string state)
        {
            if (m_states == null) m_states = GetComponent<AnimStateMachine>();
            // A state the art lacks is skipped silently, so a definition can name states that a
            // given prefab does not have.
            if (m_states != null && m_states.GetStateId(state) >= 0) m_states.SetState(state);
        }

        public bool Has(string state)
        {
            return m_states != null && m_states.GetStateId(state) >= 0;
        }

        /// <summary>
        /// Re-points a state's own next link at another state.
        /// </summary>
        private void NextOf(string state, string next)
        {
            // Writes straight into the state machine's table; if either state is missing, the link
            // is left as it was.
            if (m_states == null) return;
            int s = m_states.GetStateId(state), n = m_states.GetStateId(next);
            if (s < 0 || n < 0) return;
            m_states.m_states[s].m_nextState = next;
            m_states.m_states[s].m_nextStateId = n;
        }

        /// <summary>
        /// Sets the spent flag without changing the use count; Rearm is what clears both.
        /// </summary>
        public void Spent()
        {
            m_spent = true;
            if (Has("Spent")) Play("Spent");
            if (m_indicator != null) m_indicator.SetActive(false);
        }

        /// <summary>
        /// Clears the use count and the spent flag and restores the Use-to-Idle link, then plays
        /// the requested state or falls back to Idle. The cooldown is left running.
        /// </summary>
        public void Rearm(string state = "Idle")
        {
            m_spent = false;
            m_uses = 0;
            NextOf("Use", "Idle");
            Play(Has(state) ? state : "Idle");
        }

        /// <summary>
        /// Keeps the longer of the current and the requested hold-off, so it can only lengthen one;
        /// ids outside 0 to 7 are ignored.
        /// </summary>
        public void HoldOff(int playerId, float seconds)
        {
            if (playerId >= 0 && playerId < m_touchCool.Length)
                m_touchCool[playerId] = Mathf.Max(m_touchCool[playerId], seconds);
        }

        /// <summary>
        /// A timer that dies when the object is reset.
        /// </summary>
        public void After(float seconds, Action act)
        {
            if (act == null) return;
            int gen = m_gen;
            StartCoroutine(AfterCo(seconds, act, gen));
        }

        private IEnumerator AfterCo(float s, Action act, int gen)
        {
            yield return new WaitForSeconds(s);
            // The action is dropped if Init has run since scheduling or def is null; an exception
            // is logged, so it does not escape the coroutine.
            if (gen != m_gen || def == null) yield break;
            try { act(); }
            catch (Exception e)
            {
                FurtherCore.Log.LogError("Object " + def.id + " timer: " + e);
            }
        }

        // ---- Prop -----------------------------------------------------

        public override Vector2 GetActionCenterPoint()
        {
            return transform.position;
        }

        // the game's own press bounce
        public override bool GetPlayScaleBounceOnAction()
        {
            // The same flag also makes Fire play the AnimActionBounce clip for Use objects.
            return def != null && def.bounce;
        }

        public override string GetActionText()
        {
            return def == null ? string.Empty : def.actionText;
        }

        // ---- use area -------------------------------------------------

        private bool TypeOk(PlayerData pd)
        {
            // users is a set of flags, and any one match is enough: with Hero and Ghost set, a
            // living hero passes and so does any dead player, whichever side it is on.
            if (pd == null) return false;
            ObjUser u = def.users;
            if ((u & ObjUser.Hero) != 0 && pd.IsHero) return true;
            if ((u & ObjUser.Monster) != 0 && pd.IsMonster) return true;
            if ((u & ObjUser.Ghost) != 0 && !pd.IsAlive) return true;
            return false;
        }

        private bool Afford(PlayerData pd)
        {
            // Gold and ectoplasm are floored before comparing, so 9.9 gold does not cover a price
            // of 10. Health must exceed the cost by more than 0.5: with a cost of 2, health 2.5
            // fails (2.5 - 0.5 = 2 is not above 2) and 2.6 passes.
            if (def.costGold > 0 && Mathf.FloorToInt(pd.Gold) < def.costGold) return false;
            if (def.costEcto > 0 && Mathf.FloorToInt(pd.Ectoplasm) < def.costEcto) return false;
            if (def.costHealth > 0f)
            {
                Health h = pd.GameObject == null ? null : pd.GameObject.GetComponent<Health>();
                if (h == null || h.GetHealthCurrent() - 0.5f <= def.costHealth) return false;
            }
            return true;
        }

        private bool HeroFight()
        {
            // The room counts as fighting while its doors are locked or enemies are still to
            // spawn; with no room there is no fight.
            Room r = GetRoom();
            return r != null && (r.GetDoorsLocked() || r.GetNumUnspawnedEnemies() > 0);
        }

        /// <summary>
        /// Whether anyone could use it now.
        /// </summary>
        private bool Ready()
        {
            // Player-independent gate shared by the button checks, touch polling and the tips.
            if (def == null || m_spent || m_off || m_cool > 0f) return false;
            if (!gameObject.activeInHierarchy || !IsCurrentRoom()) return false;
            return true;
        }

        public override bool GetCanAction(PlayerData actioner, bool altButton)
        {
            // The alt button never works, and only Use objects take the button; an exception in
            // canUse is logged as a warning and counts as a refusal.
            if (altButton || def == null || def.kind != ObjKind.Use) return false;
            if (!Ready() || !TypeOk(actioner) || !Afford(actioner)) return false;
            if (actioner.IsHero && !def.heroInFight && HeroFight()) return false;
            if (def.canUse != null)
            {
                try
                {
                    if (!def.canUse(new ObjUse { obj = this, pd = actioner,
                        player = actioner.GameObject == null ? null
                            : actioner.GameObject.GetComponent<Player>() }))
                        return false;
                }
                catch (Exception e)
                {
                    FurtherCore.Log.LogWarning("Object " + def.id + " canUse: " + e.Message);
                    return false;
                }
            }
            return true;
        }

        public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
        {
            if (def == null || def.kind != ObjKind.Use || altButton) return false;

            // Worked out before the full check so that the tip and the flash follow the same fight
            // rule as GetCanAction.
            bool fight = actioner != null && actioner.IsHero && !def.heroInFight && HeroFight();

            // the tip shows even where the price or the definition's own check
            // still says no
            if (Ready() && TypeOk(actioner) && !fight)
                ObjectKit.TipOnce(actioner, def, this);

            // the gold price flashes while a hero stands at it
            if (Ready() && TypeOk(actioner) && !fight && def.costGold > 0 && actioner.IsHero)
            {
                // Each call refreshes the time, and Update stops the flash 0.15 s after the calls
                // stop, once the hero walks away.
                m_flashAt = Time.time;
                StartFlash(actioner);
            }

            if (!GetCanAction(actioner, altButton)) return false;

            // Set only after every check passes, so the indicator lights only while someone could
            // really use the object now.
            m_possibleAt = Time.time;
            return true;
        }

        public override bool OnAction(Player actioner, bool altButton)
        {
            if (actioner == null) return false;
            PlayerData pd = actioner.GetPlayerData();
            // Re-runs the whole check, including the price, before anything is taken.
            if (!OnPlayerCanAction(pd, altButton)) return false;

            // the price goes as it is seen to be taken
            if (def.costGold > 0) pd.SpendGold(def.costGold);
            if (def.costEcto > 0) pd.SpendEctoplasm(def.costEcto);
            if (def.costHealth > 0f)
                new ObjUse { obj = this, player = actioner, pd = pd }.Hurt(def.costHealth, true);

            Fire(actioner, pd);
            return true;
        }

        private void Fire(Player actioner, PlayerData pd)
        {
            // Shared by the button path and touch polling.
            ++m_uses;
            m_cool = def.cooldown;

            // uses of 0 or less means unlimited. Otherwise, on the last use Use's next state is
            // pointed at Spent before Use plays. With uses 3, the third Fire makes m_uses 3, so
            // the art runs Use once more and then settles on Spent.
            if (def.uses > 0 && m_uses >= def.uses) NextOf("Use", "Spent");
            if (Has("Use")) Play("Use");

            if (def.kind == ObjKind.Use && def.bounce)
            {
                Animation anim = GetComponent<Animation>();
                if (anim != null && anim.GetClip("AnimActionBounce") != null)
                {
                    // Stopping first restarts a bounce that is still running.
                    anim.Stop();
                    anim.Play("AnimActionBounce");
                }
            }

            ObjectKit.PlaySound(def.useSound, transform);
            ObjectKit.Discovered(pd, gameObject, def);

            // onUse errors are logged and swallowed, so the spent flag and the indicator below are
            // still updated.
            if (def.onUse != null)
            {
                try { def.onUse(new ObjUse { obj = this, player = actioner, pd = pd }); }
                catch (Exception e)
                {
                    FurtherCore.Log.LogError("Object " + def.id + " onUse failed: " + e);
                }
            }

            // The count is checked again after onUse, so a script that calls Rearm there, setting
            // m_uses back to 0, keeps the object live.
            if (def.uses > 0 && m_uses >= def.uses) m_spent = true;
            if (m_indicator != null) m_indicator.SetActive(false);
        }

        // ---- the gold price, lit --------------------------------------

        private void StartFlash(PlayerData pd)
        {
            // The same player flashing already means nothing to do; any other player's flash is
            // stopped first, so at most one flashes. If the GUI call throws, m_flashId stays -1
            // and the next call tries again.
            if (m_flashId == pd.Id) return;
            StopFlash();
            try
            {
                SystemLevel.GetGUI().FlashGoldStart(pd.Id);
                m_flashId = pd.Id;
            }
            catch {}
        }

        private void StopFlash()
        {
            if (m_flashId < 0) return;
            // The id is cleared even when the GUI call throws.
            try { SystemLevel.GetGUI().FlashGoldStop(m_flashId); } catch {}
            m_flashId = -1;
        }

        // ---- the lifetime ---------------------------------------------

        private void Update()
        {
            if (def == null) return;

            // Timers count down by frame time and can dip below zero; only values above zero
            // matter.
            if (m_cool > 0f) m_cool -= Time.deltaTime;
            for (int i = 0; i < m_touchCool.Length; ++i)
                if (m_touchCool[i] > 0f) m_touchCool[i] -= Time.deltaTime;

            // Recomputed each frame from the room; art changes happen only on a transition, and
            // leaving the off state returns to Spent or Idle.
            bool off = def.offDuringFight
                && GetRoom() != null && (GetRoom().GetDoorsLocked() || GetRoom().GetNumUnspawnedEnemies() > 0);
            if (off != m_off)
            {
                m_off = off;
                if (off && Has("Off")) Play("Off");
                else if (!off) Play(m_spent && Has("Spent") ? "Spent" : "Idle");
            }

            // If the art has gone back to Idle while the object is spent and not off, Spent is
            // played again.
            if (m_spent && !m_off && State == "Idle" && Has("Spent")) Play("Spent");

            // the indicator stays lit for a moment after the last check that
            // it could be used
            if (m_indicator != null)
            {
                // A passed check at t = 10.00 keeps the indicator lit until 10.12 unless another
                // check passes.
                bool on = (Time.time - m_possibleAt) < 0.12f && !m_spent;
                if (on != m_indicator.activeSelf) m_indicator.SetActive(on);
            }

            if (m_flashId >= 0 && (Time.time - m_flashAt) > 0.15f) StopFlash();

            // Touch polling runs only when Ready, so the cooldown, the spent flag and the off
            // state gate touches too.
            if (def.kind == ObjKind.Touch && Ready()) PollTouch();
        }

        // ---- touch ----------------------------------------------------

        private void PollTouch()
        {
            Vector2 c = transform.position;
            // Compares squared distances: radius 5 gives 25, so a player offset by (3, 4) sits at
            // exactly 25, is not beyond it, and fires.
            float r2 = def.touchRadius * def.touchRadius;
            int n = 0;
            // Falls back to 4 players if the player system throws.
            try { n = SystemPlayers.GetMaxPlayers(); } catch { n = 4; }

            for (int i = 0; i < n && i < m_touchCool.Length; ++i)
            {
                PlayerData pd;
                try { pd = SystemPlayers.GetPlayer(i); } catch { continue; }
                if (pd == null || !pd.IsActive || pd.GameObject == null) continue;
                // A per-player hold-off set to def.rearm after each fire, so a player who stays in
                // range fires again every rearm seconds, apart from the other players.
                if (m_touchCool[i] > 0f) continue;
                if (!TypeOk(pd)) continue;

                GameObject go = pd.GameObject;
                if (((Vector2)go.transform.position - c).sqrMagnitude > r2) continue;

                // a living player in ghost form is skipped
                Player p = go.GetComponent<Player>();
                // A living player in ghost form counts as dead and is skipped.
                if (p == null || (pd.IsAlive && ModUtil.IsGhost(p))) continue;

                if (def.canUse != null)
                {
                    bool ok;
                    // Here an exception in canUse counts as a refusal without being logged, unlike
                    // on the button path.
                    try { ok = def.canUse(new ObjUse { obj = this, player = p, pd = pd }); }
                    catch { ok = false; }
                    if (!ok) continue;
                }

                m_touchCool[i] = def.rearm;
                ObjectKit.TipOnce(pd, def, this);
                Fire(p, pd);
                // Stops once a fire has spent the object or started a cooldown. With no cooldown
                // and unlimited uses, every player in range fires in the same frame.
                if (!Ready()) break;
            }
        }

        private void OnDisable()
        {
            // Stops the gold flash so it is not left running after the object is disabled.
            StopFlash();
        }
    }

    /// <summary>who used an object, and what a script can do to them</summary>
    public class ObjUse
    {
        /// <summary>
        /// Any of these may be null; each helper below checks before acting.
        /// </summary>
        public ModObject obj;
        public Player player;
        public PlayerData pd;

        public bool IsHero
        {
            get { return pd != null && pd.IsHero; }
        }

        public bool IsMonster
        {
            get { return pd != null && pd.IsMonster; }
        }

        public bool IsGhost
        {
            // True for any dead player, whatever its side, matching the Ghost rule in TypeOk.
            get { return pd != null && !pd.IsAlive; }
        }

        public GameObject Body
        {
            get { return player == null ? null : player.gameObject; }
        }

        public Vector2 At
        {
            get { return obj == null ? Vector2.zero : (Vector2)obj.transform.position; }
        }

        public void Heal(float amount)
        {
            Health h = Body == null ? null : Body.GetComponent<Health>();
            // Only living targets are healed; the heal indicator is shown over the body.
            if (h == null || !h.IsAlive()) return;
            h.Heal(amount);
            ModInd.Heal(Body);
        }

        public void Gold(int amount)
        {
            // Amounts of zero or less are ignored; positive ones are credited as collected gold,
            // and Ecto does the same for ectoplasm.
            if (pd != null && amount > 0) pd.OnGoldCollected(amount);
        }

        public void Ecto(float amount)
        {
            if (pd != null && amount > 0f) pd.OnEctoplasmCollected(amount);
        }

        public void Status(Status s, string tag)
        {
            if (player == null || s == null) return;
            player.AddStatus(s, tag);
        }

        public void Hurt(float amount, bool exact = false)
        {
            Health h = Body == null ? null : Body.GetComponent<Health>();
            if (h == null || !h.IsAlive()) return;
            // With exact, the amount is multiplied by the target's damage resistance: 4 at
            // resistance 0.5 passes 2 to DamageNoSource. The damage carries no source.
            float scale = exact ? h.GetDamageResistance() : 1f;
            h.DamageNoSource(amount * scale);
        }

        public void Say(string text, NumberTone tone = NumberTone.Normal)
        {
            // Floating text placed 4 units over the user's body.
            if (Body != null)
                FloatNumber.Show(text, tone, FloatNumber.OverHead(Body, 4f), Body);
        }
    }
}
