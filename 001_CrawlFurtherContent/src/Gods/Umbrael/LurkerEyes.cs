/*
 * Hangs eyes on the lurker while it is alive and unseen. It drops them once it is seen, dies or is
 * disabled.
 */
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Umbrael
{
    // A lurker bold enough to watch you: while it sits unseen the eyes stay on it.
    public class LurkerEyes : UmbraelBehaviour
    {
        private GameObject m_eyes;

        protected override void OnDisable()
        {
            base.OnDisable();
            Drop();
        }
        private void Drop()
        {
            if (m_eyes != null) ModAttach.Drop(m_eyes, gameObject);
            m_eyes = null;
        }
        private void Update()
        {
            bool watching = Alive && Monster.Unseen;
            if (watching)
            {
                // New eyes are spawned when none are held, or when ModAttach no longer reports
                // them as owned by this creature.
                if (m_eyes == null || !ModAttach.Owns(m_eyes, gameObject))
                    m_eyes = UmbraelFx.LurkEyes != null
                        ? ModAttach.Spawn(UmbraelFx.LurkEyes, gameObject, Vector2.zero, 0.05f, true) : null;
            }
            else if (m_eyes != null) Drop();
        }
    }
}
