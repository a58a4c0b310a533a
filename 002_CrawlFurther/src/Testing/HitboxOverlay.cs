/*
 * Draws screen outlines around the colliders of damage effects in red and around player hurtboxes
 * in green each time Draw runs inside a Unity GUI pass. Draw finds the camera, rescans the scene
 * when the cached lists are older than Rescan seconds of unscaled time, then outlines each
 * collider that is still alive, enabled and active. The two lists and the scan time are shared
 * static state, so colliders destroyed between scans are skipped by the null check rather than
 * removed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Testing
{
    // Draws every collider the game measures hits against: damage effects (attacks, platforms, props)
    // and each player's hurtbox. The scene is rescanned at most every tenth of a second.
    internal static class HitboxOverlay
    {
        private static readonly Color Hit = new Color(1f, 0.25f, 0.2f, 0.95f);
        private static readonly Color Hurt = new Color(0.3f, 1f, 0.4f, 0.9f);
        private const float Rescan = 0.1f;

        private static readonly List<Collider> s_hits = new List<Collider>();
        private static readonly List<Collider> s_hurts = new List<Collider>();
        /// <summary>
        /// Starting far in the past makes the first Draw always scan; unscaled time keeps the
        /// rescan rate fixed whatever the game speed.
        /// </summary>
        private static float s_scannedAt = -100f;
        private static Camera s_cam;

        internal static void Draw()
        {
            Camera cam = Cam();
            if (cam == null) return;

            if (Time.unscaledTime - s_scannedAt > Rescan) Scan();

            foreach (Collider c in s_hits)
                if (c != null && c.enabled && c.gameObject.activeInHierarchy) Box(cam, c.bounds, Hit);
            foreach (Collider c in s_hurts)
                if (c != null && c.enabled && c.gameObject.activeInHierarchy) Box(cam, c.bounds, Hurt);
            // GUI.color is restored so later GUI drawing is not tinted.
            GUI.color = Color.white;
        }

        private static Camera Cam()
        {
            // The cached camera is reused until it is destroyed or disabled; only then is the
            // scene searched by name again, and a null result makes Draw skip the frame.
            if (s_cam != null && s_cam.isActiveAndEnabled) return s_cam;
            GameObject go = GameObject.Find("CameraMain");
            s_cam = go != null ? go.GetComponent<Camera>() : null;
            return s_cam;
        }

        private static void Scan()
        {
            s_scannedAt = Time.unscaledTime;
            // The lists are rebuilt from scratch each scan so nothing stale accumulates.
            s_hits.Clear();
            s_hurts.Clear();
            // Every collider under a damage effect counts, including those on child objects.
            foreach (DamageEffect effect in Object.FindObjectsOfType<DamageEffect>())
                foreach (Collider c in effect.GetComponentsInChildren<Collider>())
                    s_hits.Add(c);
            foreach (Player player in Object.FindObjectsOfType<Player>())
            {
                Collider c = CrawlFurther.Util.ModUtil.Hurtbox(player.gameObject);
                // Players for which no hurtbox is found are left out.
                if (c != null) s_hurts.Add(c);
            }
        }

        private static void Box(Camera cam, Bounds b, Color color)
        {
            // Bounds corners are projected to viewport space (0 to 1, origin bottom left) and
            // scaled to pixels, with y flipped because GUI coordinates start at the top; Min and
            // Max keep the box ordered if the corners swap. Example: at 1080 rows, viewport y 0.25
            // to 0.75 gives y0 = 270 and y1 = 810.
            Vector3 a = cam.WorldToViewportPoint(b.min);
            Vector3 z = cam.WorldToViewportPoint(b.max);
            float x0 = Mathf.Min(a.x, z.x) * Screen.width, x1 = Mathf.Max(a.x, z.x) * Screen.width;
            float y0 = (1f - Mathf.Max(a.y, z.y)) * Screen.height, y1 = (1f - Mathf.Min(a.y, z.y)) * Screen.height;
            // Boxes lying wholly off screen are skipped.
            if (x1 < 0 || y1 < 0 || x0 > Screen.width || y0 > Screen.height) return;

            // Line thickness scales from a 540-row base and is never below one pixel, so 1080 rows
            // gives 2 pixels.
            float t = Mathf.Max(1f, Screen.height / 540f);
            GUI.color = color;
            Texture2D tex = Texture2D.whiteTexture;
            // Four thin textures tinted by GUI.color form the top, bottom, left and right edges,
            // each drawn inside the box.
            GUI.DrawTexture(new Rect(x0, y0, x1 - x0, t), tex);
            GUI.DrawTexture(new Rect(x0, y1 - t, x1 - x0, t), tex);
            GUI.DrawTexture(new Rect(x0, y0, t, y1 - y0), tex);
            GUI.DrawTexture(new Rect(x1 - t, y0, t, y1 - y0), tex);
        }
    }
}
