/*
 * Two hooks. A peck that hits a bleeding hero, at most once every 0.4 seconds, spawns a splinter
 * effect and drops a bone pile next to him. The caw animation call hops every unlocked pile within
 * 60 up to 20 toward whichever live Ossivar monster is nearest to that pile.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // Over Crow: a peck that lands on a bleeding hero drops a pile
    // just behind him, toward the crow; a caw hops every unlocked pile
    // within range toward the nearest living kin.
    public class CrowPicker : OssBehaviour
    {
        public const float CawRange = 60f;
        public const float CawHop = 20f;

        private float m_lastSplinter;

        public override void OnHitHero(DamageInfo d)
        {
            if (!From(d, OssivarFx.CrowPeck) || !HeroBleeding
                    || Time.time - m_lastSplinter < 0.4f) return;
            m_lastSplinter = Time.time;
            Vector2 heroPos = HeroPos;
            if (OssivarFx.Splinter != null) SystemPool.Spawn(OssivarFx.Splinter, heroPos);
            Vector2 back = Me - heroPos;
            // Pointing from hero to crow puts the pile on the crow's side; if the two overlap, the
            // crow's rear is used.
            back = back.sqrMagnitude > 0.01f ? back.normalized : -Face;
            // The pile lands ten units along that direction, scattered by up to 3.
            OssFloor.DropPile(heroPos, heroPos + back * 10f + Random.insideUnitCircle * 3f, Own);
        }

        public void OssCaw()
        {
            if (!Alive) return;
            if (OssivarFx.Caw != null) SystemPool.Spawn(OssivarFx.Caw, Me);
            // Iterates a snapshot, so hops made during the loop do not disturb it.
            foreach (BonePileFx p in Registered<BonePileFx>.Snapshot())
            {
                if (p == null || p.Locked || (p.Pos - Me).sqrMagnitude > CawRange * CawRange) continue;
                OssivarMonster kin = NearestKin(p.Pos);
                if (kin != null) p.Hop(kin.transform.position, CawHop);
            }
        }

        private static OssivarMonster NearestKin(Vector2 at)
        {
            OssivarMonster best = null;
            float bd = float.MaxValue;
            // Scans every Ossivar monster once for each pile in range. Inactive or dead ones are
            // skipped, and null is returned if none qualify.
            foreach (OssivarMonster k in Object.FindObjectsOfType<OssivarMonster>())
            {
                if (k == null || !k.isActiveAndEnabled) continue;
                Health h = k.GetComponent<Health>();
                if (h == null || !h.IsAlive()) continue;
                float d = ((Vector2)k.transform.position - at).sqrMagnitude;
                if (d < bd) { bd = d; best = k; }
            }
            return best;
        }
    }
}
