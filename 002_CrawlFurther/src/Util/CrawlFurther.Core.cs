using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.UI;
using CrawlFurther.Util;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Util
{
    /// <summary>
    /// Shared game access: who the hero is, how damage is authored and
    /// credited, line-of-sight and placement helpers.
    /// </summary>
    public static class ModUtil
    {
        /// <summary>
        /// Per-prefab monster traits registered by content mods.
        /// </summary>
        public static readonly Dictionary<string, MonsterTraits> Traits =
            new Dictionary<string, MonsterTraits>();
        static readonly AccessTools.FieldRef<Player, bool> s_isGhost =
            AccessTools.FieldRefAccess<Player, bool>("m_isGhost");
        /// <summary>The hero GameObject, or null in a menu.</summary> 
        public static GameObject Hero()
        {
            PlayerData d = SystemPlayers.GetHeroPlayerData();
            return d != null ? d.GameObject : null;
        }

        /// <summary>
        /// DamageSource naming the hero as author, or null when there is
        /// no hero body.
        /// </summary>
        public static DamageSource HeroSource()
        {
            PlayerData d = SystemPlayers.GetHeroPlayerData();
            if (d == null || d.GameObject == null) return null;
            return new DamageSource(d.GameObject, d.GameObject, d);
        }

        /// <summary>
        /// DamageSource naming this monster as the author - its body as
        /// source, owner and owner avatar, with its spawner credit and
        /// its damage modifiers.
        /// </summary>
        public static DamageSource MonsterSource(GameObject body)
        {
            if (body == null) return null;
            Player p = body.GetComponent<Player>();
            return new DamageSource(body, body,
                p != null ? p.GetAttackSpawnerPlayer() : null, -1, -1,
                p != null ? p.GetDamageModifierStack(false) : null, false)
            { m_sourceOwnerPlayer = body };
        }

        /// <summary>
        /// The child source for work done on behalf of another source -
        /// a melee arm, a projectile: the same owner, credit and damage
        /// modifier, with the effect as the source.
        /// </summary>
        /// <remarks>
        /// keepAttack carries the attack and attack uid over; otherwise
        /// both are -1. When the owner is its own avatar and an AI
        /// Player, the avatar is carried over too.
        /// </remarks>
        public static DamageSource HandOn(DamageSource from,
            GameObject effect, bool keepAttack = false)
        {
            if (from == null) return null;
            var src = new DamageSource(effect, from.m_sourceOwner,
                from.m_sourcePlayer, keepAttack ? from.m_sourceAttack : -1,
                keepAttack ? from.m_sourceAttackUId : -1, from.m_damageMod,
                false);
            // The reroute only when owner and avatar agree.
            GameObject o = from.m_sourceOwner;
            Player p = o != null && from.m_sourceOwnerPlayer == o
                ? o.GetComponent<Player>() : null;
            if (p != null && p.GetIsAI())
                src.m_sourceOwnerPlayer = o;
            return src;
        }

        /// <summary>
        /// Who a kill by this source is credited to - the source's own
        /// player, else the attack spawner of the first body in the chain
        /// that has one.
        /// </summary>
        public static PlayerData CreditFor(DamageSource source)
        {
            if (source == null) return null;
            if (source.m_sourcePlayer != null) return source.m_sourcePlayer;
            // The spawner link, from the owner's avatar down to the source.
            GameObject[] chain = { source.m_sourceOwnerPlayer,
                source.m_sourceOwner, source.m_source };
            foreach (GameObject go in chain)
            {
                Player p = go != null ? go.GetComponent<Player>() : null;
                PlayerData d = p != null ? p.GetAttackSpawnerPlayer() : null;
                if (d != null) return d;
            }
            return null;
        }

        /// <summary>
        /// Whether the body is flagged as a ghost.
        /// </summary>
        public static bool IsGhost(Player p)
        {
            return p != null && s_isGhost(p);
        }

        /// <summary>
        /// The live damage collider of a body - the first enabled child
        /// collider on the DamagablePlayer layer, the root's own excluded.
        /// </summary>
        public static Collider Hurtbox(GameObject who)
        {
            if (who == null) return null;
            int layer = LayerMask.NameToLayer("DamagablePlayer");
            foreach (Collider c in
                who.GetComponentsInChildren<Collider>())
            {
                if (c.transform != who.transform
                    && c.gameObject.layer == layer
                    && c.enabled)
                    return c;
            }
            return null;
        }

        /// <summary>
        /// The resource base name of a "(Clone)" GameObject - the key the
        /// content registries index by. Everything from "(Clone)" on is
        /// cut off.
        /// </summary>
        public static string PrefabName(this GameObject go)
        {
            string n = go.name;
            int i = n.IndexOf("(Clone)");
            return i >= 0 ? n.Substring(0, i).Trim() : n;
        }

        /// <summary>
        /// Whether a straight line between two points is unobstructed by
        /// the wall layers.
        /// </summary>
        public static bool Clear(Vector2 a, Vector2 b)
        {
            Vector2 d = b - a;
            if (d.sqrMagnitude < 0.01f) return true;
            return !Physics.Raycast(new Vector3(a.x, a.y, 0f),
                new Vector3(d.x, d.y, 0f).normalized, d.magnitude,
                Constants.COL_MASK_WALLS);
        }

        /// <summary>
        /// The farthest legal footing along the way to `to` - `to` itself
        /// when the path is clear, else `margin` short of the wall that
        /// would have ended it (never behind `from`).
        /// </summary>
        public static Vector2 SafePoint(Vector2 from, Vector2 to,
            float margin = 6f)
        {
            Vector2 d = to - from;
            float len = d.magnitude;
            if (len < 0.01f) return from;
            RaycastHit hit;
            if (Physics.Raycast(new Vector3(from.x, from.y, 0f),
                new Vector3(d.x, d.y, 0f) / len, out hit, len,
                Constants.COL_MASK_WALLS))
                return from + d / len * Mathf.Max(0f,
                    hit.distance - margin);
            return to;
        }

        /// <summary>
        /// Put a body at a point - z kept, rigidbody synced, no leftover
        /// velocity.
        /// </summary>
        public static void Teleport(GameObject go, Vector2 p)
        {
            go.transform.position = new Vector3(p.x, p.y,
                go.transform.position.z);
            Rigidbody rb = go.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.position = go.transform.position;
                rb.velocity = Vector3.zero;
            }
        }

        /// <summary>
        /// An impulse that pulls a body toward a point, capped by the gap.
        /// Bodies already within 6 units are left alone.
        /// </summary>
        public static void Pull(GameObject who, Vector2 toward,
            float strength)
        {
            if (who == null) return;
            PlayerMovement m = who.GetComponent<PlayerMovement>();
            if (m == null) return;
            Vector2 d = toward - (Vector2)who.transform.position;
            if (d.sqrMagnitude < 6f * 6f) return;
            m.AddImpulse(d.normalized * Mathf.Min(strength, d.magnitude * 6f));
        }

        /// <summary>
        /// Whether the current room's doors are locked.
        /// </summary>
        public static bool DoorsLocked()
        {
            SystemLevel sys = Singleton<SystemLevel>.Get;
            Room room = sys != null
                ? R.Get<Room>(sys, "m_currentRoom") : null;
            return room != null && room.GetDoorsLocked();
        }
    }

    /// <summary>
    /// Call forms of the reads above: o.Get&lt;T&gt;("m_field") is R.Get, and
    /// s.Truncate(n) cuts a string to at most n characters.
    /// </summary>
    public static class Ext
    {
        public static T Get<T>(this object o, string @field)
        {
            return R.Get<T>(o, @field);
        }

        public static string Truncate(this string s, int n)
        {
            return s.Length <= n ? s : s.Substring(0, n);
        }
    }

    /// <summary>
    /// Cached reflection access to private fields, shallow cloning and
    /// serialized reference remapping.
    /// </summary>
    public static class R
    {
        static readonly Dictionary<Type, Dictionary<string, FieldInfo>> s_fields =
            new Dictionary<Type, Dictionary<string, FieldInfo>>();
        static readonly MethodInfo s_memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone",
                BindingFlags.Instance | BindingFlags.NonPublic);

        delegate bool Mapper(UnityEngine.Object from, out UnityEngine.Object to);

        internal static FieldInfo F(Type t, string name)
        {
            Dictionary<string, FieldInfo> byName;
            if (!s_fields.TryGetValue(t, out byName))
                s_fields[t] = byName = new Dictionary<string, FieldInfo>();
            FieldInfo fi;
            if (byName.TryGetValue(name, out fi)) return fi;
            fi = AccessTools.Field(t, name);
            if (fi == null) throw new MissingFieldException(t.Name, name);
            byName[name] = fi;
            return fi;
        }

        public static T Get<T>(object o, string @field)
        {
            return (T)F(o.GetType(), @field).GetValue(o);
        }

        public static void Set(object o, string @field, object value)
        {
            F(o.GetType(), @field).SetValue(o, value);
        }

        public static T Clone<T>(T o) where T : class
        {
            return o != null ? (T)s_memberwiseClone.Invoke(o, null) : null;
        }

        internal static int RemapReferences(GameObject root,
            Dictionary<UnityEngine.Object, UnityEngine.Object> map)
        {
            return Walk(root, map.TryGetValue);
        }

        internal static int VisitReferences(GameObject root,
            Func<UnityEngine.Object, UnityEngine.Object> visit)
        {
            return Walk(root,
                (UnityEngine.Object from, out UnityEngine.Object to) =>
                {
                    to = visit(from);
                    return to != null && to != from;
                });
        }

        static int Walk(GameObject root, Mapper map)
        {
            int count = 0;
            var visited = new HashSet<object>();
            foreach (Component c in root.GetComponentsInChildren<Component>(true))
            {
                if (c == null || c is Transform) continue;
                count += RemapObject(c, map, visited, 0);
            }
            return count;
        }

        static int RemapObject(object o, Mapper map, HashSet<object> visited,
            int depth)
        {
            if (o == null || depth > 6) return 0;
            if (!(o is UnityEngine.Object) && !visited.Add(o)) return 0;
            int count = 0;
            Type type = o.GetType();
            if (type.Assembly == typeof(GameObject).Assembly
                && !(o is MonoBehaviour))
                return 0;
            for (Type t = type;
                t != null && t != typeof(MonoBehaviour) && t != typeof(object);
                t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance
                    | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsLiteral || f.IsInitOnly)
                        continue;
                    Type ft = f.FieldType;
                    object value;
                    try { value = f.GetValue(o); }
                    catch { continue; }
                    if (value == null) continue;
                    UnityEngine.Object mapped;
                    if (typeof(UnityEngine.Object).IsAssignableFrom(ft))
                    {
                        if (map((UnityEngine.Object)value, out mapped))
                        {
                            f.SetValue(o, mapped);
                            count++;
                        }
                    }
                    else if (ft.IsArray)
                    {
                        var arr = (Array)value;
                        Type et = ft.GetElementType();
                        for (int i = 0; i < arr.Length; i++)
                        {
                            object item = arr.GetValue(i);
                            if (item == null) continue;
                            if (typeof(UnityEngine.Object).IsAssignableFrom(et))
                            {
                                if (map((UnityEngine.Object)item, out mapped))
                                {
                                    arr.SetValue(mapped, i);
                                    count++;
                                }
                            }
                            else if (IsPlainSerializable(et))
                                count += RemapObject(item, map, visited, depth + 1);
                        }
                    }
                    else if (value is IList && ft.IsGenericType)
                    {
                        var list = (IList)value;
                        Type et = ft.GetGenericArguments()[0];
                        for (int i = 0; i < list.Count; i++)
                        {
                            object item = list[i];
                            if (item == null) continue;
                            if (typeof(UnityEngine.Object).IsAssignableFrom(et))
                            {
                                if (map((UnityEngine.Object)item, out mapped))
                                {
                                    list[i] = mapped;
                                    count++;
                                }
                            }
                            else if (IsPlainSerializable(et))
                                count += RemapObject(item, map, visited, depth + 1);
                        }
                    }
                    else if (IsPlainSerializable(ft))
                        count += RemapObject(value, map, visited, depth + 1);
                }
            }
            return count;
        }

        static bool IsPlainSerializable(Type t)
        {
            return t.IsClass && !t.IsPrimitive && t != typeof(string)
                && !typeof(UnityEngine.Object).IsAssignableFrom(t)
                && t.IsDefined(typeof(SerializableAttribute), false);
        }
    }
}

