using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora;

/// <summary>Gulper Eel: the whole body is a maw. When the hero steps in, it lurches forward and shuts - the hero is inside for a beat, then spat out; while full it is slow and takes harder hits.</summary>
public class GulperSwallow : BelBehaviour
{
    public const float Gulp = 30f, Inside = 0.8f, Spit = 50f, After = 2f, Weak = 1.5f, Slow = 0.5f, Gag = 1f;
    public const float MouthLen = 30f, MouthW = 12f;
    /// <summary>Full: idle and run while the hero is held and a while after.</summary>
    public static exSpriteAnimClip FullIdle;
    public static exSpriteAnimClip FullRun;
    /// <summary>Played when the gulp misses.</summary>
    public static exSpriteAnimClip GagClip;
    float m_full;
    GameObject m_held;
    readonly System.Collections.Generic.List<Renderer> m_hidden = new System.Collections.Generic.List<Renderer>();

    protected override void OnEnable()
    {
        base.OnEnable();
        m_full = 0;
        m_held = null;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Release(false);
    }

    public void BelGulp()
    {
        if (!Alive) return;
        // Jump forward and shut.
        Vector2 fwd = Face;
        Shift(fwd * Gulp);
        GameObject h = ModUtil.Hero();
        bool eaten = false;
        if (h != null && m_held == null)
        {
            Vector2 rel = (Vector2)h.transform.position - Me;
            float along = Vector2.Dot(rel, fwd), across = Mathf.Abs(rel.x * fwd.y - rel.y * fwd.x);
            eaten = along > -4 && along < MouthLen && across < MouthW && ModStatus.AllowCrowdControl(h);
        }
        if (eaten) StartCoroutine(Digest(h));
        else Hold(GagClip, Gag);
    }

    System.Collections.IEnumerator Digest(GameObject hero)
    {
        m_held = hero;
        SetFull(After + Inside);
        Hide(hero, true);
        Player player = hero.GetComponent<Player>();
        if (player != null) player.Stun(Inside, true);            // the player cannot act
        DamageSource src = Own;
        float t = 0;
        int chews = 0;
        while (t < Inside && Alive && hero != null && hero.activeInHierarchy)
        {
            t += Time.deltaTime;
            ModUtil.Teleport(hero, Mouth());
            // The squeeze: two beats across the hero's time in the maw.
            if (chews < 2 && t >= (chews == 0 ? 0.25f : 0.6f))
            {
                chews++;
                if (BelMoraFx.GulperChew != null) FxFactory.SpawnOwned(BelMoraFx.GulperChew, (Vector2)hero.transform.position, src);
            }
            yield return null;
        }
        Release(true);
    }

    Vector2 Mouth()
    {
        // The throat, in front of the mouth, where the floor is.
        Vector2 p = ModUtil.SafePoint(Me, Me + Face * MouthW, 2f);
        return p;
    }

    void Release(bool spit)
    {
        GameObject hero = m_held;
        m_held = null;
        if (hero == null) return;
        Hide(hero, false);
        if (!spit || !hero.activeInHierarchy) return;
        Vector2 to = ModUtil.SafePoint(Me, Me + Face * Spit, 6f);
        ModUtil.Teleport(hero, to);
        if (BelMoraFx.Splash != null) SystemPool.Spawn(BelMoraFx.Splash, to);
        if (BelMoraFx.Brine != null) FxFactory.SpawnOwned(BelMoraFx.Brine, to, Own);
    }

    /// <summary>The hero is in the maw: every shown renderer is hidden, and shown again on release.</summary>
    void Hide(GameObject hero, bool hide)
    {
        if (hide)
        {
            m_hidden.Clear();
            foreach (Renderer r in hero.GetComponentsInChildren<Renderer>())
                if (r.enabled) { r.enabled = false; m_hidden.Add(r); }
        }
        else
        {
            foreach (Renderer r in m_hidden) if (r != null) r.enabled = true;
            m_hidden.Clear();
        }
    }

    void SetFull(float seconds)
    {
        bool was = m_full > 0;
        m_full = seconds;
        if (was) return;
        SetStance(FullIdle, FullRun);
        SpeedScale(Slow);
    }

    public override float HeroHitScale(DamageInfo d)
    {
        return m_full > 0 ? Weak : 1f;
    }

    void Update()
    {
        if (m_full <= 0) return;
        m_full -= Time.deltaTime;
        if (m_full > 0) return;
        SetStance(null, null);
        SpeedScale(1f);
    }
}
