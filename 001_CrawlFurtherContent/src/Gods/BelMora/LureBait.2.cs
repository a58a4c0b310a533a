using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora;

/// <summary>Angler Fish: the longer it goes without attacking the brighter the bait (three clips), and the pull reaches further with it. Attacking spends the charge.</summary>
public class LureBait : BelBehaviour
{
    public const float BaseReach = 40f, PerStep = 15f, Tug = 24f, StepTime = 1f;
    public const int MaxSteps = 3;
    /// <summary>Bait lit 1..3: idle and run for each step of the charge.</summary>
    public static exSpriteAnimClip[] LitIdle;
    public static exSpriteAnimClip[] LitRun;
    int m_steps;
    float m_quiet;

    protected override void OnEnable()
    {
        base.OnEnable();
        m_steps = 0;
        m_quiet = 0;
    }

    void Update()
    {
        if (!Alive) return;
        if (InAttack) { m_quiet = 0; return; }
        m_quiet += Time.deltaTime;
        if (m_steps < MaxSteps && m_quiet >= StepTime) { m_quiet = 0; SetSteps(m_steps + 1); }
    }

    void SetSteps(int n)
    {
        m_steps = n;
        bool any = n > 0 && LitIdle != null && LitRun != null;
        SetStance(any ? LitIdle[n - 1] : null, any ? LitRun[n - 1] : null);
    }

    public void BelLureTug()
    {
        GameObject hero = ModUtil.Hero();
        float reach = BaseReach + PerStep * m_steps;
        SetSteps(0);                                            // resets after an attack
        m_quiet = 0;
        if (hero == null || !Alive) return;
        Vector2 hp = hero.transform.position;
        if ((hp - Me).sqrMagnitude > reach * reach || !ModUtil.Clear(Me, hp)) return;
        BelWater.Drag(this, hero, Me + Face * 10, Tug, 0.2f);
    }

    public override void OnAttackSpawned(GameObject fx, GameObject template)
    {
        m_quiet = 0;
        if (template != null) SetSteps(0);
    }
}
