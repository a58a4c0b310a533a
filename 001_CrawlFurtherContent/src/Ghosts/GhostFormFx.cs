/*
 * Applies ghost forms to spawned ghosts and adds form-specific behaviour through a per-ghost
 * MonoBehaviour and several Harmony patches. Patch_SpawnGhost swaps the form body into the shared
 * setup during a spawn and restores it afterwards. It then attaches and sets up GhostFormFx and
 * GhostAbilityFx on the new ghost. Each frame, GhostFormFx handles Gel fusing and, for the
 * Gleaner, pulls ghost pickups toward itself and trickles wisps. The remaining patches pick the
 * fodder prefab, replace or charge for the Back action, pair a Mote with spawned fodder, and scale
 * collected ectoplasm.
 */
using System;
using BepInEx.Logging;
using CrawlFurther.Ghosts;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Ghosts;

/// <summary>Form aura, Gleaner pickup gather, the Wisp trickle and Gel fuse.</summary>
public class GhostFormFx : MonoBehaviour
{
    public GhostForm form;
    /// <summary>
    /// Read once in Setup from the player's data and not re-checked per frame, so a later change
    /// only applies after Setup runs again.
    /// </summary>
    public bool fuses;
    private Player m_player;
    private GameObject m_aura;
    private float m_wispTimer;
    private float m_fuseCooldown;
    private float m_pickupScan;
    /// <summary>
    /// Cached pickup list, refreshed every 0.2 seconds rather than every frame.
    /// </summary>
    private Pickup[] m_pickups;

    private void Awake()
    {
        m_player = GetComponent<Player>();
    }

    /// <summary>
    /// Called from the SpawnGhost postfix and possibly again on a reused object, so any previous
    /// aura is despawned first to keep a single parented aura.
    /// </summary>
    public void Setup(GhostForm f)
    {
        form = f;
        fuses = GhostPack.FusesGels(m_player != null ? m_player.GetPlayerData() : null);
        if (m_aura != null) { SystemPool.Despawn(m_aura); m_aura = null; }
        GameObject fx = f == GhostForm.Gleaner ? GhostPack.GleanerAura : GhostFodder.AuraFor(f);
        if (fx != null)
        {
            m_aura = SystemPool.Spawn(fx, transform.position);
            if (m_aura != null) { m_aura.transform.parent = transform; m_aura.transform.localPosition = new Vector3(0f, 0f, 0.5f); }
        }
        // A random first delay of 0.5 to 1.5 seconds before the first Gleaner wisp.
        m_wispTimer = UnityEngine.Random.Range(0.5f, 1.5f);
    }

    /// <summary>
    /// Returns the pooled aura when the component is disabled, so it does not stay attached to a
    /// pooled object.
    /// </summary>
    private void OnDisable()
    {
        if (m_aura != null) { SystemPool.Despawn(m_aura); m_aura = null; }
    }

    /// <summary>Whether the fuse control is held for this player.</summary>
    private bool FusePressed()
    {
        return GhostControls.Down(m_player != null ? m_player.GetPlayerData() : null);
    }

    private void Update()
    {
        // Gel fusing.
        if (fuses)
        {
            // The cooldown keeps counting down while the control is not held, so a press after a
            // pause fuses immediately.
            m_fuseCooldown -= Time.deltaTime;
            if (m_fuseCooldown <= 0f && FusePressed() && ModUtil.IsGhost(m_player))
            {
                // Holding the control retries a fuse at most about three times a second; a failed
                // merge flashes the player instead.
                m_fuseCooldown = 0.3f;
                try { if (!GhostPack.TryMerge(m_player)) GhostFodder.Flash(m_player); }
                catch (Exception e) { Plugin.Log.LogError("Gel fuse failed: " + e); }
            }
        }
        // Everything below applies only to the Gleaner form.
        if (form != GhostForm.Gleaner) return;
        Vector2 pos = transform.position;

        m_pickupScan -= Time.deltaTime;
        // While the pickup manager is missing, m_pickups stays null, forcing a rescan every frame.
        if (m_pickupScan <= 0f || m_pickups == null)
        {
            m_pickupScan = 0.2f;
            var gpm = SystemLevel.GetGhostPickupManager();
            m_pickups = gpm != null ? gpm.GetGhostPickups() : null;
        }
        if (m_pickups != null)
        {
            foreach (var p in m_pickups)
            {
                if (p == null || !p.gameObject.activeInHierarchy) continue;
                Vector2 to = pos - (Vector2)p.transform.position;
                float d = to.magnitude;
                // Pickups between 2 and 110 units away move toward the player; speed falls from 90
                // to 30 with distance, e.g. d = 55 gives Lerp(90, 30, 0.5) = 60 units per second.
                // The 2-unit floor keeps the division by d away from zero.
                if (d < 110f && d > 2f)
                    p.transform.position += (Vector3)(to / d * Mathf.Lerp(90f, 30f, d / 110f) * Time.deltaTime);
            }
        }

        m_wispTimer -= Time.deltaTime;
        if (m_wispTimer <= 0f)
        {
            // The next wisp comes after 0.7 to 1.2 seconds; during a boss encounter only about
            // half of these ticks spawn one.
            m_wispTimer = UnityEngine.Random.Range(0.7f, 1.2f);
            // Fewer wisps during boss fights.
            if (!SystemLevel.GetBossEncounterActive() || UnityEngine.Random.value < 0.5f)
                GhostPack.SpawnWisp(pos);
        }
    }
}

