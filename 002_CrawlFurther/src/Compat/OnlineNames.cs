using System.IO;
using UnityEngine;

namespace CrawlFurther.Compat
{
    /// <summary>
    /// Naming scheme for our online sprites.
    ///
    /// Every online sheet gets a prefixed name, and its textures, atlas and material
    /// derive their names from the sheet id.
    /// </summary>
    public static class OnlineNames
    {
        // prefix every online asset, so ours cannot collide with the game's, and so they
        // can be told apart from its own resources at lookup time
        public const string TexturePrefix = "Mod_";
        public const string AtlasPrefix = "ModAtlas_";
        public const string MaterialPrefix = "ModMat_";

        public const char KeySeparator = '|';

        // the sheet's own texture
        public static string SheetTexture(string sheetId)
        {
            return TexturePrefix + sheetId;
        }

        // a composed texture - its parts joined by the key separator
        public static string ComposedTexture(params string[] parts)
        {
            return TexturePrefix + string.Join(KeySeparator.ToString(), parts);
        }

        public static string Atlas(string sheetId) { return AtlasPrefix + sheetId; }

        public static string Material(string sheetId) { return MaterialPrefix + sheetId; }

        public static bool IsModTexture(Texture t)
        {
            return t != null && t.name != null && t.name.StartsWith(TexturePrefix, System.StringComparison.Ordinal);
        }

        // the sheet id an online texture name came from, or null if it is not a valid one
        public static string SheetOf(string textureName)
        {
            if (string.IsNullOrEmpty(textureName) || textureName.Length <= TexturePrefix.Length
                || !textureName.StartsWith(TexturePrefix, System.StringComparison.Ordinal))
                return null;
            string sheet = textureName.Substring(TexturePrefix.Length);
            return sheet.IndexOfAny(s_badName) < 0 ? sheet : null;
        }

        private static readonly char[] s_badName = Path.GetInvalidFileNameChars();
    }
}
