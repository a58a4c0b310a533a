using UnityEngine;

namespace CrawlFurther.UI
{
    // Which space a corner's numeral is placed in: the art's rect or the cell's.
    public enum GemCorner { Art, Cell }
}
