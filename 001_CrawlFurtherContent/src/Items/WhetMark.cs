using UnityEngine;

namespace CrawlFurther.Content.Items
{
    /// <summary>
    /// Marker component identifying the Whet.
    /// Destroys itself when disabled.
    /// </summary>
    public class WhetMark : MonoBehaviour
    {
        private void OnDisable()
        {
            Destroy(this);
        }
    }
}
