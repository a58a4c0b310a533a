using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene;

/// <summary>
/// Plants a ring of seeds around where it appears, once, at evenly spaced
/// angles from a random offset and at a random distance each.
/// </summary>
public class ScatterSeeds : MonoBehaviour {
    public int count = 3;
    private bool m_done;

    private void OnEnable() { m_done = false; }
    private void Update() {
        if (m_done) { return; }
        m_done = true;
        Vector2 c = transform.position;
        var src = FxFactory.SourceOf(gameObject);
        float offset = UnityEngine.Random.Range(0f, 360f);
        for (int i = 0; i < count; i++) {
            Vector2 d = Quaternion.Euler(0, 0, offset + (360f / count) * i) * Vector2.right * UnityEngine.Random.Range(9f, 14f);
            Orchard.Plant(SylveneFx.Seed, c, c + d, src);
        }
    }
}
