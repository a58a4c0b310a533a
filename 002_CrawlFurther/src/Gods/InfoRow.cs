/*
 * Shows one or two centred lines from the line1 and line2 callbacks, or line1 alone as a wrapped
 * paragraph, re-reading the callbacks and refitting on every Refresh.
 */
using UnityEngine;

namespace CrawlFurther.Gods
{
    /// <summary>An info row: one or two centered lines shrunk to fit, or a wrapped paragraph.</summary>
    public class InfoRow : EdRow
    {
        public float wrap = 44f;
        /// <summary>A wrapped paragraph instead of two lines.</summary>
        public bool paragraph;
        public System.Func<string> line1, line2;

        TextMesh m_a, m_b;
        GUIText m_p;
        /// <summary>
        /// Base character size, taken from the first mesh fitted and shared by both lines.
        /// </summary>
        float m_size = -1f;

        public override bool Focusable => false;

        public override void Build()
        {
            if (paragraph)
            {
                m_p = ui.NewParagraph(root.transform, "Para", Vector3.zero, wrap, SlotArt.Body);
                return;
            }
            m_a = ui.NewText(root.transform, "A", Vector3.zero, SlotArt.Body, TextAnchor.MiddleCenter);
            m_b = ui.NewText(root.transform, "B", new Vector3(0f, -5.1f, 0f), SlotArt.Dim, TextAnchor.MiddleCenter);
        }

        public override void Refresh(bool focused)
        {
            if (m_p != null)
            {
                m_p.SetText(line1 != null ? line1() : "");
                // A paragraph is held to PanelText's default line count instead of being scaled by
                // width.
                PanelText.Fit(m_p);
                return;
            }
            Fit(m_a, line1 != null ? line1() : "");
            Fit(m_b, line2 != null ? line2() : "");
        }

        void Fit(TextMesh tm, string s)
        {
            if (tm == null)
                return;
            if (m_size < 0f)
                m_size = tm.characterSize;
            tm.text = s;
            float w = SlotArt.Width(s);
            // Text wider than 46 shrinks in proportion: a width of 69 gives two thirds of the base
            // size.
            tm.characterSize = w > 46f ? m_size * 46f / w : m_size;
        }
    }
}
