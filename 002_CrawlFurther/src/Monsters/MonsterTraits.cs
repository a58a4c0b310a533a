/*
 * Holds per-monster trait settings, registered under a prefab name and looked up by the same name.
 * Register ignores empty names and null traits and replaces any earlier entry. Of returns null for
 * null or unknown names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    public class MonsterTraits
    {
        public static GameObject DefaultPlateFx;
        public static GameObject DefaultPlateBreakFx;
        public int maxPlates;
        public GameObject plateFx;
        public GameObject plateBreakFx;
        public bool showPlateCount;
        public Func<Vector2, bool> regenAt;
        public bool stealsGold;
        public bool stealth;
        public Func<Vector2, bool> hiddenAt;
        public bool echo;
        public GameObject echoFx;
        public float lifetime;
        public GameObject expireFx;
        /// <summary>
        /// Regeneration rate and echo delay keep these defaults unless a def sets them.
        /// </summary>
        public float regenPerSecond = 0.35f;
        public float echoDelay = 0.6f;
        public readonly List<Type> behaviours = new List<Type>();

        static readonly Dictionary<string, MonsterTraits> s_byPrefab = new Dictionary<string, MonsterTraits>();

        public static void Register(string prefabName, MonsterTraits traits)
        {
            if (string.IsNullOrEmpty(prefabName) || traits == null) return;
            s_byPrefab[prefabName] = traits;
        }

        public static MonsterTraits Of(string prefabName)
        {
            MonsterTraits traits;
            if (prefabName == null || !s_byPrefab.TryGetValue(prefabName, out traits)) return null;
            return traits;
        }

        /// <summary>
        /// Records each behaviour type at most once and returns the same instance, so calls can be
        /// chained.
        /// </summary>
        public MonsterTraits Add<T>() where T : MonsterBehaviour
        {
            if (!behaviours.Contains(typeof(T))) behaviours.Add(typeof(T));
            return this;
        }
    }
}
