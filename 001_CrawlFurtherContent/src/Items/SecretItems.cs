using HarmonyLib;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Items {
    /// <summary>Helper for the secret system to spawn and grant items.</summary>
    public static class SecretItems {
        public const string SkeletonKeyId = "ArtifactSkeletonKey";
        public const string SkeletonKeyPrefab = "ModArtifactSkeletonKey";
        public const string GildedHeartId = "ArtifactGildedHeart";
        public const string GildedHeartPrefab = "ModArtifactGildedHeart";

        public static global::Powerup SkeletonKey => ItemPack3.Get(SkeletonKeyId);
        public static global::Powerup GildedHeart => ItemPack3.Get(GildedHeartId);

        /// <summary>Drop an artifact at position for other hero to pick up.</summary>
        public static GameObject DropSkeletonKey(Vector3 pos) => ItemPack3.DropPickup(SkeletonKeyId, pos);
        public static GameObject DropGildedHeart(Vector3 pos) => ItemPack3.DropPickup(GildedHeartId, pos);
        public static GameObject Drop(string itemId, Vector3 pos) => ItemPack3.DropPickup(itemId, pos);

        /// <summary>Check if hero has skeleton key artifact.</summary>
        public static bool HasSkeletonKey(global::PlayerData hero) => Has(hero, SkeletonKeyId);

        /// <summary>Consume skeleton key (call after use).</summary>
        public static bool ConsumeSkeletonKey(global::PlayerData hero) => Take(hero, SkeletonKeyId);

        /// <summary>Check if hero has the given artifact.</summary>
        public static bool Has(global::PlayerData pd, string itemId) {
            global::Powerup pu = ItemPack3.Get(itemId);
            return pu != null && pd != null && pd.GameData != null && pd.GameData.HasPowerup(pu);
        }

        /// <summary>Give secret artifact to hero.</summary>
        public static bool Give(global::PlayerData pd, string itemId) {
            global::Powerup pu = ItemPack3.Get(itemId);
            if (pu == null || pd == null) return false;
            global::Powerup.Collect(pu, pd, false, false);
            return true;
        }

        /// <summary>Take secret artifact from hero.</summary>
        public static bool Take(global::PlayerData pd, string itemId) {
            if (!Has(pd, itemId)) return false;
            global::Powerup pu = ItemPack3.Get(itemId);
            pd.GameData.RemovePowerupPrefab(pu);
            GameObject go = pd.GameObject;
            HeroPerks3 perks = go != null ? go.GetComponent<HeroPerks3>() : null;
            if (perks != null) perks.Refresh();
            return true;
        }
    }
}
