using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar {
    /// <summary>
    /// A headstone: stands as solid ground once nothing occupies its spot,
    /// cracks when toppled and falls along the push, hurting along its length
    /// and toppling standing headstones in its line. Left standing, it
    /// crumbles after its life; either way it ends as a rubble pile.
    /// </summary>
    public class OssHeadstoneFx : Registered<OssHeadstoneFx> {
        public const float Life = 6f;
        public const float CrackTime = 0.24f;
        public const float FallLength = 28f;
        public const float ChainReach = 30f;

        enum State { Stand, Crack, Fall, Gone }

        State m_state;
        GameObject m_body;
        exSpriteAnimation m_anim;
        DamageSource m_src;
        Vector2 m_dir;
        float m_t;
        bool m_solid;

        public bool Standing {
            get { return m_state == State.Stand && isActiveAndEnabled; }
        }

        /// <summary>Called by the composite the moment it is thrown.</summary>
        public void Begin(DamageSource src) {
            m_src = src;
            m_state = State.Stand;
            m_t = 0f;
            m_solid = false;
            m_dir = Vector2.zero;
            transform.localScale = Vector3.one;
            m_body = OssFloor.Body(gameObject, 10f, 4f, 1f, 0f);
            m_anim = GetComponent<exSpriteAnimation>();
        }

        protected override void OnDisable() {
            base.OnDisable();
            if (m_body != null) m_body.SetActive(false);
            m_solid = false;
        }

        void Play(exSpriteAnimClip c) {
            if (m_anim != null && c != null) m_anim.Play(c, 0);
        }

        /// <summary>
        /// Knocked over: it cracks, then falls along <paramref name="away"/>.
        /// </summary>
        public void Topple(Vector2 away, DamageSource by) {
            if (m_state != State.Stand) return;
            m_dir = away.sqrMagnitude > 0.01f ? away.normalized : Vector2.right;
            if (by != null) m_src = by;
            m_state = State.Crack;
            m_t = 0f;
            Play(OssivarFx.StoneCrack);
        }

        void Fall() {
            m_state = State.Fall;
            m_t = 0f;
            if (m_body != null) m_body.SetActive(false);
            // One clip along the fall (read left or right by flipping the
            // transform), one per end.
            if (Mathf.Abs(m_dir.x) >= Mathf.Abs(m_dir.y) * 0.6f) {
                transform.localScale = new Vector3(m_dir.x < 0f ? -1f : 1f, 1f, 1f);
                Play(OssivarFx.StoneFallSide);
            } else {
                Play(m_dir.y < 0f ? OssivarFx.StoneFallFront : OssivarFx.StoneFallBack);
            }
            Vector2 at = transform.position;
            // The fall's hit, centred halfway along it and turned with it.
            if (OssivarFx.StoneFall != null)
                FxFactory.SpawnOwned(OssivarFx.StoneFall,
                    at + m_dir * (FallLength * 0.5f), m_src,
                    Mathf.Atan2(m_dir.y, m_dir.x) * Mathf.Rad2Deg);
            foreach (OssHeadstoneFx o in Snapshot()) {
                if (o == null || o == this || !o.Standing) continue;
                Vector2 d = o.Pos - at;
                float along = Vector2.Dot(d, m_dir);
                if (along <= 0f || along > ChainReach) continue;
                if (Mathf.Abs(d.x * m_dir.y - d.y * m_dir.x) > 9f) continue;
                o.Topple(m_dir, m_src);
            }
        }

        void Update() {
            m_t += Time.deltaTime;
            Vector2 pos = transform.position;
            switch (m_state) {
                case State.Stand:
                    if (!m_solid && !OssFloor.Occupied(pos, 8f, 4f)) {
                        m_solid = true;
                        if (m_body != null) m_body.SetActive(true);
                    }
                    if (m_t > Life) {
                        m_state = State.Gone;
                        m_t = 0f;
                        if (m_body != null) m_body.SetActive(false);
                        Play(OssivarFx.StoneCrumble);
                    }
                    break;
                case State.Crack:
                    if (m_t > CrackTime) Fall();
                    break;
                case State.Fall:
                    if (m_t > 0.35f) {
                        m_state = State.Gone;
                        m_t = 0f;
                        Play(OssivarFx.StoneCrumble);
                    }
                    break;
                case State.Gone:
                    if (m_t > 0.45f) {
                        Vector2 end = m_dir.sqrMagnitude < 0.01f
                            ? pos : pos + m_dir * 12f;
                        OssFloor.DropPile(pos, end, m_src);
                        transform.localScale = Vector3.one;
                        SystemPool.Despawn(gameObject);
                    }
                    break;
            }
        }
    }
}