/// <summary>SpawnGhost uses the form's ghost body and the spawned ghost gets its form
/// aura/gather and ability components.</summary>
[HarmonyPatch(typeof(SystemLevel), "SpawnGhost", new System.Type[] { typeof(PlayerData), typeof(Vector2), typeof(float) })]
internal static class Patch_SpawnGhost
{
    // Holds the original setup body between Prefix and Finalizer; null means nothing was swapped.
    private static GameObject s_restore;

    /// <summary>Native SpawnGhost instantiates plrData.Setup.m_ghost, so swap in the form
    /// body for the duration of the call.</summary>
    private static void Prefix(PlayerData plrData, float delay)
    {
        s_restore = null;
        // Delayed spawns, bots and players without a form keep the native body.
        if (delay > 0f || plrData == null || plrData.Setup == null) return;
        if (GhostPack.FormOf(plrData) == GhostForm.None || plrData.IsBot) return;
        try
        {
            GameObject formBody = GhostPack.BodyFor(plrData, plrData.Setup.m_ghost);
            if (formBody == null) return;
            // The original is stored before the swap so the finalizer can put it back.
            s_restore = plrData.Setup.m_ghost;
            plrData.Setup.m_ghost = formBody;
        }
        catch (Exception e) { Plugin.Log.LogError("Ghost form swap failed: " + e); s_restore = null; }
    }

    /// <summary>Always put the shared setup body back, even if native setup threw.</summary>
    private static Exception Finalizer(PlayerData plrData, Exception __exception)
    {
        // Harmony runs the finalizer whether or not the native call threw; returning __exception
        // rethrows any exception unchanged.
        if (s_restore != null && plrData != null && plrData.Setup != null)
            plrData.Setup.m_ghost = s_restore;
        s_restore = null;
        return __exception;
    }

    private static void Postfix(PlayerData plrData, float delay)
    {
        if (delay > 0f || plrData == null) return;
        try
        {
            GameObject obj = plrData.GameObject;
            // Reads the private m_isGhost flag through R so that components are added only to an
            // actual ghost.
            if (obj == null || !R.Get<bool>(obj.GetComponent<Player>(), "m_isGhost")) return;
            // Existing components are reused, so a respawned object gets Setup again rather than a
            // second copy.
            var fx = obj.GetComponent<GhostFormFx>() ?? obj.AddComponent<GhostFormFx>();
            fx.Setup(GhostPack.FormOf(plrData));
            var afx = obj.GetComponent<GhostAbilityFx>() ?? obj.AddComponent<GhostAbilityFx>();
            afx.Setup(GhostPack.FormOf(plrData));
        }
        catch (Exception e) { Plugin.Log.LogError("Ghost form setup failed: " + e); }
    }
}

/// <summary>The ghost form picks the fodder prefab.</summary>
[HarmonyPatch(typeof(PlayerData), "GetFodderPrefab")]
internal static class Patch_FodderPrefab
{
    private static void Postfix(PlayerData __instance, ref GameObject __result)
    {
        // If the form lookup throws, __result keeps the native prefab.
        try { __result = GhostPack.FodderFor(__instance, __result); } catch { }
    }
}

