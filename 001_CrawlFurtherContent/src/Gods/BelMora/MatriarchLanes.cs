/*
 * Lays lanes from up to three nearby wells with a clear line to the matriarch, each ending at its
 * feet, and for a few seconds slides the hero along any lane they stand in toward it. BelLanes
 * picks the wells and restarts the Run coroutine, which moves the hero each frame and records when
 * a carry last happened. HitOnHeroScale reads that record to add a flat bonus to a trident thrust
 * soon after.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora;

/// <summary>Fishing Matriarch: lanes laid from the nearest wells to its feet. They carry the hero along toward it (slippery, like a current) and a trident thrust soon after bites harder.</summary>
public class MatriarchLanes : BelBehaviour
{
    public const float Length = 3f, Width = 14f, Carry = 60f, Reach = 150f, CallDist = 70f, Bonus = 0.3f, Brought = 1.5f;
    public const int Lanes = 3;
    /// <summary>Held through the plant: the planting dance in place of idle.</summary>
    public static exSpriteAnimClip PlantLoop;
    readonly List<BelLine> m_lines = new List<BelLine>();
    /// <summary>
    /// Starting at -9 keeps Time.time minus this above Brought, so no bonus before any carry.
    /// </summary>
    float m_carried = -9;

    protected override void OnDisable()
    {
        base.OnDisable();
        ClearLines();
    }

    public void BelLanes()
    {
        if (!Alive || !gameObject.activeInHierarchy) return;
        List<BelPool> near = BelWater.Near(Me, Reach);
        // With fewer than two wells in reach it calls BelTide.CallEarly and looks again.
        if (near.Count < 2) { BelTide.CallEarly(Me, 2, CallDist, Own); near = BelWater.Near(Me, Reach); }
        List<Vector2> from = new List<Vector2>();
        for (int i = 0; i < near.Count && from.Count < Lanes; i++)
            if (ModUtil.Clear(near[i].Pos, Me)) from.Add(near[i].Pos);
        if (from.Count == 0) return;
        Hold(PlantLoop, 3f);
        // Stops a previous run so only one coroutine carries the hero.
        StopAllCoroutines();
        StartCoroutine(Run(from));
    }

    IEnumerator Run(List<Vector2> from)
    {
        while (m_lines.Count < from.Count) m_lines.Add(new BelLine());
        for (int i = 0; i < from.Count; i++) m_lines[i].Lay(BelMoraFx.Lane, from[i], Feet, 12f, rotate: true);
        float t = 0;
        while (t < Length && Alive)
        {
            t += Time.deltaTime;
            GameObject hero = ModUtil.Hero();
            if (hero != null)
            {
                Vector2 hp = hero.transform.position, feet = Feet;
                foreach (Vector2 a in from)
                {
                    Vector2 d = feet - a;
                    float len = d.magnitude;
                    if (len < 1f) continue;
                    Vector2 fwd = d / len;
                    float along = Vector2.Dot(hp - a, fwd), across = Mathf.Abs(Vector2.Dot(hp - a, new Vector2(-fwd.y, fwd.x)));
                    // Carried only from 4 behind the well to 8 short of the feet, and within 7
                    // either side.
                    if (along < -4 || along > len - 8 || across > Width / 2) continue;
                    // At Carry 60 and a 0.016 s frame the hero moves about 1 unit; the break
                    // limits this to one lane per frame.
                    ModUtil.Teleport(hero, ModUtil.SafePoint(hp, hp + fwd * Carry * Time.deltaTime, 2f));
                    m_carried = Time.time;
                    break;
                }
            }
            yield return null;
        }
        ClearLines();
    }

    public override float HitOnHeroScale(DamageInfo d)
    {
        // Adds Bonus as a ratio: an amount of 2 becomes 2.3, a scale of 1.15; the positive check
        // avoids dividing by zero.
        return HitFrom(d, BelMoraFx.TridentThrust) && Time.time - m_carried <= Brought && d.m_amount > 0 ? (d.m_amount + Bonus) / d.m_amount : 1f;
    }

    void ClearLines()
    {
        foreach (BelLine l in m_lines) l.Clear();
    }
}
