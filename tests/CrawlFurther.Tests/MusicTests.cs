using CrawlFurther.UI;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 31: floor music replaced now and then by a track from the content's music/ folder.
    [Collection("Host")]
    public class MusicTests
    {
        private readonly HostFixture m_host;
        public MusicTests(HostFixture host) { m_host = host; }

        [Fact]
        public void AFloorSometimesPlaysTheContentsTrack()
        {
            string playing = null;
            for (int i = 0; i < 40 && playing == null; i++)
            {
                SystemMain.PlayMusic(Constants.Get.m_musicTitle, 0f);   // the title between runs
                m_host.Run("play");
                AudioCue now = SystemAudio.GetMusic();
                if (now != null && now.name.StartsWith("ModMusic_")) playing = now.name;
            }
            Assert.Equal("ModMusic_Silence", playing);
            Assert.Contains("Music: loaded Silence.wav", m_host.Log);
            Assert.Equal("Silence", ModMusic.TrackName(0));

            // the boss fight keeps the game's own music
            SystemMain.PlayMusic(Constants.Get.m_musicBoss, 0f);
            Assert.Same(Constants.Get.m_musicBoss, SystemAudio.GetMusic());
        }
    }
}
