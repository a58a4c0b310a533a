using System.Collections;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    /// <summary>Line of headstones raised toward the hero, then the sledgehammer knock across.</summary>
    public class TombStones : OssBehaviour
    {
        public const float Gap = 14f;
        public const float Reach = 90f;
        public const float KnockRange = 16f;

        public void OssRaiseStones()
        {
            if (Alive) StartCoroutine(Raise());
        }

        private IEnumerator Raise()
        {
            Vector2 me = Me;
            Vector2 toward = HeroPos - me;

            if (Hero == null || toward.sqrMagnitude < 1f) toward = Face * 50f;

            float dist = Mathf.Clamp(toward.magnitude, 26f, Reach);
            Vector2 dir = toward.normalized;
            DamageSource src = Own; // one shared source for every stone

            // Three stones along the line of attack, raised a breath apart
            for (int i = -1; i <= 1; i++)
            {
                if (!Alive) yield break;

                Vector2 spot = me + dir * (dist + i * Gap);
                Vector2 safe = ModUtil.SafePoint(me, spot, 8f);

                if ((safe - spot).sqrMagnitude < 4f) // a wall before that stone skips it
                {
                    if (OssivarFx.StoneRise != null) FxFactory.SpawnOwned(OssivarFx.StoneRise, safe, src, 0f);

                    GameObject stone = OssivarFx.Headstone != null ? SystemPool.Spawn(OssivarFx.Headstone, safe) : null;

                    if (stone != null)
                        (stone.GetComponent<OssHeadstoneFx>() ?? stone.AddComponent<OssHeadstoneFx>()).Begin(src);
                }

                yield return new WaitForSeconds(0.08f);
            }
        }

        /// <summary>Knock trigger: topple every headstone across in front.</summary>
        public void OssMalletKnock()
        {
            Vector2 line = Me + Face * Gap;

            foreach (OssHeadstoneFx s in Registered<OssHeadstoneFx>.Snapshot())
            {
                if (s == null || !s.Standing) continue;
                if ((s.Pos - line).sqrMagnitude >= KnockRange * KnockRange) continue;

                s.Topple(s.Pos - Me, Own);
            }
        }
    }
}
