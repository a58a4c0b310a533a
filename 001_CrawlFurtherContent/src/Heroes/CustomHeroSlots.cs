using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Ghosts;
using CrawlFurther.Gods;
using CrawlFurther.Heroes;
using CrawlFurther.UI;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Heroes
{
    /// <summary>Publishes the custom hero slots to the seam by handing each
    /// ask on to HeroCustom.</summary>
    public class CustomHeroSlots : ICustomHeroes
    {
        public OriginKind KindOf(int playerId, SlotTier tier) { return HeroCustom.KindOf(HeroCustom.Get(playerId, tier), tier); }
        public exSpriteAnimClip PortraitClip(int playerId, SlotTier tier) { return HeroCustom.PortraitClip(playerId, tier); }
        public OriginDef Resolve(int playerId, SlotTier tier) { return HeroCustom.Resolve(playerId, tier); }
        public void GearSheets(PlayerData pd, SlotTier tier, out SpriteSheet head, out SpriteSheet face) { HeroCustom.GearSheets(pd, tier, out head, out face); }
        public ColorSwap[] BodySwaps(PlayerData pd, SlotTier tier, out string key) { return HeroCustom.BodySwaps(pd, tier, out key); }
    }

    /// <summary>A row of boxes on the select panel, one per blob, asking
    /// which blob a ghost form travels as. Locked blobs show dark.
    /// Rejection is a shake and nothing else.</summary>
    public class GhostBlobBoxes
    {
        private const float Scale = 0.8f;
        private const float Pitch = 9.5f;
        // How much room a blob's art may take; Fit takes only the tighter
        // of the two ratios.
        private const float FitW = 16f;
        private const float FitH = 14f;

        private readonly MenuDeitySelectPlayer m_panel;
        private readonly int m_pid;
        private readonly List<BoxView> m_boxes = new List<BoxView>();
        private readonly List<Vector2> m_baseScale = new List<Vector2>();
        private readonly List<GhostBlobDef> m_entries = new List<GhostBlobDef>();
        private readonly List<GameObject> m_hidden = new List<GameObject>();
        private GameObject m_root;
        private TextMesh m_label;
        private GhostFormDef m_form;
        private Vector3 m_centre;
        private float m_shake;

        // Unlit art keyed by blob, shared: one dark clip serves every box of
        // the screen and every opening of it. Its atlas is marked as mod art.
        private static readonly Dictionary<string, exSpriteAnimClip> s_dark = new Dictionary<string, exSpriteAnimClip>();
        private static readonly Dictionary<exAtlas, Vector2[]> s_artSize = new Dictionary<exAtlas, Vector2[]>();

        public GhostBlobBoxes(MenuDeitySelectPlayer panel, int playerId)
        {
            m_panel = panel;
            m_pid = playerId;
        }

        private PlayerData Player
        {
            get { try { return SystemPlayers.GetPlayer(m_pid); } catch { return null; } }
        }

        /// <summary>True when boxes are up for this form.</summary>
        public bool Show(GhostFormDef form, List<GhostBlobDef> entries)
        {
            if (m_root == null && !Build())
                return false;
            HidePlates();
            m_form = form;
            m_entries.Clear();
            m_entries.AddRange(entries);
            Layout();
            m_root.SetActive(true);
            return true;
        }

        public void Hide()
        {
            if (m_root != null)
                m_root.SetActive(false);
            foreach (var go in m_hidden)
                if (go != null)
                    go.SetActive(true);
            m_hidden.Clear();
        }

        public void Destroy()
        {
            Hide();
            foreach (var b in m_boxes)
                b.Destroy();
            m_boxes.Clear();
            m_baseScale.Clear();
            if (m_root != null)
                Object.Destroy(m_root);
            m_root = null;
        }

        /// <summary>The box's place in world space. Empty when there is no
        /// such box.</summary>
        public Rect WorldRect(int i)
        {
            return i < 0 || i >= m_boxes.Count ? new Rect() : m_boxes[i].WorldRect();
        }

        /// <summary>Where the box is in world space. Zero when there is no
        /// such box or its root is gone.</summary>
        public Vector3 WorldCentre(int i)
        {
            return i >= 0 && i < m_boxes.Count && m_boxes[i].root != null ? m_boxes[i].root.transform.position : Vector3.zero;
        }

        public void Deny() { m_shake = 0.24f; }

        public void Tick()
        {
            if (m_root == null || m_shake <= 0f)
                return;
            m_shake -= Time.unscaledDeltaTime;
            var s = m_shake > 0f ? Mathf.Sign(Mathf.Sin(m_shake * 90f)) : 0f;
            m_root.transform.localPosition = m_centre + new Vector3(s, 0f, 0f);
        }

        private bool Build()
        {
            var mons = R.Get<exSprite[]>(m_panel, "m_monsters");
            if (mons == null || mons.Length == 0 || mons[0] == null)
                return false;

            // Middle of the monsters, at the first monster's depth.
            var mid = Vector3.zero;
            var n = 0;
            foreach (var m in mons)
                if (m != null)
                {
                    mid += m.transform.parent.position;
                    n++;
                }
            m_centre = m_panel.transform.InverseTransformPoint(mid / n);
            m_centre.z = m_panel.transform.InverseTransformPoint(mons[0].transform.parent.position).z;

            m_root = new GameObject("ModGhostBlobBoxes");
            m_root.layer = m_panel.gameObject.layer;
            m_root.transform.SetParent(m_panel.transform, false);
            m_root.transform.localPosition = m_centre;

            // Copied from the panel's own text so the title type matches.
            var worships = m_panel.transform.Find("TextWorships");
            var src = worships != null ? worships.gameObject : R.Get<TextMesh>(m_panel, "m_name").gameObject;
            m_label = SlotArt.Text(src, m_root.transform, "Title",
                new Vector3(0f, 11.5f, -0.5f), SlotArt.Dim, TextAnchor.MiddleCenter);
            if (m_label != null)
                m_label.text = "BLOB";

            return true;
        }

        // The slot's own idle monsters step back while this screen is up.
        private void HidePlates()
        {
            var mons = R.Get<exSprite[]>(m_panel, "m_monsters");
            if (mons != null)
                foreach (var m in mons)
                    if (m != null)
                        HideObj(m.transform.parent.gameObject);
            // An extra monster plate, when one has been added, steps back too.
            var plate = mons != null && mons.Length > 0 && mons[0] != null ? mons[0].transform.parent.parent : null;
            var extra = plate != null ? plate.Find("ModMonster4") : null;
            if (extra != null)
                HideObj(extra.gameObject);
        }

        private void HideObj(GameObject g)
        {
            if (g == null || !g.activeSelf)
                return;
            g.SetActive(false);
            m_hidden.Add(g);
        }

        private void Layout()
        {
            var mons = R.Get<exSprite[]>(m_panel, "m_monsters");
            var parent = mons[0].transform.parent.gameObject;

            // Built once and grown to fit; Hide keeps them.
            while (m_boxes.Count < m_entries.Count)
            {
                var i = m_boxes.Count;
                var view = BoxView.Create(parent, m_root.transform, "Blob" + i,
                    Vector3.zero, Scale);
                m_boxes.Add(view);
                m_baseScale.Add(view.img != null ? view.img.scale : Vector2.one);
            }

            for (var i = 0; i < m_boxes.Count; i++)
            {
                var on = i < m_entries.Count;
                m_boxes[i].root.SetActive(on);
                if (on)
                    m_boxes[i].root.transform.localPosition =
                        new Vector3((i - (m_entries.Count - 1) * 0.5f) * Pitch, 0f, 0f);
                // A box not in use lets go of its monster.
                if (!on)
                    m_boxes[i].SetMonster(null, false);
            }
        }

        /// <summary>Fills each box with its blob, dark when locked. The frame
        /// says which is selected and which is current.</summary>
        public void Refresh(int selected, int current)
        {
            if (m_root == null)
                return;
            var pd = Player;
            var act = m_form != null && m_form.tier == SlotTier.Act ? "Gold" : "Silver";

            for (var i = 0; i < m_entries.Count && i < m_boxes.Count; i++)
            {
                var v = m_boxes[i];
                var def = m_entries[i];
                var sel = i == selected;

                if (!GhostBlobs.IsOpen(def))
                {
                    // Kept on purpose, so the box says there is something
                    // behind the lock.
                    var dim = Dark(def);
                    FitTo(i, Fit(dim));
                    v.SetClip(dim);
                }
                else
                {
                    var blob = GhostBlobs.Prefab(def, pd);
                    var player = blob != null ? blob.GetComponent<Player>() : null;
                    if (FitTo(i, player != null ? Fit(R.Get<exSpriteAnimClip>(player, "m_portraitAnim") ?? player.GetIdleAnim(), player.GetRunAnim()) : 1f))
                        v.SetMonster(null, false);
                    v.SetMonster(player, sel);
                }
                v.SetFrame(sel ? SlotArt.Clip("EdCell", act, true)
                    : i == current ? SlotArt.Clip("EdCell", "Slot", true) : null);
            }
        }

        /// <summary>Holds a box's image to the size Fit worked out. True when
        /// it changed.</summary>
        private bool FitTo(int i, float k)
        {
            var img = m_boxes[i].img;
            if (img == null)
                return false;
            var now = img.scale;
            var world = new Vector2(Mathf.Sign(now.x) * Mathf.Abs(m_baseScale[i].x) * k,
                Mathf.Sign(now.y) * Mathf.Abs(m_baseScale[i].y) * k);
            if ((world - now).sqrMagnitude < 1e-6f)
                return false;
            img.scale = world;
            return true;
        }

        /// <summary>The scale that leaves every frame of the clips inside the
        /// box, never above one.</summary>
        private static float Fit(params exSpriteAnimClip[] clips)
        {
            float w = 0f;
            float h = 0f;

            foreach (var c in clips)
            {
                if (c == null || c.frameInfos == null)
                    continue;
                foreach (var f in c.frameInfos)
                {
                    var d = ArtSize(f.atlas, f.index);
                    w = Mathf.Max(w, d.x);
                    h = Mathf.Max(h, d.y);
                }
            }
            return w <= 0f || h <= 0f ? 1f : Mathf.Min(1f, FitW / w, FitH / h);
        }

        /// <summary>One element's trimmed width and height, memoised per
        /// atlas and index. Untrimmed elements are measured by the coverage
        /// of their pixels.</summary>
        private static Vector2 ArtSize(exAtlas atlas, int index)
        {
            if (atlas == null || atlas.elements == null || index < 0 || index >= atlas.elements.Length)
                return Vector2.zero;
            var el = atlas.elements[index];

            Vector2[] cache;
            if (!s_artSize.TryGetValue(atlas, out cache))
                s_artSize[atlas] = cache = new Vector2[atlas.elements.Length];
            if (cache[index] != Vector2.zero)
                return cache[index];

            var box = new Vector2(el.trimRect.width, el.trimRect.height);
            var tex = atlas.texture;
            if (Mathf.Approximately(el.trimRect.width, el.originalWidth) &&
                Mathf.Approximately(el.trimRect.height, el.originalHeight) && tex != null && !el.rotated)
            {
                // Only untrimmed art is read. A texture that refuses its
                // read-back keeps the trim rect's size.
                try
                {
                    var px0 = Mathf.RoundToInt(el.coords.x * tex.width);
                    var py0 = Mathf.RoundToInt(el.coords.y * tex.height);
                    var pw = Mathf.RoundToInt(el.coords.width * tex.width);
                    var ph = Mathf.RoundToInt(el.coords.height * tex.height);
                    var px = tex.GetPixels(px0, py0, pw, ph);
                    var minX = pw;
                    var maxX = -1;
                    var minY = ph;
                    var maxY = -1;
                    for (var y = 0; y < ph; y++)
                        for (var x = 0; x < pw; x++)
                            if (px[y * pw + x].a > 0f)
                            {
                                minX = Mathf.Min(minX, x);
                                maxX = Mathf.Max(maxX, x);
                                minY = Mathf.Min(minY, y);
                                maxY = Mathf.Max(maxY, y);
                            }
                    if (maxX >= 0)
                        box = new Vector2(maxX - minX + 1, maxY - minY + 1);
                }
                catch { }
            }
            return cache[index] = box;
        }

        private static exSpriteAnimClip Dark(GhostBlobDef d)
        {
            exSpriteAnimClip sil;
            if (d.art != null && s_dark.TryGetValue(d.art, out sil) && SlotArt.Alive(sil))
                return sil;
            var sheet = d.art != null ? SpriteSheets.Get(d.art) : null;
            if (sheet == null)
                return null;
            // The first portrait frame where there is one, else the first
            // idle frame.
            var anim = sheet.Has("Portrait") ? "Portrait" : "Idle";
            sil = Silhouette.Clip(sheet, sheet.Anim(anim).frames[0], "ModBlobLocked_" + d.art);
            if (sil != null)
            {
                ModMark.MarkArt(sil.frameInfos[0].atlas);
                s_dark[d.art] = sil;
            }
            return sil;
        }
    }
}
