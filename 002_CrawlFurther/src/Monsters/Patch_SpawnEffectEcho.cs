/*
 * Runs after every Attacks.SpawnEffect call. First it reports each player's spawned effect to the
 * attack-spawned event. Then, when the spawned template has an echo child registered in EchoOf and
 * the owner is a mod monster with the echo trait, it queues that child at the spawn's position,
 * rotation, world scale and source. Owners that are not components stop the postfix before either
 * step.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    /// <summary>Echo effects respawn beside their attack (see ModMonster.QueueEcho), for monsters with the echo trait.</summary>
    [HarmonyPatch(typeof(Attacks), "SpawnEffect", typeof(DamageEffectData), typeof(int))]
    internal static class Patch_SpawnEffectEcho
    {
        /// <summary>
        /// Keyed by the template (the DamageEffectData's m_object), not by the spawned instance,
        /// and valued with the child the echo spawns.
        /// </summary>
        internal static readonly Dictionary<GameObject, GameObject> EchoOf = new Dictionary<GameObject, GameObject>();

        private static readonly AccessTools.FieldRef<Attacks, IAttacksOwner> s_owner
            = AccessTools.FieldRefAccess<Attacks, IAttacksOwner>("m_owner");

        private static void Postfix(Attacks __instance, DamageEffectData effectData, GameObject __result)
        {
            if (__result == null || effectData == null || effectData.m_object == null)
                return;
            UnityEngine.Component oc = s_owner(__instance) as UnityEngine.Component;
            if (oc == null)
                return;
            Player player = oc as Player;
            // Every player's attack spawn is reported to observers of the attack-spawned event.
            if (player != null && MonsterEvents.HasAttackSpawned)
                MonsterEvents.RaiseAttackSpawned(player, __result, effectData.m_object);

            GameObject child;
            if (!EchoOf.TryGetValue(effectData.m_object, out child))
                return;
            ModMonster mm = oc.GetComponent<ModMonster>();
            if (mm == null || !mm.Traits.echo)
                return;
            mm.QueueEcho(child, __result.transform.position, __result.transform.rotation,
                __result.transform.lossyScale, FxFactory.SourceOf(__result));
        }
    }
}
