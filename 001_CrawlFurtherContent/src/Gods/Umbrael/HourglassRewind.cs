using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael
{
    // Marks where the creature stands and how much health it has; after the delay it
    // returns there, and the health lost in between is given back.
    public class HourglassRewind : UmbraelBehaviour
    {
        public const float Delay = 2.5f;
        public static exSpriteAnimClip SnapClip;

        public void ModUmbRewindMark()
        {
            if (Hp == null) return;
            if (UmbraelFx.RewindMark != null) SystemPool.Spawn(UmbraelFx.RewindMark, Me);
            StopCoroutine("Rewind");
            StartCoroutine("Rewind", new Vector3(Me.x, Me.y, Hp.GetHealthCurrent()));
        }

        private System.Collections.IEnumerator Rewind(Vector3 mark)
        {
            yield return new WaitForSeconds(Delay);
            if (!Alive) yield break;
            Vector2 at = new Vector2(mark.x, mark.y);
            Vector2 now = Me;
            if (UmbraelFx.RewindSnap != null) SystemPool.Spawn(UmbraelFx.RewindSnap, now);
            UmbraelEcho.Rewind(Monster, at - now);
            ModUtil.Teleport(gameObject, ModUtil.SafePoint(now, at, 3f));
            if (UmbraelFx.RewindSnap != null) SystemPool.Spawn(UmbraelFx.RewindSnap, Me);
            float owed = mark.z - Hp.GetHealthCurrent();
            if (owed > 0.01f) Monster.Heal(owed);
            Flourish(SnapClip);
        }
    }
}
