using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Ossivar
{
    /// <summary>
    /// What the Ossivar monsters share: eating nearby bone piles to heal, gain
    /// crows or gain plates, as set on OssivarTraits.
    /// </summary>
    public class OssivarMonster : MonsterBehaviour
    {
        public const float EatRange = 10.0f;

        private Health m_health;

        protected override void Awake()
        {
            base.Awake();
            m_health = GetComponent<Health>();
        }

        private OssivarTraits Traits
        {
            get { return (Monster != null) ? Monster.Traits as OssivarTraits : null; }
        }

        /// <summary>Whether this monster wants to eat the pile.</summary>
        public bool Wants(BonePileFx pile)
        {
            OssivarTraits traits = Traits;
            if (traits == null || pile == null || pile.Locked || !Monster.Alive || m_health == null)
            {
                return false;
            }

            if (traits.shepherd)
            {
                // A shepherd never eats.
                return false;
            }

            if (traits.healOnBones && m_health.GetHealthCurrent() < m_health.GetHealthMax() * 0.75f)
            {
                return true;
            }

            if (traits.pilesToCrows)
            {
                SaintFlock flock = GetComponent<SaintFlock>();
                return flock != null && flock.Crows < SaintFlock.MaxCrows;
            }

            return Monster.Plates < PlateCap(pile);
        }

        /// <summary>A marrow pile raises the plate cap to at least two.</summary>
        private int PlateCap(BonePileFx pile)
        {
            int cap = Traits.maxPlates;
            return pile.Marrow ? System.Math.Max(cap, 2) : cap;
        }

        private void Update()
        {
            OssivarTraits traits = Traits;
            if (traits == null || !Monster.Alive)
            {
                return;
            }

            // Eat the nearest free pile in reach.
            BonePileFx pile = Registered<BonePileFx>.Nearest(transform.position, EatRange,
                delegate(BonePileFx p) { return !p.Locked; });
            if (pile == null || !Wants(pile))
            {
                return;
            }

            Eat(pile);
        }

        /// <summary>Eats the pile: heals, adds a crow or adds plates.</summary>
        public void Eat(BonePileFx pile)
        {
            OssivarTraits traits = Traits;
            if (traits.healOnBones && m_health.GetHealthCurrent() < m_health.GetHealthMax() * 0.75f)
            {
                Monster.Heal(m_health.GetHealthMax() * 0.5f);
            }
            else if (traits.pilesToCrows)
            {
                SaintFlock flock = GetComponent<SaintFlock>();
                if (flock != null)
                {
                    flock.AddCrow();
                }
            }
            else
            {
                Monster.AddPlate(PlateCap(pile));

                // A marrow pile counts twice.
                if (pile.Marrow)
                {
                    Monster.AddPlate(PlateCap(pile));
                }
            }

            pile.Consume();
        }

        /// <summary>Heals on collapse.</summary>
        public void ModCollapseHeal()
        {
            Monster.Heal(1.0f);
        }

        public void ModDropBones()
        {
            if (OssivarFx.BonePile != null)
            {
                FxFactory.SpawnOwned(OssivarFx.BonePile, transform.position, Monster.OwnSource());
            }
        }
    }
}
