using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Builds the scene as the player does, in a fresh data folder, and runs frames on it.
public class TestScene : IDisposable
{
    public readonly SceneBuilder.Scene scene;
    public readonly string folder;

    public TestScene()
    {
        folder = Path.Combine(Path.GetTempPath(), "emu-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        scene = SceneBuilder.Build(Path.Combine(folder, "data"));
        // The test host's own arguments are not a ROM to load.
        scene.menu.gameToLoad = "";
    }

    public void Frames(int count, params KeyCode[] held)
    {
        for (int i = 0; i < count; ++i)
        {
            EngineRunner.RunFrame(held);
        }
    }

    // Loads a ROM as the load overlay does, then runs the frame in which the executor loads it.
    public string LoadRom(byte[] image, string fileName = "game.sfc")
    {
        string path = Roms.Write(folder, fileName, image);
        scene.menu.LoadGame(path);
        Frames(1);
        return path;
    }

    public void Dispose()
    {
        EngineRunner.Quit();
        EngineRunner.Reset();
        Directory.Delete(folder, true);
    }
}
