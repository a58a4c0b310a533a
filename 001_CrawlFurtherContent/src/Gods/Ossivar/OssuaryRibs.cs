/*
 * Raises a ring of bone ribs around the spot where the hero stood. OssRibCrack checks range and a
 * clear line, plays the crack effect at once, then starts Cage. After Crack seconds, Cage places
 * up to six ribs on an ellipse around that saved point.
 */
using System.Collections;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    /// <summary>Ossuary Cage: the ground cracks beneath the hero and a cage of bone ribs rises around it.</summary>
    public class OssuaryRibs : OssBehaviour
    {
        public const float Crack = 0.4f;
        public const float Reach = 130f;
        public const float Rx = 22f;
        public const float Ry = 16f;
        public const int Ribs = 6;

        public void OssRibCrack()
        {
            if (!Alive || Hero == null) return;

            Vector2 at = HeroPos;

            if ((at - Me).sqrMagnitude > Reach * Reach || !ModUtil.Clear(Me, at)) return;

            if (OssivarFx.RibCrack != null) SystemPool.Spawn(OssivarFx.RibCrack, at);

            StartCoroutine(Cage(at));
        }

        private IEnumerator Cage(Vector2 at)
        {
            yield return new WaitForSeconds(Crack);

            if (!Alive || OssivarFx.Rib == null) yield break;

            for (int i = 0; i < Ribs; i++)
            {
                float ang = i * 360f / Ribs;
                // With Ribs = 6 the angles are 0, 60, …, 300; at 0 a rib lands 22 to the right, at
                // 90 it lands 16 above.
                Vector2 spot = at + new Vector2(Mathf.Cos(ang * Mathf.Deg2Rad) * Rx, Mathf.Sin(ang * Mathf.Deg2Rad) * Ry);

                // A rib is skipped if SafePoint returns anything but the spot itself, or if the
                // spot is occupied; the others still spawn.
                if (ModUtil.SafePoint(at, spot, 2f) != spot || OssFloor.Occupied(spot, 4f, 3f)) continue;

                GameObject rib = SystemPool.Spawn(OssivarFx.Rib, spot);

                if (rib == null) continue;

                (rib.GetComponent<OssRibFx>() ?? rib.AddComponent<OssRibFx>()).Begin(spot.x < at.x - 1f, ang + 90f);
            }
        }
    }
}
