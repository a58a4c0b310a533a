// Stand-in for another mod: one boss registered with the boss kit, its settings and the boss built for it.
using BepInEx.Configuration;
using UnityEngine;

namespace BossKit
{
    public class KitBoss
    {
        public BossInfo Info { get; private set; }
        public bool Ready { get; private set; }
        /// <summary>Why the boss could not be built; null when it was.</summary>
        public string Failure { get; private set; }
        public ConfigEntry<string> Mode { get; private set; }
        public ConfigEntry<float> Weight { get; private set; }
        public ConfigEntry<bool> Enabled { get; private set; }
        /// <summary>The boss built: an inactive copy of the template.</summary>
        public Boss Template { get; private set; }

        public KitBoss(BossInfo info, ConfigFile config)
        {
            Info = info;
            Mode = config.Bind(info.TemplateName, "Mode", "Normal", "How the boss is picked");
            Weight = config.Bind(info.TemplateName, "Weight", 1f, "Its chance against the other bosses");
            Enabled = config.Bind(info.TemplateName, "Enabled", true, "Whether it can be picked");
        }

        /// <summary>Copies the game's boss named in Info.TemplateName.</summary>
        public void Build()
        {
            foreach (Boss b in Resources.FindObjectsOfTypeAll<Boss>())
                if (b.name == Info.TemplateName)
                {
                    Template = Object.Instantiate(b);
                    Template.gameObject.SetActive(false);
                    Ready = true;
                    Failure = null;
                    return;
                }
            Failure = "no boss named " + Info.TemplateName;
        }
    }
}
