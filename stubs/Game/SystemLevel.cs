// Stand-in for the game's SystemLevel: one floor: its rooms, the current room, the hero, and the
// spawning of monsters, ghosts, fodder and room content.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemLevel : Singleton<SystemLevel>
{
    public GameObject m_prefabHero;
    public int m_roomsPerLevel = 4;
    private Room m_currentRoom;
    private BossEncounter m_bossEncounter;
    private PlayerData m_heroPlayerData;
    private Environment m_environment;
    private MapGenerator m_mapGenerator;
    private SpawnGroup m_prefabStatues;
    private SpawnGroup m_prefabEnemies;
    private SpawnGroup m_prefabProps;
    private SpawnGroup m_weaponsGroup;
    private GhostPickupManager m_ghostPickupManager;
    private CameraMain m_camera;
    private Camera m_cameraGUI;
    private GUIGame m_gui;
    private List<GameObject> m_monsters = new List<GameObject>();
    private int m_level;
    private bool m_heroBattleActive;

    protected override void Awake()
    {
        base.Awake();
        if (m_mapGenerator == null) m_mapGenerator = GetComponentInChildren<MapGenerator>();
        if (m_mapGenerator == null) m_mapGenerator = new GameObject("MapGenerator").AddComponent<MapGenerator>();
        m_mapGenerator.transform.parent = transform;
        if (m_ghostPickupManager == null) m_ghostPickupManager = new GameObject("GhostPickupManager").AddComponent<GhostPickupManager>();
        m_ghostPickupManager.transform.parent = transform;
        if (m_bossEncounter == null) m_bossEncounter = new GameObject("BossEncounter").AddComponent<BossEncounter>();
        m_bossEncounter.transform.parent = transform;
    }

    // The level goes with its run, and the bodies in it with it.
    protected override void OnDestroy()
    {
        base.OnDestroy();
        foreach (GameObject m in m_monsters) if (m != null) SystemPool.Despawn(m);
        foreach (PlayerData pd in SystemPlayers.GetActivePlayers())
            if (pd.GameObject != null)
            {
                SystemPool.Despawn(pd.GameObject);
                pd.Unassign();
            }
    }

    public void Setup(CameraMain camera, Camera cameraGUI, GUIGame gui, SpawnGroup enemies, SpawnGroup props, SpawnGroup statues, SpawnGroup weapons)
    {
        m_gui = gui;
        m_camera = camera;
        m_cameraGUI = cameraGUI;
        m_prefabEnemies = enemies;
        m_prefabProps = props;
        m_prefabStatues = statues;
        m_weaponsGroup = weapons;
    }

    // ---- the floor ----

    public void StartLevel(int level)
    {
        m_level = level;
        m_environment = SystemGame.GetEnvironment();
        StopAllCoroutines(); // the last floor's ghosts and crowns still due go with it: the floor's start gives each its body
        foreach (GameObject m in m_monsters) if (m != null) SystemPool.Despawn(m);
        m_monsters.Clear();
        // Every other body of the last floor goes with it too: only the bodies players hold now stay.
        foreach (Player p in UnityEngine.Object.FindObjectsOfType<Player>())
            if (p.GetPlayerData() == null || p.GetPlayerData().GameObject != p.gameObject) SystemPool.Despawn(p.gameObject);
        foreach (DamageEffect d in UnityEngine.Object.FindObjectsOfType<DamageEffect>()) // and the hitboxes still flying
            if (d.GetSource() != null) SystemPool.Despawn(d.gameObject);
        m_mapGenerator.Generate(m_roomsPerLevel);
        Room start = m_mapGenerator.GetRootRoom();
        m_heroPlayerData = SystemPlayers.GetHeroPlayerData();
        AudioCue music = m_environment != null ? m_environment.GetMusic() : null;
        if (music == null && Singleton<Constants>.HasInstance()) music = Constants.Get.m_musicGame;
        if (music != null) SystemMain.PlayMusic(music, 1f);
        SpawnHero(start);
        if (Singleton<SystemPlayers>.HasInstance()) SystemPlayers.Get.OnLevelStart();
        OnEnteredRoom(start);
        SpawnMonsterPlayers();
    }

    // The hero walked into another room (a room with its doors locked keeps her in).
    private void Update()
    {
        GameObject hero = GetHeroObject();
        if (hero == null || m_mapGenerator == null) return;
        Vector2 at = hero.transform.position;
        if (m_currentRoom != null && m_currentRoom.IsPointInRoom(at)) return;
        if (m_currentRoom != null && m_currentRoom.GetDoorsLocked())
        {
            hero.transform.position = m_currentRoom.ClampInRoom(hero.transform.position);
            return;
        }
        Room next = m_mapGenerator.GetRoomAt(at);
        if (next != null) OnEnteredRoom(next);
    }

    public int GetLevelNumber()
    {
        return m_level;
    }

    public MapGenerator GetMapGenerator()
    {
        return m_mapGenerator;
    }

    private void SpawnHero(Room room)
    {
        PlayerData hero = m_heroPlayerData;
        if (hero == null || m_prefabHero == null) return;
        GameObject body = hero.GameObject;
        Health health = body != null ? body.GetComponent<Health>() : null;
        if (health != null && health.IsDead()) { SystemPool.Despawn(body); body = null; } // a fallen hero is spawned anew
        if (body == null) SpawnHeroBody(hero, room != null ? room.transform.position : Vector3.zero);
        else if (room != null) body.transform.position = room.transform.position;
    }

    // A hero body for the player, made from its own game data: its weapon and its powerups.
    public void SpawnHeroBody(PlayerData hero, Vector2 position)
    {
        GameObject body = SystemPool.Spawn(m_prefabHero, position);
        Player p = body.GetComponent<Player>();
        if (p != null) p.InitAsPlayer(hero);
        hero.Assign(body);
        if (p != null && hero.GameData.GetWeaponData() != null) p.ChangeWeapon(hero.GameData.GetWeaponData());
        hero.GameData.InstantiatePowerups(body, true, true, false);
    }

    // Every monster player takes its next monster in the current room.
    public void SpawnMonsterPlayers()
    {
        foreach (PlayerData pd in SystemPlayers.GetActivePlayers())
        {
            if (pd.IsHero) continue;
            PlayerMonsterData next = pd.GameData.GetNextMonsterData();
            if (next != null && next.GetPrefab() != null) SpawnMonster(pd, next.GetPrefab(), CalcRandomPointInCurrentRoom(24f), true);
        }
    }

    public void OnEnteredRoom(Room room)
    {
        if (room == null) return;
        bool first = !room.GetSeenRoom();
        m_currentRoom = room;
        room.OnEntered();
        if (m_camera != null) m_camera.MoveTo(room);
        if (first) SpawnRoomContent(room);
    }

    public void OnTeleportToRoom(Room room)
    {
        if (room == null) return;
        foreach (PlayerData pd in SystemPlayers.GetActivePlayers())
            if (pd.GameObject != null) pd.GameObject.transform.position = room.transform.position;
        OnEnteredRoom(room);
    }

    // What a room holds the first time it is entered: monsters, props, a monster statue.
    public void SpawnRoomContent(Room room)
    {
        if (room == null) return;
        if (room.m_hasEnemies && m_prefabEnemies != null)
            for (int i = 0; i < 2; i++)
            {
                GameObject prefab = m_prefabEnemies.GetObject();
                GameObject m = room.SpawnInRoom(prefab);
                if (m == null) continue;
                Player p = m.GetComponent<Player>();
                if (p != null) p.InitAsAI(null);
                OnMonsterSpawned(m);
                room.CloseDoors(false); // the room's fight is on
            }
        if (!room.m_isPowerupRoom && !room.m_bossRoom && m_prefabProps != null) room.SpawnProps(m_prefabProps);
        if (room.m_hasEnemies && m_prefabStatues != null && UnityEngine.Random.value < 0.25f) room.SpawnProps(m_prefabStatues);
    }

    public void OnMonsterSpawned(GameObject monster)
    {
        if (monster != null && !m_monsters.Contains(monster)) m_monsters.Add(monster);
    }

    public void OnMonsterDespawned(GameObject monster)
    {
        m_monsters.Remove(monster);
    }

    public List<GameObject> GetMonsters()
    {
        m_monsters.RemoveAll(m => m == null);
        return m_monsters;
    }

    // ---- players' bodies ----

    // A monster player spawns as this monster here.
    public bool SpawnMonster(PlayerData plrData, GameObject monsterPrefab, Vector2 position, bool playSpawnEffect)
    {
        if (plrData == null || monsterPrefab == null) return false;
        GameObject old = plrData.GameObject;
        GameObject body = SystemPool.Spawn(monsterPrefab, position);
        if (body == null) return false;
        if (old != null) SystemPool.Despawn(old);
        Player p = body.GetComponent<Player>();
        if (p != null) p.InitAsPlayer(plrData);
        plrData.Assign(body);
        if (playSpawnEffect) body.SendMessage("MsgPlaySpawnEffect", SendMessageOptions.DontRequireReceiver);
        OnMonsterSpawned(body);
        if (GetInCurrentRoom(position)) m_currentRoom.CloseDoors(false); // a monster in the hero's room: a fight
        return true;
    }

    public void SpawnGhost(PlayerData plrData, Vector2 position, float delay)
    {
        if (plrData == null) return;
        if (delay > 0f) StartCoroutine(SpawnGhostLater(plrData, position, delay));
        else SpawnGhostNow(plrData, position);
    }

    // The ghost leaves a body: it spawns where that body stands.
    public void SpawnGhost(PlayerData plrData, GameObject body, float delay)
    {
        SpawnGhost(plrData, (Vector2)body.transform.position, delay);
    }

    private IEnumerator SpawnGhostLater(PlayerData plrData, Vector2 position, float delay)
    {
        yield return new WaitForSeconds(delay);
        SpawnGhost(plrData, position, 0f);
    }

    private void SpawnGhostNow(PlayerData plrData, Vector2 position)
    {
        GameObject prefab = plrData.Setup != null ? plrData.Setup.m_ghost : null;
        if (prefab == null) return;
        GameObject old = plrData.GameObject;
        GameObject ghost = SystemPool.Spawn(prefab, position);
        if (ghost == null) return;
        // The corpse goes; a body still alive (left behind by its ghost) stays.
        Health oldHealth = old != null ? old.GetComponent<Health>() : null;
        if (old != null && old != ghost && (oldHealth == null || !oldHealth.IsAlive())) SystemPool.Despawn(old);
        Player p = ghost.GetComponent<Player>();
        if (p != null) p.InitAsGhost(plrData);
        plrData.Assign(ghost);
    }

    // A ghost spawns a fodder body (it then climbs in), in the room it is in.
    public bool SpawnFodder(Player fromPlayer, Vector2 position)
    {
        PlayerData pd = fromPlayer != null ? fromPlayer.GetPlayerData() : null;
        GameObject prefab = pd != null ? pd.GetFodderPrefab() : null;
        if (prefab == null || !CheckForSpawnSpace(position)) return false;
        GameObject fodder = m_currentRoom != null ? m_currentRoom.SpawnInRoom(prefab, position) : SystemPool.Spawn(prefab, position);
        if (fodder == null) return false;
        Player p = fodder.GetComponent<Player>();
        if (p != null) p.InitAsAI(fromPlayer.gameObject);
        pd.OnFodderSpawned();
        OnMonsterSpawned(fodder);
        return true;
    }

    private bool CheckForSpawnSpace(Vector2 position)
    {
        return m_currentRoom == null || m_currentRoom.IsPointInRoom(position);
    }

    // A body fell. A player's kill is credited, a dead monster player becomes a ghost, and the
    // hero's death goes to the boss encounter when one is on, else the crown passes to the player
    // the kill is credited to, else (nobody credited, as for a room monster's blow) the run is lost.
    public void OnPlayerKilled(Player killed, DamageInfo damage)
    {
        if (killed == null) return;
        PlayerData credit = damage != null && damage.m_source != null ? damage.m_source.m_sourcePlayer : null;
        PlayerData pd = killed.GetPlayerData();
        if (credit != null && pd != credit) credit.OnKilledPlayer(pd, killed.GetIsHero());
        if (pd == null)
        {
            OnMonsterDespawned(killed.gameObject);
            return;
        }
        if (Singleton<SystemGame>.HasInstance() && SystemGame.Get.OnChallengePlayerKilled(pd)) return;
        if (killed.GetIsHero())
        {
            if (m_bossEncounter != null && m_bossEncounter.GetActive()) m_bossEncounter.OnHeroKilled(killed, damage);
            else if (credit != null && credit != pd && credit.IsActive) StartCoroutine(PassCrown(pd, credit));
            else StartCoroutine(LoseRun());
            return;
        }
        SpawnGhost(pd, killed.transform.position, 1f);
    }

    // A moment after the hero fell, the player the kill is credited to is the hero, in a hero body
    // where its own body stood, and the fallen hero's player is a ghost where the hero fell.
    private IEnumerator PassCrown(PlayerData fallen, PlayerData killer)
    {
        yield return new WaitForSeconds(1.5f);
        if (!killer.IsActive || killer.IsHero) yield break;
        GameObject old = killer.GameObject, corpse = fallen.GameObject;
        Vector2 at = old != null ? old.transform.position : corpse != null ? corpse.transform.position : Vector3.zero;
        SystemPlayers.Get.SetHero(killer);
        m_heroPlayerData = killer;
        if (old != null)
        {
            OnMonsterDespawned(old);
            SystemPool.Despawn(old);
        }
        SpawnHeroBody(killer, at);
        if (fallen.IsActive) SpawnGhost(fallen, corpse != null ? (Vector2)corpse.transform.position : at, 0f);
    }

    // A moment after the hero fell with nobody to take the crown, the players' games complete as lost
    // and the run ends to the main menu, as the pause menu's Quit ends it.
    private IEnumerator LoseRun()
    {
        yield return new WaitForSeconds(1.5f);
        SystemGame.Get.OnGameComplete(false);
        SystemGame.Get.QuitGame();
        SystemMenu.Instance.OpenMenu("MenuMain");
    }

    // ---- debug ----

    public void DebugOpenDoors()
    {
        if (m_currentRoom != null) m_currentRoom.OpenDoors();
    }

    public void DebugReloadLevel()
    {
        StartLevel(m_level);
    }

    public void DebugEndLevel()
    {
        if (Singleton<SystemGame>.HasInstance()) SystemGame.Get.NextLevel();
    }

    public void DebugTeleportToStore()
    {
        Room store = m_mapGenerator.GetRooms().Find(r => r != null && r.m_isPowerupRoom);
        OnTeleportToRoom(store);
    }

    public void DebugTeleportToPortal()
    {
        Room portal = m_mapGenerator.GetRooms().Find(r => r != null && r.m_isPortalRoom);
        OnTeleportToRoom(portal);
    }

    // ---- queries ----

    public static Room GetCurrentRoom()
    {
        return HasInstance() ? Get.m_currentRoom : null;
    }

    public static bool GetInCurrentRoom(Vector2 position)
    {
        Room r = GetCurrentRoom();
        return r != null && r.IsPointInRoom(position);
    }

    public Vector2 CalcRandomPointInCurrentRoom(float margin)
    {
        return m_currentRoom != null ? m_currentRoom.CalcRandomPointInRoom(margin) : Vector2.zero;
    }

    public static PlayerData GetHeroPlayerData()
    {
        if (!HasInstance()) return null;
        return Get.m_heroPlayerData ?? SystemPlayers.GetHeroPlayerData();
    }

    public static GameObject GetHeroObject()
    {
        PlayerData hero = GetHeroPlayerData();
        return hero != null ? hero.GameObject : null;
    }

    public static BossEncounter GetBossEncounter()
    {
        return HasInstance() ? Get.m_bossEncounter : null;
    }

    public static bool GetBossEncounterActive()
    {
        BossEncounter e = GetBossEncounter();
        return e != null && e.GetActive();
    }

    public static bool GetHeroBattleActive()
    {
        return HasInstance() && Get.m_heroBattleActive;
    }

    public static GhostPickupManager GetGhostPickupManager()
    {
        return HasInstance() ? Get.m_ghostPickupManager : null;
    }

    public static CameraMain GetCamera()
    {
        return HasInstance() ? Get.m_camera : null;
    }

    public static GUIGame GetGUI()
    {
        return HasInstance() ? Get.m_gui : null;
    }

    public static Camera GetCameraGUI()
    {
        return HasInstance() ? Get.m_cameraGUI : null;
    }

    public static SpawnGroup GetWeaponsGroup()
    {
        return HasInstance() ? Get.m_weaponsGroup : null;
    }
}
