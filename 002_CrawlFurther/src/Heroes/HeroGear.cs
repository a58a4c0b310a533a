using System.Collections.Generic;
using BepInEx.Logging;
using CrawlFurther.Art;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Heroes
{
    /// <summary>
    /// Class gear on the hero: head and face sprites drawn as child exSprites of the hero's own exSprite.
    /// Each layer has its own quad and material, which follow the hero's cell, offset, scale and tint.
    /// </summary>
    public class HeroGear : MonoBehaviour
    {
        private const string TINT = "_Tint";
        private const float DEPTH = -0.01f;

        /// <summary>False hides the gear while the hero is a corpse.</summary>
        public static bool ShowOnCorpse = true;

        private static readonly AccessTools.FieldRef<Player, PlayerData> s_pd = AccessTools.FieldRefAccess<Player, PlayerData>("m_playerData");
        private static readonly AccessTools.FieldRef<Player, Player.ePlayerState> s_state =
            AccessTools.FieldRefAccess<Player, Player.ePlayerState>("m_state");

        /// <summary>
        /// Per atlas, the packed head cell and offset for each hero cell; null where no gear is drawn.
        /// </summary>
        private static readonly Dictionary<exAtlas, int[]> s_tables = new Dictionary<exAtlas, int[]>();

        /// <summary>
        /// Gear sheet per art name and local slot. Null where there is nothing, which reads as "show nothing".
        /// </summary>
        private static readonly Dictionary<string, SpriteSheet> s_slotSheets = new Dictionary<string, SpriteSheet>();

        /// <summary>
        /// Own mesh and material; HeroGear chases the hero's cell, offset and tint with it.
        /// </summary>
        private sealed class Layer
        {
            public exSprite spr;
            public Renderer r;
            public Material mat;
            public SpriteSheet sheet;
            public float depth;
        }

        private Player m_player;
        private exSprite m_hero;
        private Renderer m_heroR;

        /// <summary>Head, then face, in front of the hero.</summary>
        private Layer m_head, m_face;

        private exAtlas m_lastAtlas;
        private int[] m_lastTable;
        private Color m_lastTint = new Color(-1f, 0f, 0f, 0f);

        public static int Version;
        private int m_version = -1;
        private PlayerData m_pd;

        public static void Attach(Player p)
        {
            if (p == null) return;
            var gear = p.GetComponent<HeroGear>();
            if (gear == null) gear = p.gameObject.AddComponent<HeroGear>();
            gear.Init(p);
        }

        private void Init(Player p)
        {
            m_player = p;
            m_version = -1;
            m_hero = p.GetComponent<exSprite>();
            m_heroR = p.GetComponent<Renderer>();
            if (m_head != null) return;
            // Face sits just behind the head, both in front of the hero sprite.
            m_face = NewLayer(p, "ModHeroGearFace", DEPTH + 0.002f);
            m_head = NewLayer(p, "ModHeroGear", DEPTH);
        }

        private static Layer NewLayer(Player p, string name, float depth)
        {
            var go = new GameObject(name);
            go.layer = p.gameObject.layer;
            go.transform.SetParent(p.transform, false);
            go.transform.localPosition = new Vector3(0f, 0f, depth);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            var l = new Layer { spr = go.AddComponent<exSprite>(), depth = depth };
            l.spr.anchor = exPlane.Anchor.MIDDLE_CENTER;
            l.r = go.GetComponent<Renderer>();
            l.r.enabled = false;
            return l;
        }

        /// <summary>
        /// Head and face sheets for the hero's class; null where there is none.
        /// </summary>
        public static void SheetsFor(PlayerData pd, out SpriteSheet head, out SpriteSheet face)
        {
            head = face = null;
            var origin = HeroClasses.For(pd);
            if (origin == null) return;
            if (origin.tier != HeroTier.Tier0)
            {
                if (HeroClasses.CustomHeroes != null)
                    HeroClasses.CustomHeroes.GearSheets(pd, origin.tier, out head, out face);
                return;
            }
            if (string.IsNullOrEmpty(origin.gearArt)) return;
            // Each local slot wears its own slot's sheet, falling back to the bare name.
            // Slots are 0-based, sheet names 1-based.
            int slot = HeroLooks.SlotOf(pd);
            string key = origin.gearArt + "#" + slot;
            if (s_slotSheets.TryGetValue(key, out head)) return;
            head = SpriteSheets.Get(origin.gearArt + "_P" + (slot + 1)) ?? SpriteSheets.Get(origin.gearArt);
            if (head != null && head.atlas == null) head = null;
            s_slotSheets[key] = head;
        }

        private void UpdateOrigin()
        {
            PlayerData pd = s_pd(m_player);
            if (m_version == Version && ReferenceEquals(pd, m_pd)) return;
            m_version = Version;
            m_pd = pd;
            // Only dress the hero whose own data points back at this object.
            if (pd == null || pd.GameObject != gameObject) return;
            SpriteSheet head, face;
            SheetsFor(pd, out head, out face);
            SetSheet(m_head, head);
            SetSheet(m_face, face);
        }

        private void SetSheet(Layer l, SpriteSheet sh)
        {
            if (ReferenceEquals(sh, l.sheet)) return;
            l.sheet = sh != null && sh.atlas != null ? sh : null;
            if (l.mat != null) UnityEngine.Object.Destroy(l.mat);
            l.mat = null;
            if (l.sheet == null) return;
            l.spr.SetSprite(l.sheet.atlas, 0, false);
            l.mat = new Material(l.sheet.atlas.material) { name = "ModHeroGearMat" };
            l.r.sharedMaterial = l.mat;
            // Reset so CopyTint pushes the hero's tint onto the new material
            m_lastTint = new Color(-1f, 0f, 0f, 0f);
        }

        private void LateUpdate()
        {
            bool vh = false, vf = false;
            try { Place(out vh, out vf); }
            catch (System.Exception ex)
            {
                if (!s_errorLogged)
                {
                    s_errorLogged = true;
                    FurtherCore.Log.LogError("HeroGear: " + ex);
                }
            }
            if (m_head != null && m_head.r.enabled != vh) m_head.r.enabled = vh;
            if (m_face != null && m_face.r.enabled != vf) m_face.r.enabled = vf;
        }

        private static bool s_errorLogged;

        private void Place(out bool showHead, out bool showFace)
        {
            showHead = showFace = false;
            if (m_player == null || m_hero == null || m_head == null) return;
            UpdateOrigin();
            if (m_head.sheet == null && m_face.sheet == null || m_heroR == null || !m_heroR.enabled) return;
            if (ModUtil.IsGhost(m_player)) return;
            if (!ShowOnCorpse && s_state(m_player) == Player.ePlayerState.Corpse) return;
            var c = m_hero.color;
            if (c.a <= 0.01f) return;
            exAtlas atlas = m_hero.atlas;
            int cell = m_hero.index;
            if (atlas == null || atlas.elements == null || cell < 0 || cell >= atlas.elements.Length) return;
            if (!ReferenceEquals(atlas, m_lastAtlas))
            {
                m_lastAtlas = atlas;
                m_lastTable = TableFor(atlas);
            }
            int[] table = m_lastTable;
            if (table == null || cell >= table.Length) return;
            int p = table[cell];
            if (p == 0) return;
            int hc = (p & 0x1F) - 1;
            int hx = ((p >> 5) & 0x3FF) - 512;
            int hy = ((p >> 15) & 0x3FF) - 512;
            if (hc < 0) return; // no head on the art, so nothing to hang the gear from
            exAtlas.Element e = atlas.elements[cell];
            Vector2 sc = m_hero.scale;
            Vector2 ppf = m_hero.ppfScale;
            Vector2 off = m_hero.offset;
            float sx = sc.x * ppf.x, sy = sc.y * ppf.y;
            float lx = (hx - e.originalWidth * 0.5f) * sx + off.x;
            float ly = (e.originalHeight - hy) * sy + off.y;
            var gearColor = new Color(1f, 1f, 1f, c.a);
            Camera cam = m_hero.renderCamera;
            showHead = PlaceLayer(m_head, hc, lx, ly, sc, ppf, gearColor, cam);
            showFace = PlaceLayer(m_face, hc, lx, ly, sc, ppf, gearColor, cam);
            CopyTint();
        }

        private static bool PlaceLayer(Layer l, int cell, float lx, float ly,
            Vector2 sc, Vector2 ppf, Color gc, Camera cam)
        {
            if (l.sheet == null || cell >= l.sheet.atlas.elements.Length) return false;
            var lp = new Vector3(lx, ly, l.depth);
            Transform tr = l.spr.transform;
            if (tr.localPosition != lp) tr.localPosition = lp;
            if (l.spr.index != cell) l.spr.SetSprite(l.sheet.atlas, cell, false);
            // Scale goes through the sprite's scale and ppfScale, never transform.localScale.
            if (l.spr.scale != sc) l.spr.scale = sc;
            if (l.spr.ppfScale != ppf) l.spr.ppfScale = ppf;
            if (l.spr.color != gc) l.spr.color = gc;
            if (l.r.sharedMaterial != l.mat && l.mat != null) l.r.sharedMaterial = l.mat;
            if (cam != null && l.spr.renderCameraForPrefab != cam) l.spr.renderCamera = cam;
            return true;
        }

        private void CopyTint()
        {
            Material hm = m_heroR.sharedMaterial;
            var tint = hm != null && hm.HasProperty(TINT) ? hm.GetColor(TINT) : new Color(1f, 1f, 1f, 0f);
            if (tint == m_lastTint) return;
            m_lastTint = tint;
            if (m_head.mat != null && m_head.mat.HasProperty(TINT)) m_head.mat.SetColor(TINT, tint);
            if (m_face.mat != null && m_face.mat.HasProperty(TINT)) m_face.mat.SetColor(TINT, tint);
        }

        /// <summary>
        /// The gear table for the hero's atlas, or null to draw nothing.
        /// </summary>
        private static int[] TableFor(exAtlas atlas)
        {
            int[] t;
            if (s_tables.TryGetValue(atlas, out t)) return t;
            t = null;
            string n = atlas.name ?? "";
            if (n == "AtlasHero")
            {
                if (atlas.elements.Length == HeroGearData.AtlasHero.Length)
                    t = HeroGearData.AtlasHero;
                else
                    FurtherCore.Log.LogWarning("HeroGear: AtlasHero has " + atlas.elements.Length + " elements, table " + HeroGearData.AtlasHero.Length + ": gear off");
            }
            else if (n.StartsWith("ModAtlas_WpnHand_", System.StringComparison.Ordinal))
            {
                // Weapon-hand atlases reuse the hero's cell numbers: the cell is the element name's trailing index.
                int[] src = HeroGearData.AtlasHero;
                t = new int[atlas.elements.Length];
                for (int i = 0; i < t.Length; i++)
                {
                    string en = atlas.elements[i] != null ? atlas.elements[i].name : null;
                    int u = en != null ? en.LastIndexOf('_') : -1;
                    int ci;
                    if (u >= 0 && int.TryParse(en.Substring(u + 1), out ci) && ci >= 0 && ci < src.Length)
                        t[i] = src[ci];
                }
            }
            s_tables[atlas] = t;
            return t;
        }

        private void OnDestroy()
        {
            // The materials are ours, so they go with the wearer.
            if (m_head != null && m_head.mat != null) UnityEngine.Object.Destroy(m_head.mat);
            if (m_face != null && m_face.mat != null) UnityEngine.Object.Destroy(m_face.mat);
        }
    }

    /// <summary>
    /// Attaches the gear when a hero player is initialised.
    /// </summary>
    [HarmonyPatch(typeof(Player), "InitAsPlayer")]
    internal static class Patch_HeroGearInitAsPlayer
    {
        private static void Postfix(Player __instance, bool ___m_isHero, bool ___m_isGhost)
        {
            // Heroes only, never the ghost.
            if (!___m_isHero || ___m_isGhost) return;
            try { HeroGear.Attach(__instance); }
            catch (System.Exception ex) { FurtherCore.Log.LogError("HeroGear attach: " + ex); }
        }
    }
}
