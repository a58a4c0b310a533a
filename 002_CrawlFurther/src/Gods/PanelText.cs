/*
 * Keeps a wrapped text within MaxLines by shrinking its TextMesh character size from the base in
 * steps of 0.06 and rewrapping the GUIText's m_originalText at each size. Fit adds the component
 * and fits at once; OnEnable flags a refit that LateUpdate carries out.
 */
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Gods
{
    /// <summary>
    /// A wrapped GUIText that keeps to its maximum line count: the font shrinks in steps, down to MinScale.
    ///
    /// The text is rewrapped from the GUIText's original string at each size.
    /// </summary>
    public class PanelText : MonoBehaviour
    {
        public const int DefaultMaxLines = 4;
        public int MaxLines = DefaultMaxLines;

        public const float MinScale = 0.7f;
        const float Step = 0.06f;

        GUIText m_text;
        TextMesh m_mesh;
        /// <summary>
        /// Read once from the mesh; every scale is relative to it.
        /// </summary>
        float m_base = -1f;
        bool m_refit;

        /// <summary>
        /// Fits it now, and again whenever it is enabled.
        /// </summary>
        public static void Fit(GUIText g, int maxLines = DefaultMaxLines)
        {
            if (g == null)
                return;
            PanelText fit = g.GetComponent<PanelText>() ?? g.gameObject.AddComponent<PanelText>();
            fit.MaxLines = Mathf.Max(1, maxLines);
            fit.Refit();
        }

        void Init()
        {
            if (m_text != null)
                return;
            m_text = GetComponent<GUIText>();
            m_mesh = GetComponent<TextMesh>();
            if (m_mesh != null && m_base < 0f)
                m_base = m_mesh.characterSize;
        }

        void OnEnable() => m_refit = true;

        void LateUpdate()
        {
            if (!m_refit)
                return;
            m_refit = false;
            Refit();
        }

        void Refit()
        {
            Init();
            // Needs both a GUIText and a TextMesh on this object; otherwise nothing happens.
            if (m_text == null || m_mesh == null)
                return;

            // Inactive: back to base size, and fit again once enabled.
            if (!gameObject.activeInHierarchy)
            {
                // While inactive, the text goes back to base size and a refit stays pending.
                Size(1f);
                m_refit = true;
                return;
            }

            string o = R.Get<string>(m_text, "m_originalText");
            // Without text or a wrap width the size returns to base, and the text is set again
            // only if the size changed.
            if (string.IsNullOrEmpty(o) || m_text.GetWrapWidth() <= 0f)
            {
                if (Size(1f))
                    m_text.SetText(o ?? string.Empty);
                return;
            }

            // Each fit starts from base size, so a shorter text can grow back.
            if (Size(1f))
                m_text.SetText(o);
            // Scales tried are 0.94, 0.88, 0.82, 0.76 and 0.70; the 0.001 tolerance keeps float
            // drift from skipping 0.70. A text still too long at 0.70 stays at that size.
            for (float scale = 1f - Step; Lines(m_mesh.text) > MaxLines && scale >= MinScale - 0.001f; scale -= Step)
            {
                Size(scale);
                m_text.SetText(o);
            }
        }

        bool Size(float scale)
        {
            float target = m_base * scale;
            // Returns false when already at the target, which lets callers skip rewrapping; a real
            // change also clears the GUIText's m_textWrapper.
            if (Mathf.Abs(m_mesh.characterSize - target) < 0.0001f)
                return false;
            m_mesh.characterSize = target;
            R.Set(m_text, "m_textWrapper", null);
            return true;
        }

        static int Lines(string s)
        {
            // Counts newline-separated lines; an empty text counts as 0.
            if (string.IsNullOrEmpty(s))
                return 0;
            int n = 1;
            for (int i = 0; i < s.Length; i++)
                if (s[i] == '\n')
                    n++;
            return n;
        }

    }
}
