/*
 * Listens for one new binding at a time on a MenuInputBinding's hold screen. For attaches or
 * reuses the listener and reads the binding's hold text, hold bar and narrow flag by reflection.
 * Begin resets the per-run state, swaps the title for "GHOST", builds the shared key and pad
 * tables on first use, and draws. Update then runs each frame through cancel, fresh-press
 * detection, hold timing and Draw. Finish marks the frame the run ended, and Complete on a later
 * frame restores the title and calls the done callback; OnDisable ends a run without calling it.
 */
using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;

namespace CrawlFurther.Ghosts
{
    // What waits for a pressed key or button to become a ghost binding. While
    // it's on, the hold meter counts the hold, and a press that's already
    // taken is refused with its reason instead; holding the new key for 0.5s
    // takes it over, letting go without that starts over, and back cancels.
    public class GhostBindListener : MonoBehaviour
    {
        /// <summary>
        /// Marks "nothing pressed". Key codes are positive and pad codes are ±(control type + 1),
        /// so neither can ever equal int.MinValue.
        /// </summary>
        private const int None = int.MinValue;
        /// <summary>
        /// Seconds of unscaled time a press must stay down before it is taken.
        /// </summary>
        private const float HOLD = 0.5f;
        /// <summary>
        /// How far past zero a pad control's value must go to count as pressed; checking both signs
        /// lets a stick pushed either way count.
        /// </summary>
        private const float TRIG = 0.65f;
        /// <summary>
        /// Widest refusal line, as measured by PauseTips.Width, before Split breaks it.
        /// </summary>
        private const int MaxCols = 44;

        private TextMesh m_hold;
        private TextMesh m_title;
        private GUIBar m_bar;
        /// <summary>
        /// Captured on the first Begin only, so a second Begin while the title reads "GHOST"
        /// doesn't save "GHOST" as the text to put back.
        /// </summary>
        private string m_titleWas;
        private bool m_narrow;
        private bool m_anyBack;
        private bool m_active;
        private int m_cid;
        private string m_who;
        private Action<bool> m_done;
        /// <summary>
        /// The press being timed: a KeyCode value for keyboards, or a signed pad code from
        /// FreshPad.
        /// </summary>
        private int m_pressed = None;
        private float m_held;
        /// <summary>
        /// -1 while listening; otherwise the frame Finish ran on, and Update waits for a later
        /// frame to call Complete.
        /// </summary>
        private int m_finishFrame = -1;
        private bool m_result;
        private string m_refused;
        private float m_refusedAt;
        /// <summary>
        /// Shared by every listener and built once, on the first Begin.
        /// </summary>
        private static KeyCode[] s_keys;
        private static InputControlType[] s_controls;

        public bool Active
        {
            get { return m_active; }
        }

        public static GhostBindListener For(MenuInputBinding mib)
        {
            // A null binding gives no listener.
            if (mib == null)
            {
                return null;
            }
            // The existing component is reused, so repeated calls never stack listeners; the
            // references below are read again on each call.
            GhostBindListener l = mib.GetComponent<GhostBindListener>()
                ?? mib.gameObject.AddComponent<GhostBindListener>();
            l.m_hold = Util.R.Get<TextMesh>(mib, "m_textHold");
            l.m_bar = Util.R.Get<GUIBar>(mib, "m_barHold");
            l.m_narrow = Util.R.Get<bool>(mib, "m_narrow");
            Transform title = mib.transform.Find("TextTitle");
            // Without a "TextTitle" child, Begin and RestoreTitle leave the title alone.
            l.m_title = title != null ? title.GetComponent<TextMesh>() : null;
            return l;
        }