namespace CrawlFurther.UI
{

    /// <summary>
    /// The menu's face - the name, version and sprite sheets a
    /// BrandingDef names.
    /// </summary>
    public static class Branding
    {
        static BrandingDef s_def;
        static SpriteSheet s_wordmark;
        static SpriteSheet s_spark;
        public static void Set(BrandingDef def)
        {
            s_def = def;
            s_wordmark = null;
            s_spark = null;
        }

        public static string DisplayName =>
            s_def == null || string.IsNullOrEmpty(s_def.name)
                ? "Crawl Further Core" : s_def.name;
        public static string Version =>
            s_def == null || string.IsNullOrEmpty(s_def.version)
                ? "1.2.0" : s_def.version;

        /// <summary>
        /// Name and version joined for display text.
        /// </summary>
        public static string Versioned => DisplayName + " " + Version;
        internal static SpriteSheet Wordmark
        {
            get
            {
                if (s_wordmark == null && s_def != null && s_def.wordmark != null)
                    s_wordmark = SpriteSheets.Get(s_def.wordmark);
                return s_wordmark;
            }
        }
        internal static SpriteSheet Spark
        {
            get
            {
                if (s_spark == null && s_def != null && s_def.spark != null)
                    s_spark = SpriteSheets.Get(s_def.spark);
                return s_spark;
            }
        }

