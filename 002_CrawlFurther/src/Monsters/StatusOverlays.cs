/*
 * Keeps up to eight status overlays per character, each a pooled object placed relative to the
 * feet and restacked every LateUpdate. Show measures the body from its damageable box and sprite
 * frame to choose a small or big prefab, claims a free slot, and tags the spawned object with this
 * owner. A slot counts as live only while its object is active and its tag still points back here.
 * Timed indicator overlays expire in LateUpdate, indicators drop when the character dies, and
 * disabling drops them all.
 */
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    public class StatusOverlayDef
    {
        internal string statusName;
        internal Status status;
        internal GameObject small, big;
        internal OverlayAt at;
        internal float offsetY;
        /// <summary>
        /// With Above, keeps the overlay at least one unit over the measured top; it also makes the
        /// overlay stack with Onto overlays in Place.
        /// </summary>
        internal bool liftOverHead;
        /// <summary>
        /// Unscaled height; Place multiplies it by the instance's y scale and adds one to lift the
        /// next stacked overlay.
        /// </summary>
        internal float height;
        /// <summary>
        /// Only indicator overlays are expired by time or dropped on death in LateUpdate.
        /// </summary>
        internal bool indicator;
        /// <summary>
        /// Showing a once overlay while it is live drops it and spawns a fresh copy instead of
        /// refreshing it.
        /// </summary>
        internal bool once;
        internal float facing;   // 1: turns with its character (ModStatus.Indicator)
    }

    /// <summary>
    /// Draws StatusOverlayDefs on the body, following it each frame. Overlays are spawned from
    /// the pool and are not despawned while a room deload is in progress.
    /// </summary>
    public class StatusOverlays : MonoBehaviour
    {
        /// <summary>
        /// Accessors built once for the manager's private status list and owner object.
        /// </summary>
        private static readonly AccessTools.FieldRef<PlayerStatusManager, List<ActiveStatus>> s_list
            = AccessTools.FieldRefAccess<PlayerStatusManager, List<ActiveStatus>>("m_statuses");
        private static readonly AccessTools.FieldRef<PlayerStatusManager, GameObject> s_owner
            = AccessTools.FieldRefAccess<PlayerStatusManager, GameObject>("m_gameObject");

        /// <summary>
        /// Matches on the entry's m_data reference; a null manager, list or status gives false.
        /// </summary>
        internal static bool Has(PlayerStatusManager m, Status s)
        {
            var list = m != null ? s_list(m) : null;
            if (list == null || s == null)
                return false;
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null && list[i].m_data == s)
                    return true;
            return false;
        }

        /// <summary>The object this manager belongs to.</summary>
        public static GameObject Owner(PlayerStatusManager m) { return m != null ? s_owner(m) : null; }

        /// <summary>
        /// When all eight slots hold live overlays, Show does nothing.
        /// </summary>
        private const int Max = 8;
        private readonly StatusOverlayDef[] m_def = new StatusOverlayDef[Max];
        private readonly GameObject[] m_inst = new GameObject[Max];
        private readonly OverlayTag[] m_tag = new OverlayTag[Max];
        /// <summary>
        /// Base height above the feet for each slot, before stacking lift.
        /// </summary>
        private readonly float[] m_y = new float[Max];
        /// <summary>
        /// Time.time at which a timed slot expires; 0 means it stays until hidden.
        /// </summary>
        private readonly float[] m_until = new float[Max];
        /// <summary>
        /// Number of slots holding a def, so LateUpdate can skip all work at zero.
        /// </summary>
        private int m_count;
        private Health m_health;
        private Transform m_tr;
        private BoxCollider m_box;
        /// <summary>
        /// Set after the first search, so a character with no damageable box is not searched on
        /// every Measure.
        /// </summary>
        private bool m_boxLooked;
        private exSprite m_spr;
        private Renderer m_rend;

        private void Awake()
        {
            m_tr = transform;
            m_spr = GetComponent<exSprite>();
            m_rend = GetComponent<Renderer>();
            m_health = GetComponent<Health>();
        }

        /// <summary>
        /// Top is the height of the body above the feet, starting at 18 with a width of 12. A
        /// damageable box replaces both, a sprite frame can raise the top by at most 14 and can
        /// only widen it. For example, a box top of 20 and a frame top of 40 give 34.
        /// </summary>
        private void Measure(out float top, out float width)
        {
            top = 18f;
            width = 12f;
            if (!m_boxLooked)
            {
                m_boxLooked = true;
                // The first child box on this layer is taken; a box on the character's own
                // transform is skipped.
                int damagable = LayerMask.NameToLayer("DamagablePlayer");
                foreach (BoxCollider b in GetComponentsInChildren<BoxCollider>(true))
                    if (b.transform != m_tr && b.gameObject.layer == damagable)
                    {
                        m_box = b;
                        break;
                    }
            }
            float feetY = m_tr.position.y;
            if (m_box != null)
            {
                Transform bt = m_box.transform;
                Vector3 s = bt.lossyScale;
                Vector3 c = bt.TransformPoint(m_box.center);
                // Scales are taken as absolute, so a flipped character measures the same.
                top = c.y + Mathf.Abs(m_box.size.y * s.y) * 0.5f - feetY;
                width = Mathf.Abs(m_box.size.x * s.x);
            }
            float spriteTop = -1f, spriteWidth = 0f;
            if (m_spr != null && m_spr.enabled && m_spr.atlas != null)
            {
                SpriteSheet ss = SpriteSheets.ByAtlas(m_spr.atlas);
                if (ss != null)
                {
                    int dx, dy, w, h;
                    if (MonsterFactory.Bounds(ss, m_spr.index, out dx, out dy, out w, out h))
                    {
                        float sy = Mathf.Abs(m_tr.lossyScale.y);
                        // Mod-sheet frames use their stored bounds, scaled by the character's
                        // world scale; other atlases fall back to the renderer's world bounds.
                        spriteTop = (m_spr.offset.y + dy + h) * sy;
                        spriteWidth = w * Mathf.Abs(m_tr.lossyScale.x);
                    }
                }
                else if (m_rend != null)
                {
                    Bounds b = m_rend.bounds;
                    spriteTop = b.max.y - feetY;
                    spriteWidth = b.size.x;
                }
            }
            // A spriteTop of zero or below, including the -1 left when nothing was measured, keeps
            // the box top.
            if (spriteTop > 0f)
                top = Mathf.Max(top, Mathf.Min(spriteTop, top + 14f));
            width = Mathf.Max(width, spriteWidth);
        }

        internal void Show(StatusOverlayDef d) { Show(d, 0f); }

        /// <summary>Show, optionally for a set time — seconds 0 stays until Hide; a timed overlay that is shown again keeps the later end time.</summary>
        internal void Show(StatusOverlayDef d, float seconds)
        {
            if (d == null || d.small == null)
                return;
            float until = seconds > 0f ? Time.time + seconds : 0f;
            // Already live: a once def is dropped and respawned below, an untimed one is left
            // alone, and a timed one keeps the later end, or becomes untimed if this call passes 0
            // seconds.
            for (int i = 0; i < Max; i++)
                if (m_def[i] == d && Live(i))
                {
                    if (d.once) { Drop(i); break; }
                    if (m_until[i] > 0f)
                        m_until[i] = until == 0f ? 0f : Mathf.Max(m_until[i], until);
                    return;
                }
            int slot = -1;
            // Reuses the first slot that is empty or whose object is no longer live.
            for (int i = 0; i < Max; i++)
                if (m_def[i] == null || !Live(i))
                {
                    slot = i;
                    break;
                }
            if (slot < 0)
                return;
            float top, w;
            Measure(out top, out w);
            // Bodies at least 22 wide or 34 tall use the big prefab when the def has one.
            GameObject prefab = (w >= 22f || top >= 34f) && d.big != null
                ? d.big : d.small;
            // For example, Above with offsetY 4, liftOverHead and top 30 gives max(4, 31) = 31;
            // other anchors give top plus offsetY.
            float y = d.at == OverlayAt.Above
                ? (d.liftOverHead ? Mathf.Max(d.offsetY, top + 1f) : d.offsetY)
                : top + d.offsetY;
            GameObject go = SystemPool.Spawn(prefab, Pos(y, 0f));
            if (go == null)
                return;
            go.transform.localScale = Vector3.one;
            // The tag lets Live see when the pool has handed this object to another owner.
            OverlayTag tag = go.GetComponent<OverlayTag>() ?? go.AddComponent<OverlayTag>();
            tag.owner = this;
            m_def[slot] = d;
            m_inst[slot] = go;
            m_tag[slot] = tag;
            m_y[slot] = y;
            m_until[slot] = until;
            Recount();
            // Placing at once puts the new overlay at its stacked height this frame rather than
            // the next.
            Place();
        }

        public bool Showing(StatusOverlayDef d)
        {
            for (int i = 0; i < Max; i++)
                if (m_def[i] == d && Live(i))
                    return true;
            return false;
        }

        internal void Hide(StatusOverlayDef d)
        {
            for (int i = 0; i < Max; i++)
                if (m_def[i] == d)
                    Drop(i);
            Recount();
        }

        private bool Live(int i)
        {
            GameObject go = m_inst[i];
            return go != null && go.activeSelf && m_tag[i] != null && m_tag[i].owner == this;
        }

        /// <summary>
        /// Clears the tag first, so the slot stops being live even when a room deload keeps the
        /// object from being despawned.
        /// </summary>
        private void Drop(int i)
        {
            if (Live(i))
            {
                m_tag[i].owner = null;
                if (!SystemMain.GetDeloadInProgress())
                    SystemPool.Despawn(m_inst[i]);
            }
            m_def[i] = null;
            m_inst[i] = null;
            m_tag[i] = null;
            m_until[i] = 0f;
        }

        private void Recount()
        {
            m_count = 0;
            for (int i = 0; i < Max; i++)
                if (m_def[i] != null)
                    m_count++;
        }

        /// <summary>
        /// The overlay's z is 0.04 plus dz less than the character's.
        /// </summary>
        private Vector3 Pos(float y, float dz)
        {
            Vector3 p = m_tr.position;
            return new Vector3(p.x, p.y + y, p.z - 0.04f - dz);
        }

        /// <summary>
        /// Walks slots in index order. Overlays that track the head (Onto, or liftOverHead) stack,
        /// each raised by the scaled heights of the earlier tracking ones; the others stay at their
        /// base height. For example, two tracking overlays of height 10 at scale 1 put the second
        /// 11 higher. Slots that are no longer live are cleared here.
        /// </summary>
        private void Place()
        {
            float lift = 0f;
            for (int i = 0; i < Max; i++)
            {
                if (m_def[i] == null)
                    continue;
                if (!Live(i))
                    { m_def[i] = null; m_inst[i] = null; m_tag[i] = null; continue; }
                StatusOverlayDef d = m_def[i];
                bool tracksHead = d.at == OverlayAt.Onto || d.liftOverHead;
                float y = m_y[i] + (tracksHead ? lift : 0f);
                m_inst[i].transform.position = Pos(y, tracksHead ? 0.02f : 0f);
                if (d.facing != 0f)
                {
                    Vector3 s = m_inst[i].transform.localScale;
                    // Mirrors with the character's x facing, keeping the overlay's own x size.
                    m_inst[i].transform.localScale = new Vector3(Mathf.Abs(s.x) * d.facing * Mathf.Sign(m_tr.localScale.x), s.y, s.z);
                }
                if (tracksHead)
                    lift += d.height * m_inst[i].transform.localScale.y + 1f;
            }
        }

        private void LateUpdate()
        {
            if (m_count == 0)
                return;
            bool dead = m_health != null && !m_health.IsAlive();
            float now = Time.time;
            for (int i = 0; i < Max; i++)
            {
                StatusOverlayDef d = m_def[i];
                if (d == null || !d.indicator)
                    continue;
                if (dead || (m_until[i] > 0f && now >= m_until[i]))
                    Drop(i);
            }
            // Place clears dead slots before Recount, so the count matches the slots that remain.
            Place();
            Recount();
        }

        /// <summary>
        /// Drops every slot, so no pooled overlay is left tagged to a disabled character.
        /// </summary>
        private void OnDisable()
        {
            for (int i = 0; i < Max; i++)
                if (m_def[i] != null)
                    Drop(i);
            m_count = 0;
        }
    }

    /// <summary>
    /// Marks a pooled overlay with the StatusOverlays that spawned it; Drop sets the owner back to
    /// null.
    /// </summary>
    internal class OverlayTag : MonoBehaviour
    {
        public StatusOverlays owner;
    }
}
