// Stand-in for the game's Ghost: the ghost body of a dead monster player, which spawns fodder.
using System;
using System.Collections;
using UnityEngine;

public class Ghost : MonoBehaviour
{
    private float m_fodderOpacity = 1f;
    private float m_spawnDelay = 1f;
    private float m_delayLeft;

    // A new ghost waits a moment before it may act.
    private void OnEnable()
    {
        m_delayLeft = m_spawnDelay;
    }

    // The ghost's Special spawns its fodder (its Player reads its Attack).
    private void Update()
    {
        if (m_delayLeft > 0f) m_delayLeft -= Time.deltaTime;
        Player p = GetComponent<Player>();
        PlayerData pd = p != null ? p.GetPlayerData() : null;
        if (pd != null && pd.GameObject == gameObject && pd.GetInputDownSpecial()) SpawnFodder();
    }

    public void SkipGhostSpawnDelay()
    {
        m_delayLeft = 0f;
    }

    public bool GetCanAct()
    {
        return m_delayLeft <= 0f;
    }

    // Spawns a fodder body in front of the ghost for its player; false when the player has none.
    private bool SpawnFodder()
    {
        Player p = GetComponent<Player>();
        PlayerData pd = p != null ? p.GetPlayerData() : null;
        if (pd == null || !GetCanAct() || !pd.CanSpawnFodder() || !Singleton<SystemLevel>.HasInstance()) return false;
        return SystemLevel.Get.SpawnFodder(p, transform.position);
    }

    public bool TrySpawnFodder()
    {
        return SpawnFodder();
    }

    private IEnumerator CoroutineFlashFodderOpacity(float time)
    {
        float t = 0f;
        while (t < time)
        {
            t += Time.deltaTime;
            m_fodderOpacity = Mathf.PingPong(t * 4f, 1f);
            yield return null;
        }
        m_fodderOpacity = 1f;
    }

    public float GetFodderOpacity()
    {
        return m_fodderOpacity;
    }
}
