using System;
using System.Collections.Generic;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Art
{
    /// <summary>
    /// A sprite sheet we own: its atlas plus a manifest of named animations over the
    /// sheet's grid, addressable by animation name (case-insensitive).
    /// </summary>
    public class SpriteSheet
    {
        public readonly string id;
        public readonly exAtlas atlas;
        public readonly SheetManifest manifest;
        private readonly Dictionary<string, SheetAnim> m_anims = new Dictionary<string, SheetAnim>(StringComparer.OrdinalIgnoreCase);

        public SpriteSheet(string id, exAtlas atlas, SheetManifest manifest)
        {
            this.id = id;
            this.atlas = atlas;
            this.manifest = manifest;
            if (manifest.anims != null)
                foreach (SheetAnim a in manifest.anims) m_anims[a.name] = a;
        }

        public SheetAnim Anim(string name)
        {
            SheetAnim a;
            return m_anims.TryGetValue(name, out a) ? a : null;
        }

        public bool Has(string name) { return m_anims.ContainsKey(name); }
    }
}