/// <summary>Sexton and Miser replace the Back action with their own; forms with several
/// bodies need fodder for each body and pay ectoplasm for the extra ones.</summary>
[HarmonyPatch(typeof(global::Ghost), "SpawnFodder")]
internal static class Patch_GhostSpawnFodder
{
    /// <summary>
    /// Returning false skips native SpawnFodder and reports __result instead.
    /// </summary>
    private static bool Prefix(global::Ghost __instance, ref bool __result)
    {
        try
        {
            var player = __instance.GetComponent<Player>();
            if (player == null) return true;
            var form = GhostPack.FormOf(player.GetPlayerData());
            if (form == GhostForm.Sexton || form == GhostForm.Miser)
            {
                __result = form == GhostForm.Sexton ? GhostFodder.DigGrave(player) : GhostFodder.SpendHoard(player);
                return false;
            }
            var pd = player.GetPlayerData();
            int bodies = GhostBlobs.BodiesOf(pd);
            // Example: a form with 3 bodies but only 2 fodder available flashes and fails rather
            // than spawning a partial set.
            if (bodies > 1 && pd.GetFodderAvailable() < bodies)
            {
                GhostFodder.Flash(player);
                __result = false;
                return false;
            }
        }
        catch (Exception e) { Plugin.Log.LogError("Ghost Back action failed: " + e); }
        return true;
    }

    private static void Postfix(global::Ghost __instance, bool __result)
    {
        if (!__result) return;
        try
        {
            var player = __instance.GetComponent<Player>();
            var pd = player != null ? player.GetPlayerData() : null;
            var form = GhostPack.FormOf(pd);
            if (pd == null || form == GhostForm.Sexton || form == GhostForm.Miser) return;
            int bodies = GhostBlobs.BodiesOf(pd);
            // Only charged after a successful native spawn; e.g. 3 bodies spend 2 ×
            // EctoplasmFodderCost, since the first body is free.
            if (bodies > 1) pd.SpendEctoplasm((bodies - 1) * SystemBalance.EctoplasmFodderCost);
        }
        catch (Exception e) { Plugin.Log.LogError("Ghost Back cost failed: " + e); }
    }
}

/// <summary>Counts blob spawns; for Mote forms a second Mote spawns at the first close offset
/// inside the current room.</summary>
[HarmonyPatch(typeof(global::SystemLevel), "SpawnFodder")]
internal static class Patch_SpawnFodderPair
{
    private static void Postfix(Player fromPlayer, Vector2 position, bool __result)
    {
        if (!__result || fromPlayer == null) return;
        try
        {
            var pd = fromPlayer.GetPlayerData();
            // Counted for every successful spawn, before the Mote check.
            BlobChallenges.BlobSpawned(pd);
            if (GhostPack.Mote == null || !GhostPack.SpawnsMotes(pd)) return;
            // Offsets are tried in order, and only the first one inside the current room is used;
            // the loop stops there even if the pool returns null.
            foreach (var off in new[] { new Vector2(9f, -3f), new Vector2(-9f, -3f), new Vector2(0f, 8f), new Vector2(0f, -8f) })
            {
                Vector2 p = position + off;
                if (!SystemLevel.GetInCurrentRoom(p)) continue;
                var extra = ExtentionsMethodsPool.Spawn(GhostPack.Mote.gameObject, p, Quaternion.identity);
                // The extra Mote runs as AI tied to the spawning player's object.
                if (extra != null) extra.GetComponent<Player>().InitAsAI(fromPlayer.gameObject);
                break;
            }
        }
        catch (Exception e) { Plugin.Log.LogError("Mote pair spawn failed: " + e); }
    }
}

/// <summary>Gleaner and Hexer collect less ectoplasm per pickup.</summary>
[HarmonyPatch(typeof(global::PlayerGameData), "OnEctoplasmCollected")]
internal static class Patch_GleanerValue
{
    private static void Prefix(global::PlayerGameData __instance, ref float amount)
    {
        try
        {
            // The owner is found through the private m_ownerPlayerId; e.g. a Gleaner collecting 10
            // gets 6, and any failure leaves the amount unchanged.
            var form = GhostPack.FormOf(SystemPlayers.GetPlayer(R.Get<int>(__instance, "m_ownerPlayerId")));
            if (form == GhostForm.Gleaner) amount = amount * 0.6f;
            else if (form == GhostForm.Hexer) amount = amount * GhostFodder.HexerEctoplasm;
        }
        catch { }
    }
}
