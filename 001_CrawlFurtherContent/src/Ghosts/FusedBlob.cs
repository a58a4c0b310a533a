/*
 * Hands its body and its own special timer to AiSpecial.Drive each frame while the body is alive.
 * OnDisable resets the timer, so a body that is enabled again charges from zero.
 */
using UnityEngine;

namespace CrawlFurther.Content.Ghosts
{
    // Lets the AI fire the blob's special.
    public class FusedBlob : MonoBehaviour
    {
        private Player m_player;
        private Health m_health;
        private float m_specialTimer;

        private void Awake()
        {
            m_player = GetComponent<Player>();
            m_health = GetComponent<Health>();
        }

        private void OnDisable()
        {
            m_specialTimer = 0f;
        }

        private void Update()
        {
            if (m_player == null || m_health == null || !m_health.IsAlive())
            {
                return;
            }
            AiSpecial.Drive(m_player, ref m_specialTimer);
        }
    }
}
