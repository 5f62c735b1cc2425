/*
 * Runs the app on a fresh "start" data folder with a script of tree dumps, a renderer click and
 * two back keys, then checks the main-screen views, the checked cover-art toggle and the exit
 * question.
 */
using Xunit;

namespace GarneTia.Tests
{
    public class StartTests
    {
        [Fact]
        public void AppStartsWithMainScreenSettingsAndExitQuestion()
        {
            string output = Harness.RunApp(Harness.DataDir("start"), "until #lvServer; tree; click btnRenderer; tree; key BACK; wait 300; key BACK; tree");
            foreach (var id in new[] { "#lvServer", "#lvList_play", "#linPlayer", "#linNavigation", "#btnRendererText" })
                Assert.Contains(id, output);
            Assert.Contains("#tbCoverArt checked", output);
            Assert.Contains("Exit", output);
        }
    }
}
