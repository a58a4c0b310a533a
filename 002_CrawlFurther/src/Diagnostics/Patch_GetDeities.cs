using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;

namespace CrawlFurther.Diagnostics
{
    // Logs once that the GetDeities hook ran, so a hook that never fires shows in the log.
    [HarmonyPatch(typeof(SystemDeity), "GetDeities")]
    static class Patch_GetDeities
    {
        static bool s_logged;
        static void Postfix(List<Deity> __result)
        {
            if (s_logged || __result == null) return;
            s_logged = true;
            FurtherCore.Log.LogInfo("[hook ok] SystemDeity.GetDeities -> " + __result.Count + " deities");
        }
    }
}
