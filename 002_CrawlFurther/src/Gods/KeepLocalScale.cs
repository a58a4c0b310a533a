using UnityEngine;

namespace CrawlFurther.Gods
{
    /// <summary>
    /// Restores a transform's localScale every frame, after the game's own updates.
    /// </summary>
    public class KeepLocalScale : MonoBehaviour
    {
        public Vector3 scale = Vector3.one;

        void LateUpdate()
        {
            if (transform.localScale != scale)
                transform.localScale = scale;
        }
    }
}
