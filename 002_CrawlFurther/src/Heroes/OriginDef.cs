/*
 * Holds one hero origin's text, art names, weapon, starting stats, powerups and modifiers. It also
 * derives the origin's kind from its tier, its weapon and its spell powerups.
 */
using CrawlFurther.Gods;
using CrawlFurther.UI;

namespace CrawlFurther.Heroes
{
    public class OriginDef
    {
        public string id;
        public string name;
        public string summary;
        public string flavour;
        public string portraitArt;
        public string gearArt;
        public string weapon;
        public int vitality, strength, dexterity, gold;
        public string[] powerups = new string[0];
        public PlayerModifier[] modifiers = new PlayerModifier[0];
        public bool isVanilla;
        public SlotTier tier;

        // silver and gold tiers fix the kind, otherwise it follows the weapon and the spell
        // powerups
        public OriginKind Kind
        {
            get
            {
                if (tier == SlotTier.Silver) return OriginKind.Weapon;
                if (tier == SlotTier.Gold) return OriginKind.WeaponAndSpell;
                bool w = !string.IsNullOrEmpty(weapon), sp = false;
                foreach (string p in powerups) if (HeroClasses.IsSpellPowerup(p)) sp = true;
                // With no weapon and no spell powerup, the kind is Plain. A weapon alone gives
                // Weapon, a spell powerup alone gives Spell, and both give WeaponAndSpell.
                return !w && !sp ? OriginKind.Plain : (!sp ? OriginKind.Weapon : (!w ? OriginKind.Spell : OriginKind.WeaponAndSpell));
            }
        }
    }
}
