using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
    /// <summary>Tags my chip so the pixel chain leaves it pure.</summary>
    public class JinxChipTag : MonoBehaviour { }
}
