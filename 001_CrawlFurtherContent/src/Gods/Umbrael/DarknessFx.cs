using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Umbrael;

/// A patch of darkness on the floor, with a radius that can grow.
public class DarknessFx : Registered<DarknessFx>
{
    public float radius = 22;
    float m_base;
    GameObject m_edge;
    int m_edgeStep = -1;

    /// Sets the base radius and drops the edge.
    public void Reset(float r) { m_base = radius = r; DropEdge(); }

    public static bool Covers(Vector2 p)
    {
        for (int i = 0; i < All.Count; i++)
            if (All[i] != null && (All[i].Pos - p).sqrMagnitude < All[i].radius * All[i].radius)
                return true;
        return false;
    }

    /// The shade under this point, or null. For things that care WHICH one.
    public static DarknessFx At(Vector2 p)
    {
        for (int i = 0; i < All.Count; i++)
            if (All[i] != null && (All[i].Pos - p).sqrMagnitude < All[i].radius * All[i].radius)
                return All[i];
        return null;
    }

    /// Grows the radius up to a cap, and steps the pooled edge effect to the
    /// clip that matches the current size.
    public void Grow(float px, float max)
    {
        if (radius >= max) return;
        radius = Mathf.Min(max, radius + px);

        var rad = UmbraelFx.DuskRadii;
        var anims = UmbraelFx.DuskEdges;
        if (UmbraelFx.DuskEdge == null || anims == null) return;
        int step = -1;
        for (int i = 0; i < rad.Length; i++) if (radius >= rad[i] - 2) step = i;
        if (step < 0 || step == m_edgeStep) return;

        if (m_edge == null || !m_edge.activeInHierarchy)
        {
            m_edge = SystemPool.Spawn(UmbraelFx.DuskEdge, Pos);
            if (m_edge == null) return;
        }
        m_edgeStep = step;
        var anim = m_edge.GetComponent<exSpriteAnimation>();
        var clip = anims[step];
        if (anim == null || clip == null) return;
        if (anim.GetAnimation(clip.name) == null) anim.AddAnimation(clip);
        anim.Play(clip.name);
    }

    /// Keeps the edge on the shade every frame.
    void LateUpdate()
    {
        if (m_edge == null) return;
        if (!m_edge.activeInHierarchy) { m_edge = null; m_edgeStep = -1; return; }
        // Set the position but keep the edge's own z.
        var p = transform.position;
        m_edge.transform.position = new Vector3(p.x, p.y, m_edge.transform.position.z);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        DropEdge();
    }

    void DropEdge()
    {
        if (m_edge != null && m_edge.activeInHierarchy && !SystemMain.GetDeloadInProgress())
            SystemPool.Despawn(m_edge);
        m_edge = null;
        m_edgeStep = -1;
        if (m_base > 0) radius = m_base;
    }
}
