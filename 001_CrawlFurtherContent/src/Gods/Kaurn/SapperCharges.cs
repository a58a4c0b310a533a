using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// The sapper lays shaped charges around the hero. Three leave its bomb pocket on arcing
    /// lobs and land around where you are standing when they are thrown.
    /// </summary>
    public class SapperCharges : KaurnBehaviour
    {
        public const int Count = 3;
        public const float Near = 16f;
        public const float Far = 28f;

        public void KrnLayCharges()
        {
            if (KaurnFx.ChargeLob == null) return;
            Vector2 hero = HeroPos;
            float fan = Random.Range(0f, 360f);
            for (int i = 0; i < Count; i++)
            {
                float a = (fan + i * 360f / Count + Random.Range(-20f, 20f)) * Mathf.Deg2Rad;
                float d = Random.Range(Near, Far);
                Vector2 to = ModUtil.SafePoint(hero, hero + new Vector2(Mathf.Cos(a), Mathf.Sin(a) * 0.6f) * d, 6f);
                var lob = FxFactory.SpawnOwned(KaurnFx.ChargeLob, Me + new Vector2(12f * Side, Near), Own, 0f);
                KrnLobFx fx = lob != null ? lob.GetComponent<KrnLobFx>() : null;
                if (fx != null) { fx.target = to; fx.time = 0.4f + i * 0.08f; }
            }
        }
    }
}
