using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Jinx
{
    // Jinx's Luckiness: a six on a die card's roll makes her lucky — the
    // next basic attack changes, she takes the lucky stance and shows the
    // lucky indicator until the twin throw clears it.
    public class ImpLuck : JinxBehaviour
    {
        public static exSpriteAnimClip LuckyIdle;
        public static exSpriteAnimClip LuckyRun;

        private bool m_lucky;

        protected override void OnEnable()
        {
            base.OnEnable();
            SetLucky(false);
        }

        private void SetLucky(bool on)
        {
            m_lucky = on;
            NextBasic(on ? 1 : 0);
            SetStance(on ? LuckyIdle : null, on ? LuckyRun : null);
            if (JinxFx.Lucky != null)
                ModInd.Set(gameObject, JinxFx.Lucky, on && Alive, 0f);
        }

        public override void OnAttackSpawned(GameObject fx, GameObject template)
        {
            if (m_lucky || template != JinxFx.Die) return;
            ChanceFx roll = fx.GetComponent<ChanceFx>();
            if (roll != null && roll.lastRoll == 6) SetLucky(true);
        }

        public void ModJinxTwinThrown()
        {
            SetLucky(false);
        }
    }
}
