/*
 * Spawn builds a separate sprite object that copies the source's frame, anchor, layer and world
 * scale, tints it violet and attaches an AfterimageFx that owns the fade. Each frame, Update
 * lowers the alpha and destroys the object once its life has run out.
 */
using UnityEngine;
using HarmonyLib;
using CrawlFurther.Util;

namespace CrawlFurther.Monsters
{
    // a violet copy of a sprite, set just behind it, that fades out over its life
    public class AfterimageFx : MonoBehaviour
    {
        public static void Spawn(exSprite src, Vector3 pos, float life)
        {
            if (src == null || src.atlas == null) return;
            var go = new GameObject("ModAfterimage") { layer = src.gameObject.layer,
                                      transform = { position = pos + new Vector3(0f, 0f, 0.5f), localScale = src.transform.lossyScale } };
            go.AddComponent<MeshFilter>(); go.AddComponent<MeshRenderer>();
            var spr = go.AddComponent<exSprite>(); spr.anchor = src.anchor;
            spr.SetSprite(src.atlas, src.index, false);
            var fx = go.AddComponent<AfterimageFx>(); fx.m_life = life; fx.m_spr = spr;
            fx.m_col = new Color(0.45f, 0.25f, 0.75f, 0.75f);
            spr.color = fx.m_col;
        }

        private float m_life = 0.6f, m_t;
        private exSprite m_spr;
        private Color m_col;
        private void Update()
        {
            m_t += Time.deltaTime;
            // alpha falls linearly from 0.75: with life 0.6, after 0.3s it is 0.75 * 0.5 = 0.375,
            // and Clamp01 holds it at zero past the end.
            if (m_spr != null) m_spr.color = new Color(m_col.r, m_col.g, m_col.b, m_col.a * Mathf.Clamp01(1f - m_t / m_life));
            if (m_t >= m_life) Destroy(gameObject);
        }
    }
}