        // cid is the device to listen on, who names them for the messages.
        // anyBack lets any device's back button end it.
        public void Begin(int cid, string who, bool anyBack, Action<bool> done)
        {
            m_cid = cid;
            m_who = who;
            m_anyBack = anyBack;
            m_done = done;
            // Clears whatever a previous run left, including a pending finish that would otherwise
            // complete this new run at once.
            m_pressed = None;
            m_held = 0;
            m_refused = null;
            m_finishFrame = -1;
            m_active = true;
            if (m_title != null)
            {
                if (m_titleWas == null)
                {
                    m_titleWas = m_title.text;
                }
                m_title.text = "GHOST";
            }
            if (s_keys == null)
            {
                List<KeyCode> keys = new List<KeyCode>();
                foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
                {
                    // Escape is left out because it always cancels. The Contains check keeps each
                    // value once if the enum lists a value under more than one name.
                    if ((int)k > 0 && (int)k < GhostControls.KeyLimit && k != KeyCode.Escape
                        && !keys.Contains(k))
                    {
                        keys.Add(k);
                    }
                }
                s_keys = keys.ToArray();
                List<InputControlType> controls =
                    new List<InputControlType>();
                foreach (InputControlType c in Enum.GetValues(
                    typeof(InputControlType)))
                {
                    // None and Count aren't real controls, so they are skipped.
                    if (c == InputControlType.None
                        || c == InputControlType.Count)
                    {
                        continue;
                    }
                    if (!controls.Contains(c))
                    {
                        controls.Add(c);
                    }
                }
                s_controls = controls.ToArray();
            }
            // Drawing here shows the prompt before the first Update.
            Draw();
        }

        private void Update()
        {
            if (!m_active)
            {
                return;
            }
            try
            {
                // Input is skipped while a finish is pending, so the press that ended the run
                // isn't read again before Complete.
                if (m_finishFrame >= 0)
                {
                    if (Time.frameCount > m_finishFrame)
                    {
                        Complete();
                    }
                    return;
                }
                if (CancelPressed())
                {
                    Finish(false);
                    return;
                }
                bool pad = GhostControls.IsPad(m_cid);
                InputDevice dev = pad ? GhostControls.Device(m_cid) : null;
                // A pad that has gone away ends the run as a failure.
                if (pad && dev == null)
                {
                    Finish(false);
                    return;
                }
                if (m_pressed == None)
                {
                    int code = pad ? FreshPad(dev) : FreshKey();
                    if (code != None)
                    {
                        // A refused press leaves m_pressed at None, so the player has to press
                        // something else; the reason stays on screen for about 2 seconds.
                        string taken = GhostControls.Refuse(m_cid, code);
                        if (taken != null)
                        {
                            m_refused = taken;
                            m_refusedAt = Time.unscaledTime;
                        }
                        else
                        {
                            m_pressed = code;
                            m_held = 0;
                            m_refused = null;
                        }
                    }
                }
                else if (pad ? Held(dev, m_pressed)
                         : Input.GetKey((KeyCode)m_pressed))
                {
                    // Unscaled time keeps the hold working when the game is paused. At 60 fps each
                    // frame adds about 0.0167, so about 30 frames reach HOLD.
                    m_held += Time.unscaledDeltaTime;
                    if (m_held >= HOLD)
                    {
                        // The binding is stored before Finish, so it is in place before done runs.
                        GhostControls.Choose(m_cid, m_pressed);
                        Finish(true);
                        return;
                    }
                }
                else
                {
                    // Let go too early: the timing starts over and the next fresh press is
                    // awaited.
                    m_pressed = None;
                    m_held = 0;
                }
                if (m_refused != null && Time.unscaledTime - m_refusedAt > 2)
                {
                    m_refused = null;
                }
                Draw();
            }
            catch (Exception e)
            {
                // Any exception ends the run as a failure, so the menu isn't left waiting.
                FurtherCore.Log.LogWarning("Ghost button menu: " + e.Message);
                Finish(false);
            }
        }

