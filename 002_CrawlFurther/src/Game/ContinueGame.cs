/*
 * Replaces the run-ending call BossEncounter.SaveAndQuit with a Continue or End prompt when a boss
 * fight ends and a human is playing on the host. The Harmony prefix asks Intercept whether to take
 * the end, and Intercept shows the prompt and returns true, so the original call is skipped.
 * Continuing after a win counts the win once, raises the allowed boss tries and walks the hero
 * back through the portal in a coroutine. Continuing after a loss replays the game's hero-killed
 * sequence with the hero and hit recorded by the final-death patch. Ending calls SaveAndQuit again
 * with PassThrough set, so the prefix lets that call run; the run-wide static state lasts until
 * Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using CrawlFurther.Compat;
using CrawlFurther.UI;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CrawlFurther.Game
{
    // Offers to keep playing when a boss fight would end the run.
    //
    // The end of a run is one call, BossEncounter.SaveAndQuit(won). After a
    // won fight the players may continue with more boss tries, or end the
    // game there with the win counted. If a later try is lost, they may
    // continue again, or end the run with the last winner's win standing.
    public static class ContinueGame
    {
        /// <summary>
        /// Prompt strings; WonText and OutText take the player name from Name as {0}.
        /// </summary>
        internal const string Title = "_Keep playing?_";
        internal const string WonText = "{0} beat the boss. Continue to play on with two more tries at the boss, or end the game here.";
        internal const string OutText = "No one has beaten the boss again. Continue with two more tries at the boss, or end the game here. {0} keeps the win.";
        internal const string ContinueLabel = "Continue";
        internal const string EndLabel = "End game";

        // Set while End calls SaveAndQuit itself, so the patch lets it through.
        internal static bool PassThrough;

        // Extra boss tries granted when you chose to play on.
        public static int ExtraBossAttempts = 2;

        // Offer to continue when a boss fight ends the run.
        public static bool Enabled = true;

        // How many extra game sequences you have played on.
        public static int Continues { get; private set; }

        // The hero who won the last boss fight.
        public static PlayerData LastWinner { get; private set; }

        /// <summary>
        /// Clears all run state. Stale Continues, LastWinner and last dead hero from a previous run
        /// would otherwise let a lost fight in a new run pass the checks in Intercept.
        /// </summary>
        internal static void Reset()
        {
            Continues = 0;
            LastWinner = null;
            s_winsCounted.Clear();
            s_lastDeadHero = null;
            s_lastDeadHeroHit = null;
        }

        // Players whose win has already been counted this run. One game can
        // reach the counting code more than once; this keeps it to one count.
        private static readonly HashSet<int> s_winsCounted = new HashSet<int>();
        /// <summary>
        /// Returns false the first time a player's Id is seen and true after that, because
        /// HashSet.Add returns false for a duplicate: Id 3 gives false, then true. A null player
        /// reports false and is not recorded.
        /// </summary>
        internal static bool WinCounted(PlayerData pd)
        {
            return pd != null && !s_winsCounted.Add(pd.Id);
        }

        /// <summary>
        /// Decides whether the prompt may be shown at all. Any exception while asking the game's
        /// systems is logged and counts as no offer, so the game ends its own way.
        /// </summary>
        private static bool Offered()
        {
            if (!Enabled) return false;
            try
            {
                // A guest's game is the host's decision.
                if (CompatOnline.IsClient) return false;

                if (SystemGame.GetIsTutorialMatch()) return false;
                if (SystemTutorial.GetActive()) return false;
                if (SystemMenu.GetChallengeMode() || SystemMenu.GetAttractMode()) return false;

                // Only when a human is at the table.
                for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
                {
                    // Scans every player slot, and one active human is enough. A table of bots
                    // alone gets false, and the run ends normally.
                    PlayerData pd = SystemPlayers.GetPlayer(i);
                    if (pd != null && pd.IsActive && pd.IsHuman) return true;
                }
            }
            catch (Exception ex) { FurtherCore.Log.LogWarning("ContinueGame: " + ex.Message); }
            return false;
        }

        // Called from the SaveAndQuit prefix. Returns true when we took the end.
        internal static bool Intercept(BossEncounter enc, bool won)
        {
            // Returning false leaves SaveAndQuit to run as the game has it.
            if (!Offered()) return false;

            if (won)
            {
                // The winner is read from the level's hero record, and without one nothing is
                // offered.
                PlayerData winner = SystemLevel.GetHeroPlayerData();
                if (winner == null) return false;

                // Stored before the prompt is answered, so that a later loss can name this player
                // and EndAsLastWin can make them the hero again.
                LastWinner = winner;
                Ask(string.Format(WonText, Name(winner)),
                    () => ContinueAfterWin(enc, winner),
                    () => End(enc, true));
                return true;
            }

            // A lost game: a run remains only if someone won an earlier one,
            // and that someone is still at the table.
            if (Continues == 0 || LastWinner == null || !LastWinner.IsActive
                || s_lastDeadHero == null)
            {
                // Continues == 0 means no continue has happened yet, so this loss is the run's
                // real end. A null s_lastDeadHero means no final death was recorded, so there is
                // nothing to replay.
                return false;
            }

            // Continue replays the lost fight's sequence with more tries, and End hands the win
            // back to LastWinner.
            Ask(string.Format(OutText, Name(LastWinner)),
                () => ContinueAfterLoss(enc),
                () => EndAsLastWin(enc));
            // True tells the prefix to skip the original end, and the run now waits on the
            // prompt's callbacks.
            return true;
        }

        // Called from the patch: the hero and the hit of the final death sequence.
        internal static void OnFinalHeroDeath(Player hero, DamageInfo hit)
        {
            // Overwritten on every final death, so only the latest is replayed. Reset and
            // ContinueAfterLoss clear it.
            s_lastDeadHero = hero;
            s_lastDeadHeroHit = hit;
        }
        private static string Name(PlayerData pd)
        {
            // Falls back to a fixed name when the name is empty or reading it throws, which
            // includes a null player.
            try { return string.IsNullOrEmpty(pd.Name) ? "The hero" : pd.Name; }
            catch { return "The hero"; }
        }

        private static void Ask(string text, Action onContinue, Action onEnd)
        {
            // Each button callback is wrapped in Safe, so an exception from continuing or ending
            // is logged instead of escaping into the menu code.
            Singleton<SystemMenu>.Get.ShowPrompt(Title, text, ContinueLabel,
                delegate { Safe(onContinue); }, EndLabel,
                delegate { Safe(onEnd); }, -1, null);
        }
        private static void Safe(Action a)
        {
            // Logs the whole exception text, stack trace included, and swallows it.
            try { a(); }
            catch (Exception ex) { FurtherCore.Log.LogError("ContinueGame: " + ex); }
        }

        private static void AddTries()
        {
            // The count rises before the log line below, so the first continue logs as (1).
            Continues++;
            ChaosMode.OnContinue();
            // Adds to the current limit rather than setting it. With ExtraBossAttempts 2, a limit
            // of 3 becomes 5, and a second continue makes it 7.
            SystemMenu.SetBossAttemptsAllowed(SystemMenu.GetBossAttemptsAllowed() + ExtraBossAttempts);
            FurtherCore.Log.LogInfo("Game continued (" + Continues + "): "
                + SystemPlayers.GetTotalBossAttempts() + " of " + SystemMenu.GetBossAttemptsAllowed() + " boss tries used");
        }

        /// <summary>
        /// PassThrough is set around the call, so the prefix returns at once instead of
        /// intercepting again. The finally clears it even if the invoke throws, so later ends are
        /// still offered.
        /// </summary>
        private static void End(BossEncounter enc, bool won)
        {
            PassThrough = true;
            try
            {
                // An exception inside SaveAndQuit reaches the caller wrapped in a
                // TargetInvocationException.
                AccessTools.Method(typeof(BossEncounter), "SaveAndQuit")
                    .Invoke(enc, new object[] { won });
            }
            finally { PassThrough = false; }
        }

        // The members of the game this relies on. A rename fails here, at
        // startup, instead of at the end of a game.
        internal static void SelfCheck(Action<string> bad, Action<string> note)
        {
            // Each missing name is reported through bad, and the check goes on with the rest.
            string[] encFields = { "m_heroKilled", "m_encounterActive", "m_portal", "m_teleportPosition",
                "m_teleportRoom", "m_playerExitPortalOffset", "m_playerEnterPortalAnim",
                "m_playerExitPortalAnim", "m_destroyOnEncounterEnd", "m_playerDeathAnims" };
            foreach (string f in encFields)
                if (AccessTools.Field(typeof(BossEncounter), f) == null) bad("BossEncounter." + f + " not found");
            foreach (string m in new[] { "SaveAndQuit", "CoroutineHeroKilledSequence", "CoroutineHeroKilledFinalSequence" })
                if (AccessTools.Method(typeof(BossEncounter), m) == null) bad("BossEncounter." + m + " not found");
            if (AccessTools.Field(typeof(SystemLevel), "m_heroPlayerData") == null) bad("SystemLevel.m_heroPlayerData not found");
            if (AccessTools.Field(typeof(PlayerData), "m_isHero") == null) bad("PlayerData.m_isHero not found");
            // The note states the setting as it is at the time of this call.
            note(Enabled ? "on: a won game offers to continue with " + ExtraBossAttempts + " more boss tries" : "off");
        }

        /// <summary>
        /// Runs from the Continue button after a win, in this order: count the win, add tries, then
        /// start the portal walk.
        /// </summary>
        private static void ContinueAfterWin(BossEncounter enc, PlayerData winner)
        {
            // The win counts here, once: human wins only, and not while
            // unlocks are excluded.
            if (winner.IsHuman && !UnlockHooks.Excluded() && !WinCounted(winner))
            {
                // WinCounted is last in the condition. A bot win or an excluded run therefore
                // never records the Id, and a later counted human win by that player can still
                // count once.
                Unlocks.Count("HeroWins", 1);
                Unlocks.Save();
            }
            AddTries();
            R.Set(enc, "m_heroKilled", true);
            // The coroutine runs on the level object, not on this callback. The game goes on once
            // it reaches Finish.
            Singleton<SystemLevel>.Get.StartCoroutine(BackThroughPortal(enc, winner));
        }

        // Back through the portal as the win sequence would have done it,
        // with the game going on afterwards instead of ending.
        private static IEnumerator BackThroughPortal(BossEncounter enc, PlayerData heroPd)
        {
            // Skips one frame, so the teardown begins on the frame after the button was pressed.
            yield return null;

            // The hero object is taken before OnEncounterEnded is called.
            GameObject heroGo = heroPd.GameObject;
            Singleton<SystemPlayers>.Get.OnEncounterEnded();
            GUIGame gui = SystemLevel.GetGUI();
            gui.Hide("Boss", false);

            // Clear away the bodies of the other dead players.
            for (int n = 0; n < SystemPlayers.GetMaxPlayers(); n++)
            {
                PlayerData other = SystemPlayers.GetPlayer(n);
                // Only dead players other than the hero that still have a body are despawned.
                // Living players stay where they are.
                if (other == null || other == heroPd || other.IsAlive || other.GameObject == null) continue;
                other.GameObject.Despawn();
            }
            Singleton<SystemPlayers>.Get.UnassignBossOnlyBots();

            // Without a hero object the walk is skipped, but the encounter is still marked over
            // and the continue announced.
            if (heroGo == null) { Finish(enc); yield break; }

            Health health = heroGo.GetComponent<Health>();
            if (health != null) health.StopInvincibility("bossdead");
            exSpriteAnimation anim = heroGo.GetComponent<exSpriteAnimation>();

            exSpriteAnimClip enterAnim = R.Get<exSpriteAnimClip>(enc, "m_playerEnterPortalAnim");
            exSpriteAnimClip exitAnim = R.Get<exSpriteAnimClip>(enc, "m_playerExitPortalAnim");

            heroGo.SendMessage("MsgEnterPortal", SendMessageOptions.DontRequireReceiver);
            SystemAudio.StopMusic(3f);

            // Waits for the enter clip, for at most about 3 seconds (see PlayAndWait).
            yield return PlayAndWait(anim, enterAnim);

            GameObject portal = R.Get<GameObject>(enc, "m_portal");
            // Without a portal the hero lands at the encounter's teleport position; with one, at
            // the portal plus the exit offset.
            Vector3 exit = R.Get<Vector2>(enc, "m_teleportPosition");
            if (portal != null)
            {
                Vector3 offset = R.Get<Vector2>(enc, "m_playerExitPortalOffset");
                // The offset is mirrored for a hero with negative x scale: an offset of (1.5, 0)
                // becomes (-1.5, 0).
                if (heroGo.transform.localScale.x < 0f) offset.x = -offset.x;
                exit = portal.transform.position + offset;
            }

            Renderer rend = heroGo.GetComponent<Renderer>();
            // The hero stays hidden through the move and the room change, and shows again a
            // quarter second later, before the exit clip.
            if (rend != null) rend.enabled = false;
            heroGo.transform.position = exit;

            gui.Show("BossPermanant");
            Singleton<SystemLevel>.Get.OnTeleportToRoom(R.Get<Room>(enc, "m_teleportRoom"));

            if (portal != null)
                portal.SendMessage(AnimStateMachine.STR_MSGSETSTATE, "TeleportBack", SendMessageOptions.DontRequireReceiver);

            List<GameObject> dying = R.Get<List<GameObject>>(enc, "m_destroyOnEncounterEnd");
            // Iterates a copy made by ToArray, so despawning cannot disturb iteration over the
            // list itself.
            if (dying != null)
                foreach (GameObject go in dying.ToArray())
                    if (go != null) go.Despawn();

            yield return null;
            yield return new WaitForSeconds(0.25f);
            if (rend != null) rend.enabled = true;
            yield return PlayAndWait(anim, exitAnim);

            heroGo.SendMessage("MsgExitPortal", SendMessageOptions.DontRequireReceiver);
            heroGo.SendMessage("MsgShowHealth", true, SendMessageOptions.DontRequireReceiver);
            gui.Show("Boss");
            gui.HideHeroStats();

            if (portal != null) portal.SendMessage("MsgSetState", "Disabled", SendMessageOptions.DontRequireReceiver);
            // Finish runs on both paths of the walk, the normal one and the one without a hero
            // object.
            Finish(enc);
        }

        /// <summary>
        /// Adds and plays the clip, then waits while it still plays, capped at 3 seconds of game
        /// time so a clip that keeps playing cannot hold the walk. A null animation or clip returns
        /// at once.
        /// </summary>
        private static IEnumerator PlayAndWait(exSpriteAnimation anim, exSpriteAnimClip clip)
        {
            if (anim == null || clip == null) yield break;
            anim.AddAnimation(clip);
            anim.Play(clip.name);
            yield return null;
            float t = 0f;
            while (anim != null && anim.IsPlaying(clip.name) && t < 3f)
            {
                t += Time.deltaTime;
                yield return null;
            }
        }

        // Put the level music back, mark the encounter over and announce
        // that the game goes on.
        private static void Finish(BossEncounter enc)
        {
            SystemMain.PlayMusic(Singleton<Constants>.Get.m_musicLevel10, 0.2f);
            R.Set(enc, "m_encounterActive", false);
            GameEvents.RaiseGameContinued(Continues);
        }

        /// <summary>
        /// Set by the final-death patch and read when a lost fight asks to continue.
        /// </summary>
        private static Player s_lastDeadHero;
        private static DamageInfo s_lastDeadHeroHit;

        private static void ContinueAfterLoss(BossEncounter enc)
        {
            AddTries();
            Singleton<SystemLevel>.Get.StartCoroutine(FailedTryWayHome(enc, s_lastDeadHero, s_lastDeadHeroHit));
            // Cleared once handed to the coroutine, so the next loss needs a new final death
            // before Intercept offers to continue.
            s_lastDeadHero = null;
            s_lastDeadHeroHit = null;
        }

        private static IEnumerator FailedTryWayHome(BossEncounter enc, Player hero, DamageInfo hit)
        {
            // Run the game's own hero-killed sequence, with the death
            // animations emptied for its first frames and then restored.
            var deathAnims = R.Get<exSpriteAnimClip[]>(enc, "m_playerDeathAnims");
            // Swapped for an empty array while the sequence starts; the saved clips go back two
            // frames later.
            R.Set(enc, "m_playerDeathAnims", new exSpriteAnimClip[0]);

            MethodInfo seq = AccessTools.Method(typeof(BossEncounter), "CoroutineHeroKilledSequence");
            // Invoking a coroutine method only creates the iterator. Nothing runs until
            // StartCoroutine below.
            IEnumerator rest = (IEnumerator)seq.Invoke(enc, new object[] { hero, hit });
            Singleton<SystemLevel>.Get.StartCoroutine(rest);

            yield return null;
            yield return null;
            // Restored after two frames, so later deaths play their animations again.
            R.Set(enc, "m_playerDeathAnims", deathAnims);

            // Wait for the encounter to end.
            while (SystemLevel.GetBossEncounterActive()) yield return null;
            // Announced only once the level reports that the boss encounter is no longer active.
            GameEvents.RaiseGameContinued(Continues);
        }

        // The last winner's win stands: make that player the hero again and
        // end the run as a win.
        private static void EndAsLastWin(BossEncounter enc)
        {
            // Captured once, so the whole loop compares against the same player.
            PlayerData keep = LastWinner;
            try
            {
                SystemLevel lvl = Singleton<SystemLevel>.Get;
                for (int n = 0; n < SystemPlayers.GetMaxPlayers(); n++)
                {
                    PlayerData other = SystemPlayers.GetPlayer(n);
                    // Exactly one player is left with the hero flag set, the kept winner, and
                    // every other player's flag is cleared.
                    if (other != null) R.Set(other, "m_isHero", other == keep);
                }
                R.Set(lvl, "m_heroPlayerData", keep);
            }
            catch (Exception ex)
            {
                FurtherCore.Log.LogError("ContinueGame: could not hand the win back, the game ends the game's own way: " + ex.Message);
                // If handing the win back fails, the run ends as the loss it was.
                End(enc, false);
                return;
            }
            // Reached only when every flag and the level's hero record were set.
            End(enc, true);
        }

    }

    // The end of a game.
    [HarmonyPatch(typeof(BossEncounter), "SaveAndQuit")]
    internal static class Patch_ContinueGameEnd
    {
        private static bool Prefix(BossEncounter __instance, bool won, ref Coroutine __result, bool __runOriginal)
        {
            // A false __runOriginal means another prefix already skipped the method, so this one
            // leaves it so. PassThrough lets End's own call through.
            if (!__runOriginal || ContinueGame.PassThrough) return __runOriginal;
            try
            {
                if (!ContinueGame.Intercept(__instance, won)) return true;
                // When the end is taken, the caller gets no coroutine back.
                __result = null;
                return false;
            }
            catch (Exception ex)
            {
                FurtherCore.Log.LogError("ContinueGame: " + ex);
                // An exception in Intercept falls back to the game's own end.
                return true;
            }
        }
    }

    // Remember the hero and the hit that killed him in the final sequence,
    // so a continue after a loss can replay the hero-killed sequence.
    [HarmonyPatch(typeof(BossEncounter), "CoroutineHeroKilledFinalSequence")]
    internal static class Patch_ContinueGameFinalTry
    {
        private static void Prefix(Player hero, DamageInfo damage)
        {
            // Only records the hero and the hit; the final sequence itself runs unchanged.
            ContinueGame.OnFinalHeroDeath(hero, damage);
        }
    }
}
