using CrawlFurther.Art;

namespace CrawlFurther.Items
{
    // Maps a frame (atlas and element index) to the frame to draw in its place.
    public delegate void HeroFrameMap(exAtlas atlas, int index, out exAtlas outAtlas, out int outIndex);
}
