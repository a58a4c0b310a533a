using UnityEngine;
using CrawlFurther.UI;

namespace CrawlFurther.Gods
{
    // a box copied from a template and parented into the editor, showing a player's portrait
    // or a clip, with an optional frame and mark over it
    public class BoxView
    {
        public GameObject root;
        public exSprite img, bg;
        private exClipping m_clip;
        private exSpriteAnimation m_anim;
        private exSprite m_frame, m_mark;
        public Player monster;
        private bool m_running;

        public static BoxView Create(GameObject template, Transform parent, string name,
                                     Vector3 local, float scale)
        {
            var go = UnityEngine.Object.Instantiate(template);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = local;
            go.transform.localScale = new Vector3(0.9f * scale, 0.9f * scale, 1f);
            // the template's clip still lists its own planes and materials, it must be made
            // whole before the copy comes alive
            ResetCopiedClips(go);
            go.SetActive(true);
            var v = new BoxView { root = go };
            foreach (exSprite s in go.GetComponentsInChildren<exSprite>(true))
            {
                // the mod's gems are not part of the box
                if (s.GetComponent<ModGem>() != null) continue;
                if (s.GetComponent<exClipping>() != null) v.img = s;
                else if (v.bg == null) v.bg = s;
            }
            if (v.img != null)
            {
                v.m_clip = v.img.GetComponent<exClipping>();
                v.m_anim = v.img.GetComponent<exSpriteAnimation>()
                    ?? v.img.gameObject.AddComponent<exSpriteAnimation>();
                if (v.img.GetComponent<MenuDisabledAnimTags>() == null)
                    v.img.gameObject.AddComponent<MenuDisabledAnimTags>();
                // its own mark, always on the plane hanging over it
                ModMark.Follow(v.img, GemCorner.Art);
                v.img.gameObject.SetActive(false);
            }
            return v;
        }

        // `run` plays the run reel, else the still portrait is shown. it is part of the key,
        // the same player can flip between the two
        public void SetMonster(Player p, bool run)
        {
            if (img == null) return;
            if (p == null) { monster = null; img.gameObject.SetActive(false); return; }
            if (p == monster && run == m_running && img.gameObject.activeSelf) return;
            monster = p; m_running = run;
            try
            {
                if (m_clip != null) m_clip.RemovePlane(img);
                img.gameObject.SetActive(true);
                if (run) p.SetupPortraitAnimRun(img, m_anim, false);
                else { m_anim.Stop(); p.SetupPortrait(img, false); }
                if (m_clip != null) m_clip.AddPlane(img);
            }
            catch (System.Exception e)
            {
                FurtherCore.Log.LogWarning("Editor box " + p.name + ": " + e.Message);
            }
        }

        // same thing with a clip instead of a player
        public void SetClip(exSpriteAnimClip c)
        {
            if (img == null) return;
            monster = null;
            if (c == null) { img.gameObject.SetActive(false); return; }
            if (m_clip != null) m_clip.RemovePlane(img);
            img.gameObject.SetActive(true);
            img.offset = Vector2.zero;
            SlotArt.Play(img, c);
            if (m_clip != null) m_clip.AddPlane(img);
        }

        // a frame over the box, made on first use
        public void SetFrame(exSpriteAnimClip c)
        {
            if (c == null) { if (m_frame != null) m_frame.gameObject.SetActive(false); return; }
            if (m_frame == null)
                m_frame = SlotArt.Sprite("Frame", root.transform, new Vector3(0f, 0f, -2f), c,
                                         exPlane.Anchor.MidCenter);
            m_frame.gameObject.SetActive(true);
            m_frame.scale = new Vector2(1.11f, 1.09f);
            SlotArt.Play(m_frame, c);
        }

        // a mark on a sprite of its own, in front of the frame
        public void SetMark(exSpriteAnimClip c)
        {
            if (c == null)
            {
                if (m_mark != null) m_mark.gameObject.SetActive(false);
                return;
            }
            if (m_mark == null)
                m_mark = SlotArt.Sprite("Mark", root.transform, new Vector3(0f, 0f, -2.5f), c,
                                        exPlane.Anchor.MidCenter);
            m_mark.gameObject.SetActive(true);
            m_mark.scale = new Vector2(1.11f, 1.09f);
            SlotArt.Play(m_mark, c);
        }

        // the background's world bounds, empty when there is none
        public Rect WorldRect()
        {
            Renderer r = bg != null ? bg.GetComponent<Renderer>() : null;
            if (r == null) return new Rect(0f, 0f, 0f, 0f);
            Bounds b = r.bounds;
            return Rect.MinMaxRect(b.min.x, b.min.y, b.max.x, b.max.y);
        }

        // the clip materials made for this box go with it
        public void Destroy()
        {
            if (root == null) return;
            DestroyClipMaterials(root);
            UnityEngine.Object.Destroy(root);
            root = null;
        }

        // clears what a copied clip brings from its template and puts every sprite back on its
        // atlas material, only the clipping sprites keep a clipping plane
        public static void ResetCopiedClips(GameObject go)
        {
            if (go == null) return;
            foreach (exClipping x in go.GetComponentsInChildren<exClipping>(true))
            {
                x.planeInfoList.Clear();
                x.clipMaterialList.Clear();
                x.textureToClipMaterialTable.Clear();
            }
            foreach (exSprite s in go.GetComponentsInChildren<exSprite>(true))
            {
                Renderer r = s.GetComponent<Renderer>();
                if (r != null && s.atlas != null && s.atlas.material != null)
                    r.sharedMaterial = s.atlas.material;
                if (s.GetComponent<exClipping>() == null) s.clippingPlane = null;
            }
        }

        // puts every clipped plane back on its own material, then destroys the clip materials
        public static void DestroyClipMaterials(GameObject go)
        {
            if (go == null) return;
            foreach (exClipping clip in go.GetComponentsInChildren<exClipping>(true))
            {
                foreach (exClipping.PlaneInfo pi in clip.planeInfoList)
                {
                    Renderer r = pi.plane != null ? pi.plane.GetComponent<Renderer>() : null;
                    if (r != null) r.sharedMaterial = pi.material;
                }
                foreach (Material m in clip.clipMaterialList)
                    if (m != null) UnityEngine.Object.Destroy(m);
                clip.planeInfoList.Clear();
                clip.clipMaterialList.Clear();
                clip.textureToClipMaterialTable.Clear();
            }
        }
    }

    // frees the clip materials on its tree when its object is destroyed
    public class ClipMaterialOwner : MonoBehaviour
    {
        private void OnDestroy() { BoxView.DestroyClipMaterials(gameObject); }
    }
}
