/*
 * A pooled floor object listed in the Registered<BonePileFx> registry. Its flags and vein art are
 * reset on enable, and the veins are detached and returned to the pool on disable or consume. Hop
 * moves the pile along a short arc over a quarter second toward a point, and a new hop cancels any
 * hop already in flight.
 */
using System.Collections;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // A bone pile on the floor: it can be filled with marrow (veins
    // shown in front of it), hopped toward a point unless locked, or
    // consumed.
    public class BonePileFx : Registered<BonePileFx>
    {
        private GameObject m_veins;

        public bool Locked { get; set; }
        public bool Marrow { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            Locked = false;
            Marrow = false;
            // Pool reuse could otherwise carry veins over from a previous life.
            DropVeins();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            StopAllCoroutines();
            DropVeins();
        }

        public void FillMarrow()
        {
            if (Marrow) return;
            Marrow = true;
            // The pile counts as filled even when no vein art is set.
            if (OssivarFx.MarrowVeins == null) return;
            m_veins = SystemPool.Spawn(OssivarFx.MarrowVeins, transform.position);
            if (m_veins != null) ModAttach.Front(m_veins, gameObject, 0.03f);
        }

        private void DropVeins()
        {
            if (m_veins == null) return;
            ModAttach.Drop(m_veins, gameObject);
            // The veins are detached first, then despawned only if still active.
            if (m_veins.activeInHierarchy) SystemPool.Despawn(m_veins);
            m_veins = null;
        }

        public void Consume()
        {
            DropVeins();
            // Removed from the registry before the pool takes the object back.
            All.Remove(this);
            SystemPool.Despawn(gameObject);
        }

        public void Hop(Vector2 to, float dist)
        {
            if (!isActiveAndEnabled || Locked) return;
            Vector2 s = transform.position;
            Vector2 step = to - s;
            // Targets closer than 2 are ignored.
            if (step.sqrMagnitude < 2 * 2) return;
            StopAllCoroutines();
            // The hop stops 2 short of the target and is capped at dist: a target 15 away with
            // dist 20 moves 13.
            StartCoroutine(HopTo(ModUtil.SafePoint(s,
                    s + step.normalized * Mathf.Min(dist, step.magnitude - 2), 3f)));
        }

        private IEnumerator HopTo(Vector2 end)
        {
            Vector2 start = transform.position;
            float z = transform.position.z;
            for (float t = 0; t < 1; t += Time.deltaTime / 0.25f)
            {
                // A sine lift peaking at 6 halfway through makes the pile arc; z is kept so the
                // draw order does not change.
                Vector2 p = Vector2.Lerp(start, end, t)
                        + new Vector2(0, Mathf.Sin(t * Mathf.PI) * 6f);
                transform.position = new Vector3(p.x, p.y, z);
                yield return null;
            }
            transform.position = new Vector3(end.x, end.y, z);
        }
    }
}
