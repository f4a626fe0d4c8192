/*
 * These tests start a scene with no game and check that the menu and welcome dialog appear and
 * that quitting saves the UI settings, then load a generated ROM and check that it executes
 * frames.
 */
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
            // Quitting writes the UI settings file to the data folder under the test folder.
            Assert.True(File.Exists(Path.Combine(t.folder, "data", "szsnes_ui.data")));
        }
    }

    [Fact]
    public void LoadsASmallRomAndRunsFrames()
    {
        using (TestScene t = new TestScene())
        {
            t.Frames(1);
            t.LoadRom(Roms.Image());
            // Three frames after loading, the loader reports a ROM, the executor runs and the
            // frame number has moved past zero.
            t.Frames(3);
            Assert.True(RomLoader.Instance.Loaded());
            Assert.True(t.scene.executor.IsExecuting());
            Assert.True(t.scene.executor.GetFrameNo() > 0);
        }
    }
}
