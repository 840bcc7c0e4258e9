using System;
using System.IO;
using UnityEngine;

// Starts the game through the host with fresh prefs. The data folder is one for the whole test run, as
// Application.persistentDataPath is one for the whole life of the app (Analytics keeps its file there).
static class TestGame
{
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

    public static string Start(params (string key, int value)[] prefs)
    {
        Directory.CreateDirectory(Folder);
        var path = Path.Combine(Folder, "prefs.json");
        File.Delete(path);
        Engine.Reset();
        PlayerPrefs.Open(path);
        foreach (var p in prefs) PlayerPrefs.SetInt(p.key, p.value);
        PlayerPrefs.Save();
        return GameHost.Start(path);
    }
}
