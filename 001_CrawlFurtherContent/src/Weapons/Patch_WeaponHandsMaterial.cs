/*
 * Harmony prefix and postfix around the three-argument exSprite.SetSprite that track a sprite
 * moving into or out of a weapon-hands atlas. The prefix stores the previous atlas in __state. On
 * entry from a non-mod atlas, it saves the renderer's material and calls
 * WeaponRuntime.EnsureOnHero. The postfix uses __state to call OnModFrame or OnLeaveMod.
 * Exceptions are logged and swallowed, so SetSprite itself still completes.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Weapons
{
    [HarmonyPatch(typeof(exSprite), "SetSprite", typeof(exAtlas), typeof(int), typeof(bool))]
    internal static class Patch_WeaponHandsMaterial
    {
        private static void Prefix(exSprite __instance, exAtlas _atlas, out exAtlas __state)
        {
            // Assigned before any early return because an out parameter must always be set; the
            // postfix reads it.
            __state = __instance.atlas;
            if (_atlas == null || _atlas == __state || WeaponHands.Atlases.Count == 0) return;
            try
            {
                if (WeaponHands.Atlases.Contains(_atlas))
                {
                    // Only a switch from a non-mod atlas saves the material, so mod-to-mod frame
                    // changes never overwrite it.
                    if (__state == null || !WeaponHands.Atlases.Contains(__state))
                    {
                        WeaponHands.Remember(__instance.GetComponent<Renderer>(), __instance.GetComponent<Renderer>().sharedMaterial);
                        WeaponRuntime.EnsureOnHero(__instance);
                    }
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Weapon hands (prefix): " + e); }
        }

        private static void Postfix(exSprite __instance, exAtlas _atlas, exAtlas __state)
        {
            if (_atlas == null || WeaponHands.Atlases.Count == 0) return;
            try
            {
                // Every frame set from a mod atlas goes to OnModFrame; leaving one calls
                // OnLeaveMod.
                if (WeaponHands.Atlases.Contains(_atlas))
                    WeaponHands.OnModFrame(__instance.GetComponent<Renderer>(), _atlas);
                else if (__state != null && __state != _atlas && WeaponHands.Atlases.Contains(__state))
                    WeaponHands.OnLeaveMod(__instance.GetComponent<Renderer>(), _atlas);
            }
            catch (Exception e) { Plugin.Log.LogError("Weapon hands (postfix): " + e); }
        }
    }
}
