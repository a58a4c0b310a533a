/*
 * Marks sprites whose atlas counts as mod art with a small gem sprite from the "ModBadgeGem"
 * sheet. A gem lives as a child object and works in one of two modes. A follow gem, made by
 * Attach, recomputes its world position every LateUpdate from its target sprite's renderer bounds
 * and sheet geometry. A pinned gem, made by AttachAt, keeps a fixed local position, and its
 * visibility comes from On and an optional follow renderer. All gems share a lazily resolved badge
 * atlas, a set of excluded sheet ids and a cache of per-frame content bounds, and every gem is
 * hidden while ModMark.Enabled is false.
 */
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.UI
{
    /// <summary>
    /// The violet art mark.
    /// </summary>
    public class ModGem : MonoBehaviour
    {
        /// <summary>
        /// The gem's own sheet is also in the excluded set, so the badge art is never marked
        /// itself.
        /// </summary>
        private const string SheetId = "ModBadgeGem";
        /// <summary>
        /// Half of the gem's side, used as an inset so that a gem centred this far from an edge
        /// stays wholly inside it.
        /// </summary>
        private const float Half = 2.5f; // 5 x 5 px
        /// <summary>
        /// Subtracted from the target's z to give the gem a z one unit below the art it marks.
        /// </summary>
        private const float InFront = 1f;

        /// <summary>
        /// Filled by Atlas() on first success; while the sheet is missing it stays null and the
        /// lookup is retried on each call.
        /// </summary>
        private static exAtlas s_atlas;
        /// <summary>
        /// Registered sheets whose atlases never count as mod art: the badge itself and the pip,
        /// lock and slot overlays, so markers are not marked; Exclude can add more.
        /// </summary>
        private static readonly HashSet<string> s_excluded =
            new HashSet<string> { SheetId, "VaultIcons", "ModVioletPip", "ModSpellPip", "ModBothPip", "SlotLockOverlay", "SlotPipSilver", "SlotPipGold",
                "SlotPipSilverLocked", "SlotPipGoldLocked" };
        /// <summary>
        /// Keyed by Key(atlas, index); a null value records a failed bounds lookup so it is not
        /// retried.
        /// </summary>
        private static readonly Dictionary<long, int[]> s_bounds = new Dictionary<long, int[]>();

        private exSprite m_target;
        private Renderer m_targetR;
        private Renderer m_r;
        private Renderer m_follow;
        private GemCorner m_corner;
        /// <summary>
        /// Optional visibility test for follow mode; when null, Place falls back to IsModArt on the
        /// target's atlas.
        /// </summary>
        private System.Func<bool> m_show;
        /// <summary>
        /// Set only by AttachAt and never cleared; it picks pinned behaviour in LateUpdate and
        /// separates pinned gems from follow gems in Find.
        /// </summary>
        private bool m_fixed;
        /// <summary>
        /// Read only in pinned mode, through FixedVisible.
        /// </summary>
        public bool On;

        public static void Exclude(string sheetId)
        {
            // Null or empty ids are ignored; adding an id twice has no effect because the set
            // keeps one copy.
            if (!string.IsNullOrEmpty(sheetId))
            {
                s_excluded.Add(sheetId);
            }
        }

        /// <summary>
        /// Runtime-built art always counts; otherwise the atlas must belong to a registered sheet
        /// that is not excluded, so an unknown atlas gives false.
        /// </summary>
        public static bool IsModArt(exAtlas atlas)
        {
            if (ModMark.IsRuntimeArt(atlas))
            {
                return true;
            }

            SpriteSheet sh = SpriteSheets.ByAtlas(atlas);
            return sh != null && !s_excluded.Contains(sh.id);
        }

        /// <summary>
        /// A SHOW test nelkul minden modart jelv.
        /// </summary>
        internal static ModGem Attach(exSprite target, GemCorner corner = GemCorner.Art, System.Func<bool> show = null)
        {
            // The atlas check comes first so that no gem object is created when the badge art
            // cannot be found.
            if (target == null || Atlas() == null)
            {
                return null;
            }

            // An active follow gem already under the target is reused and its corner and show test
            // are overwritten, so calling Attach again does not stack gems.
            ModGem mg = Find(target.transform, false) ?? Make(target.transform);
            mg.m_target = target;
            mg.m_targetR = target.GetComponent<Renderer>();
            mg.m_corner = corner;
            mg.m_show = show;
            return mg;
        }

        /// <summary>
        /// Fix hely a parenten; a follow a legfelso paran lathatosagahoz kell.
        /// </summary>
        internal static ModGem AttachAt(Transform parent, Vector3 localPos, Renderer follow)
        {
            if (parent == null || Atlas() == null)
            {
                return null;
            }

            // Only a pinned gem is looked up here, so one transform can hold a pinned gem and a
            // follow gem at the same time.
            ModGem mg = Find(parent, true) ?? Make(parent);
            mg.m_fixed = true;
            mg.m_follow = follow;
            mg.transform.localPosition = localPos;
            return mg;
        }

        internal bool Pinned
        {
            get { return m_fixed; }
        }

        private static ModGem Find(Transform parent, bool pinned)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                ModGem mg = parent.GetChild(i).GetComponent<ModGem>();
                // Inactive children are skipped, so a gem that Drop has deactivated before its
                // deferred destroy is never reused.
                if (mg != null && mg.m_fixed == pinned && mg.gameObject.activeSelf)
                {
                    return mg;
                }
            }

            return null;
        }

        /// <summary>
        /// The new child takes the parent's layer and sits at the parent's origin, showing element
        /// 0 of the badge atlas; its renderer starts disabled until LateUpdate decides to show it.
        /// </summary>
        private static ModGem Make(Transform parent)
        {
            GameObject go = new GameObject("ModGem");
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            exSprite sp = go.AddComponent<exSprite>();
            sp.anchor = exPlane.Anchor.MidCenter;
            sp.useTextureOffset = false;
            sp.SetSprite(Atlas(), 0, false);
            Renderer r = go.GetComponent<Renderer>();
            r.sharedMaterial = Atlas().material;
            r.enabled = false;
            ModGem mg = go.AddComponent<ModGem>();
            mg.m_r = r;
            return mg;
        }

        private static exAtlas Atlas()
        {
            if (s_atlas != null)
            {
                return s_atlas;
            }

            SpriteSheet sh = SpriteSheets.Get(SheetId);
            s_atlas = sh != null ? sh.atlas : null;
            return s_atlas;
        }

        private void LateUpdate()
        {
            // Covers a gem whose m_r was not set by Make.
            if (m_r == null)
            {
                m_r = GetComponent<Renderer>();
            }

            bool show = ModMark.Enabled && (m_fixed ? FixedVisible() : Place());
            // The renderer is written only when its state changes.
            if (m_r.enabled != show)
            {
                m_r.enabled = show;
            }
        }

        // A follow = a legfelso paran levo Renderer, mert a mezozsak csak a parentjukat
        // kapcsoljak. Csak a sajat On-ja mondhat nemet; a lathatosagat ha a follow latszik.
        private bool FixedVisible()
        {
            if (!On)
            {
                return false;
            }

            // With no follow renderer, a pinned gem is visible whenever On is true.
            return m_follow == null || (m_follow.enabled && m_follow.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Returns false, leaving the gem where it was, unless the target is enabled, active, has a
        /// valid atlas index and passes the show test or IsModArt. Otherwise it picks a fraction of
        /// the target's bounds and moves the gem there.
        /// </summary>
        private bool Place()
        {
            if (m_target == null || m_targetR == null || !m_targetR.enabled || !m_target.gameObject.activeInHierarchy)
            {
                return false;
            }

            if (m_target.atlas == null || m_target.index < 0)
            {
                return false;
            }

            if (m_show != null)
            {
                if (!m_show())
                {
                    return false;
                }
            }
            else if (!IsModArt(m_target.atlas))
            {
                return false;
            }

            Bounds wb = m_targetR.bounds;
            // Neither branch below applies: the default fraction puts the gem at the top-right
            // corner of the bounds.
            Vector2 uv = new Vector2(1f, 1f);
            SpriteSheet sh = SpriteSheets.ByAtlas(m_target.atlas);
            if (sh == null && ModMark.IsRuntimeArt(m_target.atlas) && m_target.index < m_target.atlas.elements.Length)
            {
                // Futasidoben keszult kep (a szurk jelv): a kep merete a maszk,
                // a bal-felso sarka elott 1 px atlatszo hatter.
                exAtlas.Element e = m_target.atlas.elements[m_target.index];
                float w = Mathf.Max(1, e.originalWidth);
                float h = Mathf.Max(1, e.originalHeight);
                // For a 20 px wide image, (20 - 1.5 - 2.5) / 20 = 0.8, so the gem's centre lands 4
                // px left of the right edge.
                uv = new Vector2((w - 1.5f - Half) / w, (h - 1.5f - Half) / h);
            }
            else if (sh != null)
            {
                // Allo manifest: elottuk 1, fuggolegesen 0,5 pixeltol alattuk/fole.
                float cw = sh.manifest.cellW;
                float ch = sh.manifest.cellH;
                if (m_corner == GemCorner.Cell)
                {
                    uv = new Vector2((cw - 1.5f - Half) / cw, (ch - 1.5f - Half) / ch);
                }
                else if (TryBounds(sh, m_target.index, Key(m_target.atlas, m_target.index), out int[] bb))
                {
                    // Right of the content box plus 1.5 px, and its far vertical edge minus 0.5
                    // px, each capped so the gem stays inside the cell; for example, with a 32 px
                    // cell, x = 4, w = 20 gives 25.5 / 32, and y = 2, h = 30 gives 31.5, which is
                    // capped to 29.5 / 32.
                    uv = new Vector2(Mathf.Min(bb[0] + bb[2] + 1.5f, cw - Half) / cw,
                        Mathf.Min(bb[1] + bb[3] - 0.5f, ch - Half) / ch);
                }
            }

            if (m_target.isHFlipped)
            {
                // Mirrors the horizontal fraction so the gem stays beside the same part of flipped
                // art.
                uv.x = 1f - uv.x;
            }

            Vector3 p = new Vector3(wb.min.x + (uv.x * wb.size.x), wb.min.y + (uv.y * wb.size.y),
                m_target.transform.position.z - InFront);
            exClipping clip = m_target.clippingPlane;
            if (clip != null)
            {
                Rect cr = WorldRect(clip);
                // Keeps the gem's centre at least Half inside the clipping rectangle on both
                // sides.
                p.x = Mathf.Clamp(Mathf.Min(p.x, cr.xMax), cr.xMin + Half, cr.xMax - Half);
                p.y = Mathf.Clamp(Mathf.Min(p.y, cr.yMax), cr.yMin + Half, cr.yMax - Half);
            }

            // Snaps the centre to n + 0.5: 12.3 becomes 12.5 and -0.2 becomes -0.5.
            p.x = Mathf.Floor(p.x) + 0.5f;
            p.y = Mathf.Floor(p.y) + 0.5f;

            transform.position = p;
            return true;
        }

        /// <summary>
        /// A clippingplane clippedRect-je local ter; a bal-also a KEP FIZIKAI bal-also
        /// sarkahoz kotodik ([-0,5; 0,5] skalan), a jobb-felso a tartalomma meretezese
        /// utan a szelehez. Sosem a bounds pereme.
        /// </summary>
        private static Rect WorldRect(exClipping clip)
        {
            Rect cr = clip.clippedRect;
            Vector3 lo = clip.transform.TransformPoint(new Vector3(cr.xMin, cr.yMin, 0f));
            Vector3 hi = clip.transform.TransformPoint(new Vector3(cr.xMax, cr.yMax, 0f));
            // Taking the min and max of both transformed corners gives an ordered rectangle even
            // under rotation or negative scale.
            return Rect.MinMaxRect(Mathf.Min(lo.x, hi.x), Mathf.Min(lo.y, hi.y), Mathf.Max(lo.x, hi.x), Mathf.Max(lo.y, hi.y));
        }

        private static long Key(exAtlas a, int index)
        {
            // The instance id is shifted left by 20 bits, so two indices of one atlas below 2^20
            // never share a key; the uint cast keeps the index from sign-extending into the upper
            // bits.
            return ((long)a.GetInstanceID() << 20) ^ (uint)index;
        }

        private static bool TryBounds(SpriteSheet sh, int index, long k, out int[] bb)
        {
            if (s_bounds.TryGetValue(k, out bb))
            {
                // A cached null counts as a known failure.
                return bb != null;
            }

            bb = MonsterFactory.Bounds(sh, index, out int x, out int y, out int w, out int h)
                ? new[] { x, y, w, h }
                : null;
            // Stored even when null, so MonsterFactory.Bounds runs at most once per atlas and
            // index.
            s_bounds[k] = bb;
            return bb != null;
        }

        public static void SelfCheck(System.Action<string> bad)
        {
            SpriteSheet sh = SpriteSheets.Get(SheetId);
            if (sh == null)
            {
                bad("ModBadgeGem art missing (mod content is marked with it)");
                return;
            }

            // The inset arithmetic in Place assumes the 5 x 5 size given by Half.
            if (sh.manifest.cellW != 5 || sh.manifest.cellH != 5)
            {
                bad("ModBadgeGem is not 5 x 5");
            }
        }
    }
}
