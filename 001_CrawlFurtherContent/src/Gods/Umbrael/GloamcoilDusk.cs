using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Umbrael;

/// The Gloamcoil: *will not be beaten — it feeds*.
///
/// While it stands in a darkness patch, that patch grows, up to a cap.
public class GloamcoilDusk : UmbraelBehaviour
{
    /// How fast it grows the patch it stands in, per second, and the cap.
    public const float Rate = 4;
    public const float Max = 30;

    void Update()
    {
        if (!Alive) return;
        var d = DarknessFx.At(Me);
        if (d != null) d.Grow(Rate * Time.deltaTime, Max);
    }
}
