/*
 * The crown flies on an arc to the hero's far side, then becomes a shade for the court. During the
 * court, PlanEcho moves echo sites by the shade's offset, and EchoFired turns the shade and swings
 * it. m_court blocks a second throw until the court coroutine ends. Disabling despawns any live
 * crown or shade unless a deload is running.
 */
using System.Collections;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael
{
    // Judgement's court attendant: it throws its crown beside where the penitent stands.
    // For five seconds the crown holds ground, swings, and every shade Umbrael
    // summons is drawn toward it, as if to a banked fire.
    public class KingCrown : UmbraelBehaviour
    {
        public const float Court = 5f;
        public const float Flight = 0.25f;
        public static exSpriteAnimClip BareIdle, BareRun;

        private GameObject m_shade;
        private bool m_court;
        private GameObject m_crown;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_court = false;
            m_shade = null;
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            // Despawns are skipped while SystemMain reports a deload in progress.
            if (m_shade != null && m_shade.activeInHierarchy && !SystemMain.GetDeloadInProgress()) SystemPool.Despawn(m_shade);
            if (m_crown != null && m_crown.activeInHierarchy && !SystemMain.GetDeloadInProgress()) SystemPool.Despawn(m_crown);
            m_crown = null;
            m_shade = null;
        }

        public void ModUmbThrowCrown()
        {
            // Only one court at a time; m_court stays set from throw until the court ends.
            if (m_court) return;
            Vector2 away = Me - HeroPos;
            // away points from the hero toward the king, so the crown lands 10 from the hero on
            // the king's side. If the two overlap, left is used.
            Vector2 land = ModUtil.SafePoint(HeroPos, HeroPos + (away.sqrMagnitude > 1f ? away.normalized : Vector2.left) * 10f, 4f);
            // The throw starts 10 ahead in the facing direction and 18 up.
            StartCoroutine(Throw(Me + new Vector2(Face.x >= 0f ? 10f : -10f, 18f), land));
        }

        private IEnumerator Throw(Vector2 from, Vector2 land)
        {
            m_court = true;
            SetStance(BareIdle, BareRun);
            NextBasic(1);
            GameObject crown = UmbraelFx.Crown != null ? SystemPool.Spawn(UmbraelFx.Crown, from) : null;
            m_crown = crown;
            for (float t = 0f; t < Flight; t += Time.deltaTime)
            {
                if (crown != null)
                {
                    // A sine hump is added to the straight lerp. It peaks 10 high at t = 0.125,
                    // halfway through the flight.
                    Vector2 a = Vector2.Lerp(from, land, t / Flight) + new Vector2(0f, Mathf.Sin(t / Flight * Mathf.PI) * 10f);
                    crown.transform.position = new Vector3(a.x, a.y, crown.transform.position.z);
                }
                yield return null;
            }
            // The crown is despawned on landing, and the shade takes its place.
            if (crown != null && crown.activeInHierarchy) SystemPool.Despawn(crown);
            m_crown = null;
            if (UmbraelFx.CrownShade != null)
            {
                m_shade = SystemPool.Spawn(UmbraelFx.CrownShade, land);
                UmbraelFx.Play(m_shade, UmbraelFx.ShadeRise);
                yield return new WaitForSeconds(0.34f);
                UmbraelFx.Play(m_shade, UmbraelFx.ShadeIdle);
            }
            // With a shade, the rise plus this wait totals Court. Without one, only 4.66 seconds
            // pass.
            yield return new WaitForSeconds(Court - 0.34f);
            if (m_shade != null)
            {
                UmbraelFx.Play(m_shade, UmbraelFx.ShadeFade);
                yield return new WaitForSeconds(0.3f);
                // The shade may already be gone, so only a still-active one is despawned.
                if (m_shade.activeInHierarchy) SystemPool.Despawn(m_shade);
                m_shade = null;
            }
            m_court = false;
            SetStance(null, null);
            NextBasic(0);
        }

        public override void PlanEcho(EchoPlan plan)
        {
            if (m_shade == null || !m_shade.activeInHierarchy) return;
            Vector2 off = (Vector2)m_shade.transform.position - Me;
            // Every site moves by the same offset, keeping its spread. A shade 30 right of the
            // king moves all echoes 30 right.
            for (int i = 0; i < plan.sites.Count; i++) plan.sites[i] = plan.sites[i] + off;
        }
        public override void EchoFired(GameObject echo, Vector2 site, EchoPlan plan)
        {
            if (m_shade == null || !m_shade.activeInHierarchy) return;
            Vector3 sc = m_shade.transform.localScale;
            // The sign of x scale is set from Face, keeping its size.
            m_shade.transform.localScale = new Vector3(Mathf.Abs(sc.x) * (Face.x >= 0f ? 1f : -1f), sc.y, sc.z);
            // Started by name so each echo restarts the swing from its beginning.
            StopCoroutine("Swing");
            StartCoroutine("Swing");
        }
        private IEnumerator Swing()
        {
            UmbraelFx.Play(m_shade, UmbraelFx.ShadeSwing);
            yield return new WaitForSeconds(0.41f);
            // Idle only resumes if the court is still running.
            if (m_shade != null && m_court) UmbraelFx.Play(m_shade, UmbraelFx.ShadeIdle);
        }
    }
}
