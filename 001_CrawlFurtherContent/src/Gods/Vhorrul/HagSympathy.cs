using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Sets a poppet at a nearby flame; with the hero far away, its hex flames head for the poppet.</summary>
    public class HagSympathy : VhorrulBehaviour
    {
        public const float Reach = 20f;
        public const float FarHero = 40f;

        public void VhPoppet()
        {
            if (!Alive || VhorrulFx.Poppet == null) return;
            if (VhPoppetFx.Of(gameObject) != null) return;   // one poppet at a time
            var igniter = Registered<IgniterFx>.Nearest(Me, Reach, f => !f.gameObject.name.StartsWith("ModVhHexFlame"));
            var at = igniter != null ? igniter.Pos : Me + Face * 10f;
            FxFactory.SpawnOwned(VhorrulFx.Poppet, at, Own, 0f);
        }

        public override void OnAttackSpawned(GameObject fx, GameObject template)
        {
            // with the hero far off, each hex flame turns towards the poppet
            if (template != VhorrulFx.HexFlame || HeroDist < FarHero) return;
            var poppet = VhPoppetFx.Of(gameObject);
            var motion = fx.GetComponent<ParticleMotion>();
            if (poppet == null || motion == null) return;
            var d = poppet.Pos + new Vector2(0f, 3f) - (Vector2)fx.transform.position;
            if (d.sqrMagnitude < 1f) return;
            motion.SetDirection(d.normalized);
            fx.transform.rotation = Quaternion.Euler(0f, 0f, AngleOf(d));
        }
    }
}
