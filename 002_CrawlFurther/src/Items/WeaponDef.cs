using System;
using System.Collections.Generic;

namespace CrawlFurther.Items
{
    // One attack of a mod weapon: which base attack it copies, its cooldown, its time
    // scale and how its attack/magic events map to attack indices (key, index pairs).
    public class WeaponAttack
    {
        public int src;
        public float cooldown;
        public float scale = 1f;
        public Dictionary<string, int> map = new Dictionary<string, int>();

        public WeaponAttack(int src, float cooldown, float scale, params object[] pairs)
        {
            this.src = src;
            this.cooldown = cooldown;
            this.scale = scale;
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                map[(string)pairs[i]] = (int)pairs[i + 1];
        }
    }

    public class WeaponDef
    {
        public string id;
        public string name;
        public string description;
        public string family;
        public string baseWeapon;
        public float cost;
        public float comboCooldown;
        public Func<List<DamageEffectData>> effects;
        public HeroFrameMap heroFrames;
        public int baseCombo = -1;
        public float damageMult = 1f;
        public float shopChance = 25f;
        public List<WeaponAttack> attacks = new List<WeaponAttack>();
    }
}
