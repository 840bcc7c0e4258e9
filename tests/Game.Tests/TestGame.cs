using System;
using System.IO;
using System.Reflection;
using UnityEngine;

// Starts the game through the host with fresh prefs. The data folder is one for the whole test run, as
// Application.persistentDataPath is one for the whole life of the app (Analytics keeps its file there).
static class TestGame
{
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
    static readonly string Prefs = Path.Combine(Folder, "prefs.json");

    // A new install: no save and no notification permission yet.
    public static string Start(params (string key, int value)[] prefs)
    {
        Directory.CreateDirectory(Folder);
        File.Delete(Prefs);
        File.Delete(Path.Combine(Folder, "notifications.txt"));
        Engine.Reset();
        PlayerPrefs.Open(Prefs);
        foreach (var p in prefs) PlayerPrefs.SetInt(p.key, p.value);
        PlayerPrefs.Save();
        return Relaunch();
    }

    // The app started again on the same phone. A new process would not keep these static flags.
    public static string Relaunch()
    {
        typeof(NotificationBoss).GetField("m_IsInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        typeof(Analytics).GetField("m_Disabled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        return GameHost.Start(Prefs);
    }
}