        /// <summary>
        /// The menu pip's sheet, or null when none is set.
        /// </summary>
        internal static SpriteSheet MenuPip =>
            s_def != null && s_def.menuPip != null
                ? SpriteSheets.Get(s_def.menuPip) : null;

        /// <summary>
        /// The menu mote's sheet, or null when none is set.
        /// </summary>
        internal static SpriteSheet MenuMote =>
            s_def != null && s_def.menuMote != null
                ? SpriteSheets.Get(s_def.menuMote) : null;

        /// <summary>
        /// Whether the definition gives this core a name.
        /// </summary>
        internal static bool HasVersionLine => s_def != null
            && !string.IsNullOrEmpty(s_def.name);

        /// <summary>
        /// Reports missing sheets and anims, missing fields the patches
        /// bind to, and the other self-checks.
        /// </summary>
        public static void SelfCheck(Action<string> bad)
        {
            var sheets = new List<KeyValuePair<string, string[]>>();
            if (s_def != null)
            {
                if (s_def.wordmark != null) sheets.Add(new KeyValuePair<
                    string, string[]>(
                    s_def.wordmark,
                    new[] { "Idle", "Glitch", "In", "Out" }));
                if (s_def.spark != null) sheets.Add(new KeyValuePair<
                    string, string[]>(
                    s_def.spark, new[] { "Rise" }));
                if (s_def.menuPip != null) sheets.Add(new KeyValuePair<
                    string, string[]>(
                    s_def.menuPip, new[] { "Burn" }));
                if (s_def.menuMote != null) sheets.Add(new KeyValuePair<
                    string, string[]>(
                    s_def.menuMote, MenuRefresh.MoteAnims));
            }
            sheets.Add(new KeyValuePair<string, string[]>(
                "VaultIcons",
                new[] { "Undiscovered", "NoArt", "Locked" }));
            foreach (VaultCategory c in Vault.Categories)
            {
                if (string.IsNullOrEmpty(c.stamp)) continue;
                sheets.Add(new KeyValuePair<string, string[]>(
                    c.stamp, new string[0]));
            }
            foreach (var kv in sheets)
            {
                SpriteSheet s = SpriteSheets.Get(kv.Key);
                if (s == null) { bad(kv.Key + " art missing"); continue; }
                foreach (string anim in kv.Value)
                    if (!s.Has(anim)) bad(kv.Key + " has no " + anim + " anim");
            }
            // Structural contracts bound to by name.
            if (AccessTools.Field(typeof(MenuMain), "m_menuMain") == null)
                bad("MenuMain.m_menuMain not found");
            if (AccessTools.Field(typeof(MenuCredits),
                "m_scrollContainer") == null)
                bad("MenuCredits.m_scrollContainer not found");
            LibraryEntries.SelfCheck(bad);
            NoModTags(bad);
            ModMusic.SelfCheck(bad);
            Secrets.SelfCheck(bad);
            ModMark.SelfCheck(bad);
        }

