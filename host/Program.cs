// The console program: runs the game's scene and reads typed commands, one a line; end of input acts as quit.
using System;
using System.Text;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        var prefs = "playerprefs.json";
        for (int i = 0; i + 1 < args.Length; i++)
            if (args[i] == "--prefs") prefs = args[i + 1];
        Console.WriteLine(GameHost.Start(prefs));
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine(GameHost.Execute(line));
            PlayerPrefs.Save();
        }
        Console.WriteLine(GameHost.Execute("quit"));
        return 0;
    }
}
