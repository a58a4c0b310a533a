using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    // Behaviour on a skid mark: once it is no longer over iced ground it despawns.
    public class YsvSkidFx : MonoBehaviour
    {
        private float m_age;

        private void OnEnable() { m_age = 0f; }

        // after a short grace time, despawn as soon as the ground just below is not ice
        private void Update()
        {
            m_age += Time.deltaTime;
            if (m_age > 0.08f && !YsvFloor.Covers(((Vector2)transform.position) - new Vector2(0f, 2f)))
                SystemPool.Despawn(gameObject);
        }
    }
}