        private bool CancelPressed()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                return true;
            }
            // With anyBack, back on any device cancels; otherwise only device m_cid's back button
            // does.
            return m_anyBack
                ? SystemInput.InputDown(eInput.Back)
                : SystemInput.InputDown(eInput.Back, (eController)m_cid);
        }

        private int FreshKey()
        {
            // Scanning the table only happens on a frame with some key down; if several go down at
            // once, the first in table order wins.
            if (!Input.anyKeyDown)
            {
                return None;
            }
            foreach (KeyCode k in s_keys)
            {
                if (Input.GetKeyDown(k))
                {
                    return (int)k;
                }
            }
            return None;
        }

        private int FreshPad(InputDevice dev)
        {
            foreach (InputControlType type in s_controls)
            {
                if (!dev.HasControl(type))
                {
                    continue;
                }
                InputControl c = dev.GetControl(type);
                float now = c.Value;
                float last = c.LastValue;
                // Edge test: the control must cross TRIG on this frame. Adding 1 keeps the sign
                // meaningful even for a type of 0; for example type 5 gives 6 when pushed positive
                // and -6 when pushed negative.
                if (now > TRIG && last <= TRIG)
                {
                    return (int)type + 1;
                }
                if (now < -TRIG && last >= -TRIG)
                {
                    return -((int)type + 1);
                }
            }
            return None;
        }

        private static bool Held(InputDevice dev, int code)
        {
            // Reverses FreshPad's encoding: -6 gives type 5, read in the negative direction.
            InputControl c = dev.GetControl((InputControlType)(Mathf.Abs(code)
                - 1));
            // A control the device lacks counts as released, which resets the hold.
            if (c == null || c == InputControl.Null)
            {
                return false;
            }
            return code >= 0 ? c.Value > TRIG : c.Value < -TRIG;
        }

        private void Draw()
        {
            // The current binding's name, shown as what back keeps.
            string now = GhostControls.NameOf(m_cid);
            if (m_hold != null)
            {
                m_hold.text = Text(m_narrow, m_who, now, m_refused);
            }
            if (m_bar != null)
            {
                // Fill fraction: 0.25s held gives 0.5, and a finished hold caps at 1.
                m_bar.SetValue(m_pressed == None ? 0
                    : Mathf.Clamp01(m_held / HOLD));
            }
        }

        // What the holding and refusing screens say. A narrow button column
        // gets shorter lines; a refusal that won't fit the column splits at
        // its last " is "/" has " instead of clipping.
        public static string Text(bool narrow, string who, string now,
            string refused)
        {
            if (narrow)
            {
                if (refused == null)
                {
                    return "Hold\nghost button\n\nback keeps\n" + now;
                }
                return Split(refused) + "\n\nhold another";
            }
            if (refused != null)
            {
                return refused + "\n(hold another)";
            }
            return "Hold " + (who != null ? who + " " : "") + "ghost button\n"
                + "(back keeps " + now + ")";
        }

        private static string Split(string s)
        {
            if (UI.PauseTips.Width(s, false) <= MaxCols)
            {
                return s;
            }
            // The split drops the space before the word, so "A is taken" becomes "A" over "is
            // taken". With no " is " or " has " after the first character, the text is returned
            // unchanged.
            int at = s.LastIndexOf(" is ", StringComparison.Ordinal);
            if (at < 0)
            {
                at = s.LastIndexOf(" has ", StringComparison.Ordinal);
            }
            return at > 0 ? s.Substring(0, at) + "\n" + s.Substring(at + 1)
                : s;
        }

        private void Finish(bool ok)
        {
            // The bar shows the outcome for this frame; Complete runs on the
            // next one and puts the title back.
            m_result = ok;
            // Recording the frame defers Complete, so this frame's bar value stays on screen.
            m_finishFrame = Time.frameCount;
            m_pressed = None;
            m_held = 0;
            if (m_bar != null)
            {
                m_bar.SetValue(ok ? 1f : 0f);
            }
        }

        private void Complete()
        {
            m_active = false;
            m_finishFrame = -1;
            RestoreTitle();
            // m_done is cleared before the call, so a callback that calls Begin again keeps its
            // new callback.
            Action<bool> done = m_done;
            m_done = null;
            if (done != null)
            {
                done(m_result);
            }
        }

        private void RestoreTitle()
        {
            if (m_title != null && m_titleWas != null)
            {
                m_title.text = m_titleWas;
            }
        }

        private void OnDisable()
        {
            // A run abandoned by disabling never calls done, but the title is still put back.
            if (!m_active)
            {
                return;
            }
            m_active = false;
            m_finishFrame = -1;
            m_done = null;
            RestoreTitle();
        }
    }
}
