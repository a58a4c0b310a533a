using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
    /// <summary>
    /// The living card: the playing card rides over the head of the
    /// nearest Jinx, pixel-snapped and just in front of the body.
    /// </summary>
    public class JinxCardOverHead : MonoBehaviour
    {
        /// <summary>Height of the card over the owner's head.</summary>
        public const float Lift = 3f;

        private GameObject m_owner;

        /// <summary>Claim the nearest live Jinx (called at staging).</summary>
        public void Bind()
        {
            m_owner = null;
            Vector2 ownerSpot = (Vector2)transform.position - new Vector2(0f, 18f); // the owner's spot below the card
            float best = 6.25f; // within 2.5 units
            foreach (ModMonster m in Object.FindObjectsOfType<ModMonster>())
            {
                if (m == null || !(m.Traits is JinxTraits)) continue;
                float d = ((Vector2)m.transform.position - ownerSpot).sqrMagnitude;
                if (d < best) { best = d; m_owner = m.gameObject; }
            }
            LateUpdate(); // placed before it can show
        }

        private void OnDisable() { m_owner = null; }

        private void LateUpdate()
        {
            if (m_owner == null) return;
            if (!m_owner.activeInHierarchy) { m_owner = null; return; }
            Vector2 tip = FloatNumber.OverHead(m_owner, Lift);
            transform.position = new Vector3(
                Mathf.Round(tip.x), Mathf.Round(tip.y),
                m_owner.transform.position.z - 0.06f); // just in front of the body
        }
    }
}
