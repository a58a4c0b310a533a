using System.Collections.Generic;
using CrawlFurther.Art;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    /// <summary>
    /// The mod's own statuses and status art. Slow, Root and Daze are the mod's copies of the
    /// game's goo, floor-stick and dizzy statuses: FxFactory.GetStatus hands them out in place of
    /// the game's (Redirect), and CCGuard takes them off again. Indicators are overlays shown by
    /// hand (ModInd); overlays registered for a status show while a character carries it.
    /// </summary>
    public static class ModStatus
    {
        private static Status s_slow, s_root, s_daze;
        private static readonly List<StatusOverlayDef> s_overlays = new List<StatusOverlayDef>();

        public static Status Slow { get { return Own(ref s_slow, "StatusLavaSteveGoo", "ModStatusSlow"); } }
        public static Status Root { get { return Own(ref s_root, "StatusStuckToFloor", "ModStatusRoot"); } }
        public static Status Daze { get { return Own(ref s_daze, "StatusDizzy", "ModStatusDaze"); } }

        // The mod's copy of a loaded game status, made on first use.
        private static Status Own(ref Status s, string vanilla, string name)
        {
            if (s != null) return s;
            foreach (Status v in Resources.FindObjectsOfTypeAll<Status>())
                if (v.gameObject.name == vanilla && v.transform.parent == null)
                    return s = MonsterFactory.ClonePrefab(v.gameObject, name).GetComponent<Status>();
            return null;
        }

        /// <summary>The mod's own status standing for a game status name, or null.</summary>
        public static Status Redirect(string name)
        {
            switch (name)
            {
                case "StatusLavaSteveGoo": return Slow;
                case "StatusStuckToFloor": return Root;
                case "StatusDizzy": return Daze;
                default: return null;
            }
        }

        /// <summary>
        /// Whether crowd control may be laid on this character now (see CCGuard): a first hold
        /// opens a short window, after which the holds come off and none are taken for a while.
        /// </summary>
        public static bool AllowCrowdControl(GameObject target)
        {
            if (target == null || target.GetComponent<Player>() == null) return true;
            CCGuard g = target.GetComponent<CCGuard>() ?? target.AddComponent<CCGuard>();
            return g.Allow();
        }

        /// <summary>
        /// An overlay shown by hand (ModInd.Set/Count): anim from the sheet, played once or
        /// looped, offsetY from where at places it; facing 1 turns it with its character;
        /// persist keeps it through death and timers.
        /// </summary>
        public static StatusOverlayDef Indicator(string name, string sheet, string anim = "Loop", float offsetY = 1f,
            OverlayAt at = OverlayAt.Above, bool once = false, float facing = 0f, bool persist = false)
        {
            StatusOverlayDef d = Overlay(name, sheet, anim, offsetY, at, once);
            if (d == null) return null;
            d.indicator = !persist;
            d.facing = facing;
            return d;
        }

        /// <summary>An overlay shown while a character carries the named status.</summary>
        public static StatusOverlayDef RegisterOverlay(string status, string sheet, string anim = "Loop", float offsetY = 1f,
            OverlayAt at = OverlayAt.Above)
        {
            StatusOverlayDef d = Overlay(status + "Overlay", sheet, anim, offsetY, at, false);
            if (d == null) return null;
            d.statusName = status;
            s_overlays.Add(d);
            return d;
        }

        private static StatusOverlayDef Overlay(string name, string sheet, string anim, float offsetY, OverlayAt at, bool once)
        {
            SpriteSheet sh = SpriteSheets.Get(sheet);
            GameObject small = FxKit.Visual(name, sheet, anim, !once);
            if (sh == null || small == null) return null;
            return new StatusOverlayDef
            {
                small = small,
                big = sh.Has(anim + "Big") ? FxKit.Visual(name + "Big", sheet, anim + "Big", !once) : null,
                // Head overlays sit on the measured head; Feet ones at their offset from the
                // feet; Above ones at their offset, but never lower than over the head.
                at = at == OverlayAt.Head ? OverlayAt.Head : OverlayAt.Above,
                liftOverHead = at == OverlayAt.Above,
                offsetY = offsetY,
                height = sh.manifest.cellH,
                once = once,
            };
        }

        // The overlays registered for this status.
        internal static IEnumerable<StatusOverlayDef> OverlaysOf(Status s)
        {
            if (s == null) yield break;
            foreach (StatusOverlayDef d in s_overlays)
            {
                if (d.status == null && d.statusName == s.gameObject.name) d.status = s;
                if (d.status == s) yield return d;
            }
        }
    }

    /// <summary>A status taken on shows its registered overlays.</summary>
    [HarmonyPatch(typeof(PlayerStatusManager), "AddStatus", new System.Type[] { typeof(Status), typeof(DamageSource), typeof(string) })]
    internal static class Patch_StatusAdd
    {
        private static void Postfix(PlayerStatusManager __instance, Status status)
        {
            foreach (StatusOverlayDef d in ModStatus.OverlaysOf(status))
                if (StatusOverlays.Has(__instance, status)) ModInd.Set(StatusOverlays.Owner(__instance), d, true);
        }
    }

    /// <summary>The overlays go when the last of their status is removed.</summary>
    [HarmonyPatch(typeof(PlayerStatusManager), "RemoveStatus", new System.Type[] { typeof(ActiveStatus) })]
    internal static class Patch_StatusRemove
    {
        private static void Postfix(PlayerStatusManager __instance, ActiveStatus activeStatus)
        {
            Status s = activeStatus != null ? activeStatus.m_data : null;
            foreach (StatusOverlayDef d in ModStatus.OverlaysOf(s))
                if (!StatusOverlays.Has(__instance, s)) ModInd.Set(StatusOverlays.Owner(__instance), d, false);
        }
    }
}
