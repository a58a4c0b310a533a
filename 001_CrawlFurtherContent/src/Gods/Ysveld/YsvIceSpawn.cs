using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    // One-shot floor patch: on its first live frame it claims the cells under itself.
    public class YsvIceSpawn : MonoBehaviour
    {
        private int m_count;
        private float m_life;
        private bool m_done;

        public void Arm(int count, float life) { m_count = count; m_life = life; m_done = false; }

        private void OnEnable() { m_done = false; }

        private void Update()
        {
            if (m_done || m_count <= 0) return;
            m_done = true;
            YsvFloor.Patch(transform.position, m_count, m_life);
        }
    }
}