        /// <summary>
        /// Reports items, weapons and their combos, gods, vault entries
        /// and monster tips whose text still carries a "(MOD)" or "[MOD]"
        /// tag.
        /// </summary>
        public static void NoModTags(Action<string> bad)
        {
            Func<string, bool> tagged = t => !string.IsNullOrEmpty(t) &&
                (t.Contains("(MOD)") || t.Contains("[MOD]"));
            foreach (KeyValuePair<string, Powerup> kv
                in Items.ItemRegistry.Items)
            {
                if (kv.Value == null) continue;
                if (tagged(kv.Value.GetDisplayName())
                    || tagged(kv.Value.GetDescription()))
                    bad("item " + kv.Key + " still tagged");
            }
            foreach (KeyValuePair<string, Weapon> kv
                in Items.ItemRegistry.Weapons)
            {
                Weapon w = kv.Value;
                if (w == null) continue;
                if (tagged(w.m_weaponName) || tagged(w.m_weaponDescription))
                    bad("weapon " + kv.Key + " still tagged");
                if (w.m_combos != null)
                    foreach (Combo c in w.m_combos)
                    {
                        if (c == null) continue;
                        if (tagged(c.m_name) || tagged(c.m_description))
                            bad("weapon " + kv.Key
                                + " combo still tagged");
                    }
            }
            foreach (string gid in Gods.DeityFactory.BuiltNames)
            {
                Deity d = SystemDeity.GetDeity(gid);
                if (d != null && tagged(R.Get<string>(d, "m_text")))
                    bad("god " + gid + " text still tagged");
            }
            if (Singleton<SystemLibrary>.HasInstance())
                foreach (SystemLibrary.LibraryEntry e in R.Get<
                    List<SystemLibrary.LibraryEntry>>(
                    Singleton<SystemLibrary>.Instance, "m_entryList"))
                {
                    if (e == null) continue;
                    if (tagged(e.m_name) || tagged(e.m_description))
                        bad("vault entry " + e + " still tagged");
                }
            // The Monster Manual's pages are data too.
            foreach (string monId in TipRegistry.VaultOrder)
            {
                MonsterTip pg;
                if (!TipRegistry.TryGet(monId, out pg)) continue;
                if (tagged(pg.name) || tagged(pg.attack)
                    || tagged(pg.special) || tagged(pg.passive))
                    bad("tip " + monId + " still tagged");
            }

        }

