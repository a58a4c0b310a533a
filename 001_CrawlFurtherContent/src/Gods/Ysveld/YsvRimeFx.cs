using BepInEx.Logging;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    // Attached to Ysveld's fast attacks: any contact that lands on the hero adds Rime -- the
    // attacker's PipsPerHit, or one pip if it has none. With coldSnap, a hit on a hero already
    // at two stacks adds two pips without the same-source debounce.
    public class YsvRimeFx : MonoBehaviour
    {
        public bool coldSnap;

        private void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_victim == null || d.m_isDamageFromStatus) return;
            GameObject hero = ModUtil.Hero();
            if (hero == null || d.m_victim != hero) return;
            YsvRime rime = YsvRime.Of(hero);
            if (coldSnap && rime.Stacks == 2)
            {
                rime.Add(d.m_source, 2, true);
                return;
            }
            GameObject from = d.m_source != null ? d.m_source.m_sourceOwner : null;
            YsveldBehaviour behaviour = from != null ? from.GetComponent<YsveldBehaviour>() : null;
            int pips = behaviour != null ? behaviour.PipsPerHit : 1;
            rime.Add(d.m_source, pips, pips > 1);
        }
    }
}
