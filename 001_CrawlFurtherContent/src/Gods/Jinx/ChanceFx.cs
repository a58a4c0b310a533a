using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Jinx
{
    // The situational-card effect: on enable it draws a random curse from
    // Curses and/or rolls a d6 that scales the damage and tints the sprite.
    // The roll is kept in lastRoll for whoever spawned the card.
    public class ChanceFx : RollSource
    {
        public static Status[] Curses;

        public float  baseDamage    = 0.35f;
        public bool   randomCurse;
        public bool   randomDamage;

        private void OnEnable()
        {
            DamageEffect e = GetComponent<DamageEffect>();
            if (e == null) return;

            if (randomCurse && Curses != null && Curses.Length > 0)
            {
                Status s = Curses[Random.Range(0, Curses.Length)];
                R.Set(e, "m_status", s);
                R.Set(e, "m_statusChance", 1f);
                R.Set(e, "m_statusFinal", s);
                R.Set(e, "m_statusChanceFinal", 1f);
            }

            if (randomDamage)
            {
                lastRoll = Random.Range(1, 7);
                R.Set(e, "m_damage", baseDamage * lastRoll);
                exSprite sprite = GetComponent<exSprite>();
                if (sprite != null)
                    sprite.color = Color.Lerp(Color.white, new Color(1f, 0.55f, 0.4f), (lastRoll - 1) / 5f);
            }
        }
    }
}
