using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    /// <summary>
    /// One mod monster: a clone of a vanilla body (basePrefab) with its own art, tuning,
    /// moveset (kit), traits and evolutions. MonsterFactory.Build turns it into a prefab.
    /// </summary>
    public class MonsterDef
    {
        public string id;
        /// <summary>The sprite sheet; null means the sheet named like the id.</summary>
        public string art;
        public string basePrefab;
        /// <summary>Maximum health; 0 or less keeps the base's.</summary>
        public float health;
        public float speedMult = 1f;
        public float damageMult = 1f;
        public float attackCooldownMult = 1f;
        /// <summary>Below 0 keeps the base's evolve cost.</summary>
        public float evolveCost = -1f;
        public string[] evolveTo = new string[0];
        /// <summary>Keep the base's own evolutions instead of clearing them.</summary>
        public bool keepEvolutions;
        /// <summary>The special attack's charge time; 0 or less keeps the tuned one.</summary>
        public float specialChargeTime;
        public Action<Player, SpriteSheet> kit;
        public Action<GameObject, Player> customize;
        public MonsterTraits traits;
        public ChallengeDef challenge;
        /// <summary>Attack slot ("Attack0", "Special") to the sheet animation used for it.</summary>
        public Dictionary<string, string> aliases = new Dictionary<string, string>();

        public string PrefabName { get { return "Mod" + id; } }
    }
}
