using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Sylvene {
    public class SylveneMonster : MonsterBehaviour {
        private PlayerMovement m_move;

        protected override void Awake() {
            base.Awake();
            m_move = GetComponent<PlayerMovement>();
        }

        /// <summary>
        ///Plants one Orchard seed on each side of the monster, 7 units away horizontally and up to 3 units above or below it.
        ///</summary>
        public void ModSowSeeds() {
            Vector2 origin = transform.position;
            for (int i = 0; i < 2; i++) {
                Vector2 raw = new Vector2(i == 0 ? -7f : 7f, Random.Range(-3f, 3f));
                Orchard.Plant(SylveneFx.Seed, origin, origin + raw, Monster.OwnSource());
            }
        }

        /// <summary>
        ///Pushes the monster opposite to its facing direction with the given speed.
        ///</summary>
        public void ModSylRecoil(float speed) {
            if (m_move == null || Monster == null || !Monster.Alive) return;

            Vector2 dir = m_move.GetFaceDirection();
            if (dir.sqrMagnitude < 0.01f) return;

            m_move.Push(-dir.normalized * speed, 0.25f);
        }

        /// <summary>
        ///True for a living, non-ghost Sylvene monster that is not part of a boss.
        ///</summary>
        public static bool IsKin(GameObject go) {
            if (go == null || go.GetComponent<SylveneMonster>() == null) return false;

            Health hp = go.GetComponent<Health>();
            Player pl = go.GetComponent<Player>();
            return hp != null && hp.IsAlive() && pl != null && !ModUtil.IsGhost(pl) && go.GetComponentInParent<Boss>() == null;
        }
    }
}