        public static exSprite MakeSprite(string name, Transform parent,
            SpriteSheet sheet, Vector3 localPos)
        {
            var go = new GameObject(name);
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            var sp = go.AddComponent<exSprite>();
            sp.anchor = exPlane.Anchor.MidCenter;
            sp.useTextureOffset = false;
            sp.SetSprite(sheet.atlas, 0, false);
            go.GetComponent<Renderer>().sharedMaterial = sheet.atlas.material;
            return sp;
        }
    }

    /// <summary>
    /// The main menu's title sprite gets the animated wordmark.
    /// </summary>
    [HarmonyPatch(typeof(MenuMain), "Start")]
    static class Patch_BrandTitle
    {
        static void Postfix(MenuMain __instance)
        {
            if (!UiSettings.Wordmark || Branding.Wordmark == null) return;
            // Isolated: a failure here is logged, not thrown out of Start.
            try
            {
                Transform t = __instance.transform.Find("Title");
                var sp = t != null ? t.GetComponent<exSprite>() : null;
                if (sp != null) TitleWordmark.AttachTitle(sp);
                else FurtherCore.Log.LogWarning(
                    "Branding: MenuMain has no Title sprite");
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogError(
                    "Branding title: " + e);
            }
        }
    }

    /// <summary>
    /// The credits' menu-atlas sprites in the index range 347 to 391 get
    /// a static wordmark beside them.
    /// </summary>
    [HarmonyPatch(typeof(MenuCredits), "OnEnable")]
    static class Patch_BrandCredits
    {
        static void Postfix(MenuCredits __instance)
        {
            if (!UiSettings.Wordmark || Branding.Wordmark == null) return;
            try
            {
                GameObject container =
                    R.Get<GameObject>(__instance, "m_scrollContainer");
                if (container == null) return;
                foreach (exSprite sp
                    in container.GetComponentsInChildren<exSprite>(true))
                {
                    if (sp.atlas == null
                        || sp.atlas.name != "AtlasMenuMain") continue;
                    if (sp.index < 347 || sp.index > 391) continue;
                    if (sp.GetComponent<TitleWordmark>() != null) continue;
                    float s = sp.scale.x;
                    TitleWordmark.AttachStatic(sp.transform,
                        new Vector3(33f * s, -8.5f * s, -0.5f), 0.8f * s);
                }
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogError(
                    "Branding credits: " + e);
            }
        }
    }

    /// <summary>
    /// Branding data: the display name, version and sprite sheet keys.
    /// </summary>
    public class BrandingDef
    {
        public string name;
        public string version;
        public string wordmark;
        public string spark;
        public string menuPip;
        public string menuMote;
    }
}
