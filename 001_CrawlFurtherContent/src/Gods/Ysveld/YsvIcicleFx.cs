using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    // Behaviour on an icicle: on landing on frozen ground it shatters into a three-way fan of
    // shards at a random starting angle. Mark icicles don't shatter -- they only play the ice clip.
    public class YsvIcicleFx : MonoBehaviour
    {
        public bool mark;   // mark icicles only play the ice clip
        private bool m_done;

        private void OnEnable() { m_done = false; }

        private void Update()
        {
            if (m_done) return;
            m_done = true;
            Vector2 p = transform.position;
            if (YsvFloor.Count == 0 || !YsvFloor.Covers(p)) return;
            if (mark) { YsvUtil.Play(gameObject, YsveldFx.IcicleIceClip); return; }
            if (YsveldFx.SkidShard == null) return;
            DamageSource src = FxFactory.SourceOf(gameObject);
            float baseDeg = UnityEngine.Random.Range(0f, 120f);
            for (int i = 0; i < 3; i++)
                FxFactory.SpawnOwned(YsveldFx.SkidShard, p + new Vector2(0f, 2f), src, baseDeg + i * 120f);
        }
    }

    // Behaviour on a moving particle: plays the lens clip when it passes over frozen ground and
    // the prism clip when it leaves it, and while over ice bends its path 260DEG/sec toward the hero.
    public class YsvLensFx : MonoBehaviour
    {
        public const float Turn = 260f; // DEG/sec

        private ParticleMotion m_motion;
        private bool m_lens;

        private void Awake() { m_motion = GetComponent<ParticleMotion>(); }

        private void OnEnable() { m_lens = false; }

        private void Update()
        {
            if (m_motion == null) return;
            Vector2 p = transform.position;
            bool lens = YsvFloor.Count > 0 && YsvFloor.Covers(p - new Vector2(0f, 6f));
            if (lens != m_lens)
            {
                m_lens = lens;
                YsvUtil.Play(gameObject, lens ? YsveldFx.LensClip : YsveldFx.PrismClip);
            }
            if (!lens) return;
            GameObject hero = ModUtil.Hero();
            Vector2 v = m_motion.GetVelocity();
            if (hero == null || v.sqrMagnitude < 1f) return;
            Vector2 toward = (Vector2)hero.transform.position + new Vector2(0f, 8f) - p;
            float haveDeg = Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
            float wantDeg = Mathf.Atan2(toward.y, toward.x) * Mathf.Rad2Deg;
            float bend = Mathf.MoveTowardsAngle(haveDeg, wantDeg, Turn * Time.deltaTime);
            m_motion.SetDirection(new Vector2(Mathf.Cos(bend * Mathf.Deg2Rad), Mathf.Sin(bend * Mathf.Deg2Rad)));
        }
    }
}
