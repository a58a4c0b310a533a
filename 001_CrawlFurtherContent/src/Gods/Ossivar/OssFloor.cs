/*
 * Static helpers that build pieces of the god's terrain and creatures. They add a switched-off box
 * body on a wall layer, test whether a living player stands near a point, turn an object into a
 * prop-damageable target, keep a pooled chain of segments stretched between two points, and drop
 * bone piles. OssHarpoonFx, declared here as well, catches an unlocked bone pile close below its
 * tip, passes it to the SpinehookReel on its source's owner, and then despawns itself.
 */
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // The shared geometry for the things the god's land and hunters are made of.
    public static class OssFloor
    {
        /// <summary>
        /// The layer index given to every body Body makes.
        /// </summary>
        const int WallBase = 24;

        public static GameObject Body(GameObject owner, float w, float h, float dy = 1f, float angle = 0f)
        {
            Transform t = owner.transform.Find("OssBody");
            // An existing OssBody child is reused, so calling Body again reconfigures it rather
            // than adding a duplicate.
            GameObject body = t != null ? t.gameObject : new GameObject("OssBody");
            body.layer = WallBase;
            body.transform.SetParent(owner.transform, false);
            // dy raises the box, and z is set to 5.
            body.transform.localPosition = new Vector3(0f, dy, 5f);
            body.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
            body.transform.localScale = Vector3.one;
            BoxCollider bc = body.GetComponent<BoxCollider>() ?? body.AddComponent<BoxCollider>();
            // The box is 150 deep in z.
            bc.size = new Vector3(w, h, 150f);
            // Left inactive; the owner switches it on.
            body.SetActive(false);
            return body;
        }

        // Whether a living active player stands within the box around the point.
        public static bool Occupied(Vector2 p, float rx = 7.0f, float ry = 5f)
        {
            List<PlayerData> ps = SystemPlayers.GetActivePlayers();
            if (ps == null) return false;
            foreach (PlayerData d in ps)
            {
                GameObject o = d != null ? d.GameObject : null;
                if (o == null || !o.activeInHierarchy) continue;
                Health h = o.GetComponent<Health>();
                // A player with no Health counts as living.
                if (h != null && !h.IsAlive()) continue;
                Vector2 dd = (Vector2)o.transform.position - p;
                // A strict box test: with the defaults, an offset of (6.9, 4.9) counts and (7, 0)
                // does not.
                if (Mathf.Abs(dd.x) < rx && Mathf.Abs(dd.y) < ry) return true;
            }
            return false;
        }

        // A Health open to damageable-prop damage, with a kinematic collider on the DamagableProp layer.
        public static Health Hittable(GameObject go, float w, float h, float cy)
        {
            Health hp = go.GetComponent<Health>() ?? go.AddComponent<Health>();
            // Full health of 999, open only to damageable-prop damage, with no invulnerability
            // after spawning.
            R.Set(hp, "m_healthMax", 999f);
            R.Set(hp, "m_healthCurrent", 999f);
            R.Set(hp, "m_flashOnHit", true);
            R.Set(hp, "m_allowedDamageSource", eAllowedDamageSource.DamagableProp);
            R.Set(hp, "m_spawnInvulnerableTime", 0f);

            Transform t = go.transform.Find("Damagable");
            GameObject d = t != null ? t.gameObject : new GameObject("Damagable");
            int dl = LayerMask.NameToLayer("DamagableProp");
            // Falls back to layer 25 if no layer is named DamagableProp.
            d.layer = dl >= 0 ? dl : 25;
            d.transform.SetParent(go.transform, false);
            d.transform.localPosition = Vector3.zero;
            Rigidbody rb = d.GetComponent<Rigidbody>() ?? d.AddComponent<Rigidbody>();
            // Kinematic and without gravity, so physics leaves the collider where it is placed
            // while it still takes hits.
            rb.isKinematic = true;
            rb.useGravity = false;
            BoxCollider bc = d.GetComponent<BoxCollider>() ?? d.AddComponent<BoxCollider>();
            bc.size = new Vector3(w, h, 200f);
            bc.center = new Vector3(0f, cy, 0f);
            bc.isTrigger = false;
            return hp;
        }

        // Lays pooled segments along the line from a to b and despawns the rest.
        public static void Line(List<GameObject> segs, GameObject tmpl, Vector2 a, Vector2 b, int maxSegs = 10)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            // One segment per 12 units, rounded up and clamped to 1..maxSegs. A length of 30 gives
            // 3 segments, and a length of 200 gives 17, clamped to 10. A length under 1 or a
            // missing template gives 0, which clears the whole chain.
            int n = len < 1f || tmpl == null ? 0 : Mathf.Clamp(Mathf.CeilToInt(len / 12f), 1, maxSegs);
            float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            for (int i = 0; i < n; i++)
            {
                while (segs.Count <= i) segs.Add(null);
                GameObject s = segs[i];
                // Empty slots and despawned segments are refilled from the pool.
                if (s == null || !s.activeInHierarchy)
                {
                    s = SystemPool.Spawn(tmpl, a);
                    segs[i] = s;
                }
                // A failed spawn leaves that slot null and moves on.
                if (s == null) continue;
                // Segment i is centred at fraction (i + 0.5) / n of the line.
                Vector2 c = a + d * ((i + 0.5f) / n);
                s.transform.position = new Vector3(c.x, c.y, s.transform.position.z);
                s.transform.rotation = Quaternion.Euler(0f, 0f, ang);
                // Stretches each 12-unit segment to cover len / n, e.g. 30 / 3 / 12 = 0.833, or
                // 200 / 10 / 12 = about 1.67.
                s.transform.localScale = new Vector3(len / n / 12f, 1f, 1f);
            }
            Clear(segs, n);
        }

        public static void Clear(List<GameObject> segs, int from = 0)
        {
            // Walks backward so RemoveAt does not shift the entries still to be visited; null and
            // inactive entries are removed without a despawn.
            for (int i = segs.Count - 1; i >= from; i--)
            {
                if (segs[i] != null && segs[i].activeInHierarchy) SystemPool.Despawn(segs[i]);
                segs.RemoveAt(i);
            }
        }

        // A bone pile dropped at a safe point between from and p, owned by src.
        public static BonePileFx DropPile(Vector2 from, Vector2 p, DamageSource src)
        {
            // Returns null when there is no bone pile template.
            if (OssivarFx.BonePile == null) return null;
            GameObject fx = FxFactory.SpawnOwned(OssivarFx.BonePile, ModUtil.SafePoint(from, p, 4f), src, 0f);
            return fx != null ? fx.GetComponent<BonePileFx>() : null;
        }
    }

    // A harpoon tip that catches the nearest unlocked bone pile and hands it to its owner's reel.
    public class OssHarpoonFx : MonoBehaviour
    {
        /// <summary>
        /// Bite is the catch radius around a point Height below the tip.
        /// </summary>
        public const float Bite = 8f;
        public const float Height = 16f;   // the catch is centred this far below the tip
        /// <summary>
        /// Allows one catch per enable.
        /// </summary>
        bool m_done;
        void OnEnable() { m_done = false; }

        void Update()
        {
            if (m_done) return;
            BonePileFx p = Registered<BonePileFx>.Nearest((Vector2)transform.position - new Vector2(0f, Height), Bite,
                delegate (BonePileFx pp) { return !pp.Locked; });
            if (p == null) return;
            m_done = true;
            DamageSource src = FxFactory.SourceOf(gameObject);
            GameObject owner = src != null ? src.m_sourceOwner : null;
            SpinehookReel r = owner != null ? owner.GetComponent<SpinehookReel>() : null;
            if (r != null) r.Reel(p);
            // Despawns after a catch even when no reel was found, in which case the pile is left
            // where it is.
            SystemPool.Despawn(gameObject);
        }
    }
}
