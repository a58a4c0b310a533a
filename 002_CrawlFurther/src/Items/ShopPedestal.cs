using System.Collections.Generic;
using System.Reflection;
using CrawlFurther.Art;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Items
{
    /// <summary>
    /// Shop pedestals show the purchase by what it is: a mod's pose sheet with that
    /// item's frame, if one exists; else, when the game's pedestal atlas has no frame
    /// for the item, the game's stand-in picture for its kind.
    /// </summary>
    public static class ShopPedestal
    {
        private const string VanillaAtlasName = "AtlasPurchasable";
        private static exAtlas s_vanilla;
        private static readonly List<string> s_sheets = new List<string>();

        /// A mod's pose sheet, consulted for a purchasable's picture before the game's.
        public static void AddSheet(string sheetId)
        {
            if (!string.IsNullOrEmpty(sheetId) && !s_sheets.Contains(sheetId))
                s_sheets.Add(sheetId);
        }
        // each warning once per thing that went missing, not once per shop
        private static readonly HashSet<string> s_warned = new HashSet<string>();

        /// <summary> A purchasable's picture key: the name it was registered under on its shop
        /// entry. Ours carry it; anything unnamed has no modded picture to look for. </summary>
        public static string KeyFor(IPurchasable p)
        {
            GameObject go = null;
            var data = p as WeaponData;
            if (data != null)
            {
                if (data.m_weapon != null) go = data.m_weapon.gameObject;
            }
            else
            {
                var pu = p as Powerup;
                if (pu != null) go = pu.gameObject;
            }
            if (go == null) return null;
            var n = go.name;
            if (n.EndsWith("(Clone)")) n = n.Substring(0, n.Length - "(Clone)".Length).TrimEnd();
            // the mod's prefab name carries its own marker, so the key is the item's id
            if (n.StartsWith("ModWeapon")) return "Wpn" + n.Substring("ModWeapon".Length);
            if (n.StartsWith("Mod")) return n.Substring("Mod".Length);
            return null;
        }

        // The game's own pedestal atlas, found once by name.
        private static exAtlas Vanilla
        {
            get
            {
                if (s_vanilla == null)
                    foreach (var a in Resources.FindObjectsOfTypeAll<exAtlas>())
                        if (a.name == VanillaAtlasName) { s_vanilla = a; break; }
                return s_vanilla;
            }
        }

        private static bool IsPedestalAtlas(exAtlas a)
        {
            foreach (var id in s_sheets)
            {
                var s = SpriteSheets.Get(id);
                if (s != null && s.atlas == a) return true;
            }
            return false;
        }

        private static SpriteSheet SheetWith(string key, out SheetAnim anim)
        {
            anim = null;
            if (key == null) return null;
            foreach (var id in s_sheets)
            {
                var s = SpriteSheets.Get(id);
                anim = s != null ? s.Anim(key) : null;
                if (anim != null && anim.frames != null && anim.frames.Length > 0) return s;
            }
            anim = null;
            return null;
        }

        private static void Remember(exSprite spr)
        {
            if (s_vanilla == null && spr.atlas != null && spr.atlas.name == VanillaAtlasName)
                s_vanilla = spr.atlas;
        }

        // The tinter caches the material it tints; after a new atlas that cache is
        // cleared and the tint applied again.
        private static readonly FieldInfo s_tintMat = AccessTools.Field(typeof(ColorTinterBase), "m_materialCached");
        private static readonly FieldInfo s_tintHas = AccessTools.Field(typeof(ColorTinterBase), "m_hasProperty");
        private static readonly MethodInfo s_tintUpdate =
            AccessTools.Method(typeof(ColorTinterBase), "UpdateTint", new System.Type[] { typeof(bool) });

        private static void Retint(exSprite spr)
        {
            var c = spr.GetComponent<ColorTinterBase>();
            if (c == null || s_tintMat == null || s_tintHas == null || s_tintUpdate == null) return;
            s_tintMat.SetValue(c, null);
            s_tintHas.SetValue(c, false);
            s_tintUpdate.Invoke(c, new object[] { true });
        }

        private static void Show(exSprite spr, exAtlas atlas, int index)
        {
            spr.SetSprite(atlas, index, true);
            var rend = spr.GetComponent<Renderer>();
            if (rend != null && atlas.material != null && rend.sharedMaterial != atlas.material)
                rend.sharedMaterial = atlas.material;
            Retint(spr);
        }

        internal static void Before(PropPurchasable prop)
        {
            var spr = prop.GetComponent<exSprite>();
            if (spr == null) return;
            Remember(spr);
            if (spr.atlas == null || Vanilla == null || !IsPedestalAtlas(spr.atlas)) return;
            Show(spr, Vanilla, 0);
        }

        internal static void After(PropPurchasable prop, IPurchasable p)
        {
            if (p == null) return;
            var spr = prop.GetComponent<exSprite>();
            if (spr == null) return;
            Remember(spr);
            string key = KeyFor(p);
            SheetAnim anim;
            var sheet = SheetWith(key, out anim);
            if (sheet != null)
            {
                Show(spr, sheet.atlas, anim.frames[0]);
                UI.ModMark.Follow(spr, UI.GemCorner.Art, null);
                return;
            }
            var built = p.GetPurchasableAnim();
            var vanilla = Vanilla;
            if (built == null || vanilla == null) return;
            if (vanilla.GetIndexByName(built.name) >= 0) return;
            string standIn = StandIn(p.GetPurchasableType());
            int j = vanilla.GetIndexByName(standIn);
            if (j < 0) return;
            Show(spr, vanilla, j);
            string what = key ?? built.name;
            if (s_warned.Add(what))
                FurtherCore.Log.LogWarning("Shop pedestal: no picture for " + what + ", showing " + standIn);
        }


        /// <summary>Whether the shop will show this as the mod's own picture: both the popup
        /// gem and the pedestal follow this one rule, so they can never disagree.</summary>
        public static bool HasPicture(IPurchasable p)
        {
            SheetAnim a;
            return p != null && SheetWith(KeyFor(p), out a) != null;
        }

        private static string StandIn(ePurchasableType t)
        {
            switch (t)
            {
                case ePurchasableType.Weapon1HMelee: return "Weapon_1hSword";
                case ePurchasableType.Spell: return "Spell1";
                case ePurchasableType.Potion: return "PotionLargeRed";
                default: return "Book";
            }
        }
    }
}
