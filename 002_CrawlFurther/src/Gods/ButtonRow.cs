/*
 * A button row that shows a centred label with a tick sprite to its left. While its enabled test
 * fails, the label is greyed and presses are refused with ui.Deny. The label and tick take the UI
 * tier's colour and animation only when the row is both enabled and focused. Build must run before
 * Refresh, because Refresh writes to the text and tick that Build creates.
 */
using System;
using UnityEngine;

namespace CrawlFurther.Gods
{
    // the button at the bottom
    public class ButtonRow : EdRow
    {
        public string text;
        public System.Func<bool> enabled;
        public Action onPress;
        private TextMesh m_text;
        private exSprite m_tick;

        public override void Build()
        {
            m_text = ui.NewText(root.transform, "Text", new Vector3(3.5f, 0f, 0f),
                                SlotArt.Body, TextAnchor.MiddleCenter);
            m_text.text = text;
            // w is the label's width, so the tick sits 6 units left of the label's left edge,
            // measured from the text's centre at x 3.5.
            float w = SlotArt.Width(text);
            // a tick beside its text
            m_tick = SlotArt.Sprite("Tick", root.transform, new Vector3(3.5f - w / 2f - 6f, 0.5f, -0.2f),
                                    SlotArt.Clip("EdCheck", "Off", true), exPlane.Anchor.MidCenter);
        }

        /// <summary>
        /// A null enabled test counts as enabled.
        /// </summary>
        private bool On { get { return enabled == null || enabled(); } }

        public override void Refresh(bool focused)
        {
            bool on = On;
            m_text.color = !on ? new Color(0.45f, 0.4f, 0.35f)
                         : (focused ? SlotArt.Tier(ui.Tier) : SlotArt.Body);
            SlotArt.Play(m_tick, SlotArt.Clip("EdCheck", on && focused ? SlotArt.Anim(ui.Tier) : "Off",
                                              true));
        }

        public override void Press()
        {
            if (!On) { ui.Deny(); return; }
            ui.Sound(true);
            if (onPress != null) onPress();
        }

        public override bool Hover(Vector2 w)
        {
            return root != null && EdRow.Around(root.transform, 44f, 8f).Contains(w);
        }

    }
}
