// Stand-in for the game's BossEncounter: the end-of-game boss fight: the hero goes through the
// portal and fights the boss; the game ends (SaveAndQuit) when the boss falls or the hero falls on
// the last of the game's boss tries; a try lost before that takes her home to the portal.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossEncounter : MonoBehaviour
{
    private bool m_heroKilled;
    private bool m_encounterActive;
    private GameObject m_portal;
    private Vector2 m_teleportPosition;
    private Room m_teleportRoom;
    private Vector2 m_playerExitPortalOffset = new Vector2(0f, -24f);
    private exSpriteAnimClip m_playerEnterPortalAnim;
    private exSpriteAnimClip m_playerExitPortalAnim;
    private List<GameObject> m_destroyOnEncounterEnd = new List<GameObject>();
    private exSpriteAnimClip[] m_playerDeathAnims = new exSpriteAnimClip[0];
    private Boss m_prefabBoss;
    private Room m_bossRoom;
    private GameObject m_boss;
    private bool m_won;

    public bool GetActive()
    {
        return m_encounterActive;
    }

    public GameObject GetBoss()
    {
        return m_boss;
    }

    // The fight begins in this room with this boss, else the game's next one (the portal the hero came
    // through, if any): the players are taken there, the boss spawns and its intro shows.
    public void Start(Room room, GameObject portal, Boss boss)
    {
        m_bossRoom = room;
        m_portal = portal;
        m_prefabBoss = boss != null ? boss : Singleton<SystemGame>.HasInstance() ? SystemGame.Get.GetNextBoss() : null;
        m_teleportRoom = SystemLevel.GetCurrentRoom();
        GameObject hero = SystemLevel.GetHeroObject();
        m_teleportPosition = hero != null ? (Vector2)hero.transform.position : Vector2.zero;
        m_heroKilled = false;
        m_encounterActive = true;
        if (Singleton<SystemPlayers>.HasInstance()) SystemPlayers.Get.OnBossAttempt();
        if (room != null && room != m_teleportRoom) SystemLevel.Get.OnTeleportToRoom(room);
        if (m_prefabBoss != null && room != null)
        {
            m_boss = SystemPool.Spawn(m_prefabBoss.gameObject, room.transform.position + new Vector3(0f, 40f, 0f));
            if (m_boss != null) m_destroyOnEncounterEnd.Add(m_boss);
            if (Singleton<SystemMain>.HasInstance()) SystemMain.Get.LoadLevel(m_prefabBoss.GetBossUnleashedSceneName());
            if (Singleton<SystemMenu>.HasInstance()) MenuBoss.Show(SystemMenu.Get.transform, m_prefabBoss);
        }
    }

    public void OnBossKilled()
    {
        if (!m_encounterActive || m_heroKilled) return;
        SaveAndQuit(true);
    }

    public void OnHeroKilled(Player hero, DamageInfo damage)
    {
        if (!m_encounterActive || m_heroKilled) return;
        m_heroKilled = true;
        StartCoroutine(CoroutineHeroKilledSequence(hero, damage));
    }

    private IEnumerator CoroutineHeroKilledSequence(Player hero, DamageInfo damage)
    {
        exSpriteAnimation anim = hero != null ? hero.GetComponent<exSpriteAnimation>() : null;
        exSpriteAnimClip death = m_playerDeathAnims.Length > 0 ? m_playerDeathAnims[0] : null;
        if (anim != null && death != null)
        {
            if (anim.GetAnimation(death.name) == null) anim.AddAnimation(death);
            anim.Play(death.name);
            yield return new WaitForSeconds(death.length);
        }
        if (SystemPlayers.GetTotalBossAttempts() < SystemMenu.GetBossAttemptsAllowed()) yield return StartCoroutine(CoroutineTryLost(hero));
        else yield return StartCoroutine(CoroutineHeroKilledFinalSequence(hero, damage));
    }

    // A try lost while the game's tries last: a moment later the fight ends and the fallen hero's player
    // stands again as the hero, whole, in the room the fight was entered from (by the portal, for the next try).
    private IEnumerator CoroutineTryLost(Player hero)
    {
        yield return new WaitForSeconds(1f);
        EndEncounter();
        PlayerData pd = hero != null ? hero.GetPlayerData() : SystemLevel.GetHeroPlayerData();
        if (m_teleportRoom != null && m_teleportRoom != SystemLevel.GetCurrentRoom()) SystemLevel.Get.OnTeleportToRoom(m_teleportRoom);
        if (pd == null) yield break;
        SystemPool.Despawn(pd.GameObject);
        SystemLevel.Get.SpawnHeroBody(pd, m_portal != null ? (Vector2)m_portal.transform.position + m_playerExitPortalOffset : m_teleportPosition);
    }

    private IEnumerator CoroutineHeroKilledFinalSequence(Player hero, DamageInfo damage)
    {
        yield return new WaitForSeconds(1f);
        yield return SaveAndQuit(false);
    }

    // The game ends: the encounter is over, every player's game completes, and the run ends to the main menu.
    private Coroutine SaveAndQuit(bool won)
    {
        m_won = won;
        return StartCoroutine(CoroutineSaveAndQuit(won));
    }

    private IEnumerator CoroutineSaveAndQuit(bool won)
    {
        EndEncounter();
        if (Singleton<SystemGame>.HasInstance()) { SystemGame.Get.OnGameComplete(won); SystemGame.Get.QuitGame(); }
        if (Singleton<SystemMenu>.HasInstance()) SystemMenu.Instance.OpenMenu("MenuMain");
        yield break;
    }

    public void EndEncounter()
    {
        m_encounterActive = false;
        foreach (GameObject go in m_destroyOnEncounterEnd) if (go != null) SystemPool.Despawn(go);
        m_destroyOnEncounterEnd.Clear();
        m_boss = null;
    }

    public bool GetWon()
    {
        return m_won;
    }
}
