using System;
using UnityEngine;

namespace CrawlFurther.Items
{
    /// <summary>What one shop slot holds: a custom item made from a clone of an existing powerup.</summary>
    public class ItemDef
    {
        public string id;
        public string cloneFrom;
        public string name;
        public string description;
        /// <summary>The item's own cost, kept apart from the cloned asset.</summary>
        public float cost;
        public string bubbleArt;
        public string hudArt;
        /// <summary>Shared removal bucket, distinct from the icon atlas key.</summary>
        public string group;
        public Action<GameObject, Powerup> customize;
    }
}
