using System.Collections;
using UnityEngine;
using CrawlFurther.Objects;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Objects {
    // Watches the barb's flight and yanks the hero back the instant it connects.
    // Self-disarms on contact, then runs a short pull coroutine on the hero.
    public class ObjHookFx : MonoBehaviour {
        private Vector2 m_origin;
        private bool m_done;

        public void Arm() {
            m_origin = (Vector2)transform.position;
            m_done = false;
        }

        private void Update() {
            if (m_done) return;
            GameObject hero = ModUtil.Hero();
            if (hero == null) return;

            Vector2 hp = hero.transform.position;
            if ((((Vector2)transform.position) - hp).sqrMagnitude > 121f) return; // >11 u

            Health hh = hero.GetComponent<Health>();
            if (hh == null || !hh.IsAlive()) return;

            m_done = true;

            if (ObjectPack.HookYank != null) {
                SystemPool.Spawn(ObjectPack.HookYank,
                    (Vector3)(hp + new Vector2(0f, 6f)));
            }

            ObjectKit.Run(Haul(hero, m_origin));
        }

        // Pulls the hero toward the origin in a few short steps.
        // Stops the moment the hero is close enough to land on.
        private static IEnumerator Haul(GameObject hero, Vector2 to) {
            for (int i = 0; i < 6; i++) {
                if (hero == null || !hero.activeInHierarchy) yield break;
                if ((to - (Vector2)hero.transform.position).sqrMagnitude < 144f) yield break;
                ModUtil.Pull(hero, to, 140f);
                yield return new WaitForSeconds(0.05f);
            }
        }
    }
}
