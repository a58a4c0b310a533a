using UnityEngine;

namespace CrawlFurther.Monsters
{
    /// <summary>
    /// The base of a monster's behaviours (MonsterTraits.Add): a component on the body that
    /// reaches the body's ModMonster. Subclasses declare their own OnEnable/OnDisable.
    /// </summary>
    public abstract class MonsterBehaviour : MonoBehaviour
    {
        private ModMonster m_monster;

        /// <summary>The body's ModMonster, or null on a body without one.</summary>
        public ModMonster Monster
        {
            get
            {
                if (m_monster == null) m_monster = GetComponent<ModMonster>();
                return m_monster;
            }
        }

        protected virtual void Awake()
        {
            m_monster = GetComponent<ModMonster>();
        }
    }
}
