using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsWithTheMenuUpRunsAFrameAndSavesSettingsOnQuit()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            Assert.True(t.scene.menu.gameObject.activeSelf);
            Assert.True(t.scene.menu.welcomeDialog.activeSelf);
            EngineRunner.Quit();
            Assert.True(File.Exists(Path.Combine(t.folder, "data", "szsnes_ui.data")));
        }
    }
}
