// The start: does the engine's part and no more. It builds the scene (SceneBuilder), then runs one
// frame per line of standard input, the line naming the KeyCodes held during that frame.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string dataPath = Environment.GetEnvironmentVariable("EMU_DATA_PATH");
        if (string.IsNullOrEmpty(dataPath))
        {
            dataPath = Path.Combine(Environment.CurrentDirectory, "data");
        }
        SceneBuilder.Scene scene = SceneBuilder.Build(dataPath);

        string line;
        while (!EngineRunner.QuitRequested && (line = Console.ReadLine()) != null)
        {
            List<KeyCode> held = new List<KeyCode>();
            foreach (string name in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (Enum.TryParse(name, true, out KeyCode key))
                {
                    held.Add(key);
                }
                else
                {
                    Console.Error.WriteLine("Unknown KeyCode: " + name);
                }
            }
            EngineRunner.RunFrame(held);
            scene.ReportScreen(Console.Out);
        }
        EngineRunner.Quit();
        return 0;
    }
}
