using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Vhorrul;
/// A wickling that can relight its tail and bites harder while it burns.
///
/// Once its tail is out it seeks the nearest fire; touching one makes the tail hot,
/// and the next bite sets the hero on fire.
public class WicklingRelight : VhorrulBehaviour
{
    public const float HotBonus = 0.3f;
    /// How close a fire must be to relight the tail.
    public const float TouchRange = 9;
    /// How far it goes looking for fire once its tail is out.
    public const float SeekRange = 70;
    public static exSpriteAnimClip IdleOut, RunOut, IdleHot, RunHot;

    enum Tail { Lit, Out, Hot }
    Tail m_tail;

    protected override void OnEnable() { base.OnEnable(); m_tail = Tail.Lit; }

    /// The Gutter — puts the tail out.
    public void VhGutter() => Set(Tail.Out);

    void Set(Tail t)
    {
        m_tail = t;
        SetStance(t == Tail.Hot ? IdleHot : t == Tail.Out ? IdleOut : null,
                  t == Tail.Hot ? RunHot : t == Tail.Out ? RunOut : null);
    }

    void Update()
    {
        if (!Alive || m_tail != Tail.Out) { Steer(null); return; }
        if (FireNear(TouchRange) != null)
        {
            Set(Tail.Hot);
            Steer(null);
            if (VhorrulFx.Flare != null)
                ModAttach.Spawn(VhorrulFx.Flare, gameObject, new Vector2(Face.x >= 0 ? -8 : 8, 10), 0.03f);
            return;
        }
        var f = IsBot && !InAttack && HeroDist > 34 ? FireNear(SeekRange) : null;
        Steer(f != null ? f.Pos : null);
    }

    public override void OnHitHero(DamageInfo d)
    {
        if (!From(d, VhorrulFx.WickBite)) return;
        if (m_tail == Tail.Out) { d.m_status = null; return; }      // the gutted tail carries no status
        if (m_tail == Tail.Hot)
        {
            d.m_amount += HotBonus;
            d.m_status = VhorrulFx.OnFire;
            Set(Tail.Lit);                                          // and it is spent
        }
    }
}
