/*
 * Hooks the pause menu and the player portraits through Harmony postfixes. When the pause menu
 * starts, pause tips are injected; when it receives its tips message, a tips state machine sitting
 * on its "Back" state is sent back to state 0. PauseTipsNav reads up and down input each frame and
 * moves between whole topics instead of single states, using an array that gives the topic of each
 * state. Both portrait setups attach the same corner gem, and PauseTopic carries one topic's text.
 */
using System;
using BepInEx;
using CrawlFurther.Art;
using CrawlFurther.Compat;
using CrawlFurther.Gods;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.UI
{
    [HarmonyPatch(typeof(MenuPause), "Start")]
    internal static class Patch_PauseTipsInject
    {
        private static void Postfix(MenuPause __instance)
        {
            // An exception here is logged as an error and goes no further, so it cannot escape the
            // patched Start.
            try
            {
                PauseTips.Inject(__instance);
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogError("Pause tips inject failed: " + e);
            }
        }
    }

    [HarmonyPatch(typeof(MenuPause), "MsgTips")]
    internal static class Patch_PauseTipsReopen
    {
        private static void Postfix(MenuPause __instance)
        {
            try
            {
                MenuStateMachine sm = R.Get<MenuStateMachine>(__instance, "m_tips");
                // A negative state is skipped; only the state named "Back" is reset, so reopening
                // the tips after leaving them through Back starts again at the first page.
                if (sm != null && sm.GetState() >= 0 && sm.GetStateName() == "Back")
                {
                    sm.SetState(0);
                }
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Pause tips reopen: " + e.Message); }
        }
    }

    public class PauseTipsNav : MonoBehaviour
    {
        private MenuStateMachine m_sm;
        /// <summary>
        /// Topic index per state machine state; a negative entry marks a state that is not a topic
        /// page, and Update ignores it.
        /// </summary>
        private int[] m_topic;
        /// <summary>
        /// -1 means input from any player is read, not input from one player.
        /// </summary>
        private int m_player = -1;

        public void Setup(MenuStateMachine sm, int player, int[] topicOfState)
        {
            m_sm = sm;
            m_player = player;
            m_topic = topicOfState;
        }

        /// <summary>
        /// Any exception from the input query counts as the key not being pressed.
        /// </summary>
        private bool Down(eInput i)
        {
            try { return m_player >= 0 ? SystemInput.InputDown(i, m_player) : SystemInput.InputDown(i); }
            catch { return false; }
        }

        /// <summary>
        /// Walks back while the previous state has the same topic, giving the topic's first state;
        /// with topics {0,0,1,1,1,2}, FirstOf(4) is 2.
        /// </summary>
        private int FirstOf(int state)
        {
            while (state > 0 && m_topic[state - 1] == m_topic[state]) state--;
            return state;
        }

        private void Update()
        {
            if (m_sm == null || m_topic == null) return;
            int cur = m_sm.GetState();
            // Does nothing outside the topic array or on a non-topic state.
            if (cur < 0 || cur >= m_topic.Length || m_topic[cur] < 0) return;
            if (Down(eInput.InputDown))
            {
                // Skips past every remaining state of the current topic; with {0,0,1,1,1,2} and
                // cur 2, next becomes 5.
                int next = cur;
                while (next < m_topic.Length && m_topic[next] == m_topic[cur]) next++;
                // next may pass the end of the topic array and still be taken if the machine has
                // more states, but never past its state count.
                if (next < m_sm.m_states.Count) m_sm.SetState(next);
            }
            else if (Down(eInput.InputUp))
            {
                // From cur 4 in {0,0,1,1,1,2}, first is 2 and the move goes to FirstOf(1), which
                // is 0; on the first topic (first 0) Up does nothing.
                int first = FirstOf(cur);
                if (first > 0) m_sm.SetState(FirstOf(first - 1));
            }
        }
    }

    // A topic: its god, a header with a subtitle under it, and any number of paragraphs.
    public class PauseTopic
    {
        public readonly string id;
        public readonly string god;
        public readonly string header;
        public readonly string subtitle;
        public readonly string[] paras;
        public PauseTopic(string id, string god, string header, string subtitle, string[] paras)
        {
            this.id = id; this.god = god; this.header = header; this.subtitle = subtitle; this.paras = paras;
        }
    }

    [HarmonyPatch(typeof(Player), "SetupPortrait")]
    internal static class Patch_PortraitGem
    {
        /// <summary>
        /// Harmony binds portraitSprite to the patched method's argument of the same name.
        /// </summary>
        private static void Postfix(exSprite portraitSprite)
        {
            PortraitGem.Attach(portraitSprite);
        }
    }

    /// <summary>
    /// The running-animation portrait gets the same gem as the still portrait.
    /// </summary>
    [HarmonyPatch(typeof(Player), "SetupPortraitAnimRun")]
    internal static class Patch_PortraitRunGem
    {
        private static void Postfix(exSprite portraitSprite)
        {
            PortraitGem.Attach(portraitSprite);
        }
    }

    internal static class PortraitGem
    {
        internal static void Attach(exSprite portrait)
        {
            // A failure to attach the gem is only logged as a warning.
            try { ModMark.Follow(portrait, GemCorner.Art); }
            catch (Exception e) { FurtherCore.Log.LogWarning("Portrait gem: " + e.Message); }
        }
    }
}
