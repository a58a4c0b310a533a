/*
 * Drives the developer keys through the host and checks what they leave on disk and in loaded
 * assets. F8 writes an export folder whose file count must match the number the key reports. F9,
 * pressed twice, switches one clip's atlas to its tinted copy and back.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 4: developer keys with DebugKeys on (the fixture's CrawlMod.Debug.cfg).
    [Collection("Host")]
    public class DevKeysTests
    {
        private readonly HostFixture m_host;
        public DevKeysTests(HostFixture host) { m_host = host; }

        [Fact]
        public void F8ExportsEveryAtlasAndClipAndF9TogglesTheTint()
        {
            string dir = Path.Combine(m_host.Root, "BepInEx/plugins/CrawlFurther/ex2d_export");
            string said = m_host.Run("key F8");
            int reported = int.Parse(System.Text.RegularExpressions.Regex.Match(said, @"ex2D export: (\d+) files").Groups[1].Value);
            // The minus one leaves index.txt out of the count, so a report of 40 files must meet
            // 41 files in the folder.
            Assert.Equal(reported, Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length - 1); // all but index.txt
            byte[] png = File.ReadAllBytes(Path.Combine(dir, "atlases/AtlasEnemies.png"));
            // Every PNG file begins with the byte 0x89 and the letters PNG.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
            Assert.Contains("\"cellW\"", File.ReadAllText(Path.Combine(dir, "atlases/AtlasEnemies.json")));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(dir, "clips"), "*.json"));
            Assert.Contains("AtlasEnemies", File.ReadAllText(Path.Combine(dir, "index.txt")));

            // Any loaded clip whose first frame draws from AtlasEnemies will do; First throws if
            // there is none.
            exSpriteAnimClip clip = UnityEngine.Resources.FindObjectsOfTypeAll<exSpriteAnimClip>()
                .First(c => c.frameInfos.Count > 0 && c.frameInfos[0].atlas != null && c.frameInfos[0].atlas.name == "AtlasEnemies");
            m_host.Run("key F9");
            Assert.Equal("AtlasEnemies_ModTint", clip.frameInfos[0].atlas.name);
            m_host.Run("key F9");
            Assert.Equal("AtlasEnemies", clip.frameInfos[0].atlas.name);
        }
    }
}
