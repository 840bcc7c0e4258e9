// The game's assets: levels.json loaded once a run into LevelPack, LevelData, BonusLevel and shop skins, which outlive scene loads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Holds the parsed assets in static fields, so every scene GameHost builds after Load receives the
/// same LevelPack, BonusLevel and skin instances.
/// </summary>
public static class GameData
{
    public static LevelPack tutorialPack, levelPack;
    public static List<BonusLevel> bonusLevels;
    public static ShopController.Skin[] skins, skins2;
    /// <summary>
    /// Set only after every property has been read; if parsing throws, the flag stays false and a
    /// later Load reads the file again from the start.
    /// </summary>
    static bool s_Loaded;

    public static void Load()
    {
        // GameHost.Start calls Load on every start, so after the first success this return keeps
        // the existing instances.
        if (s_Loaded) return;
        // The path is resolved against the program's base directory, not the working directory;
        // every value is read out inside this block, before the document is disposed.
        using (var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "levels.json"))))
        {
            var root = doc.RootElement;
            // A missing required property makes GetProperty throw KeyNotFoundException, which
            // leaves Load unfinished.
            tutorialPack = Pack(root.GetProperty("tutorialPack"));
            levelPack = Pack(root.GetProperty("levelPack"));
            bonusLevels = new List<BonusLevel>();
            foreach (var b in root.GetProperty("bonusLevels").EnumerateArray())
            {
                var bonus = ScriptableObject.CreateInstance<BonusLevel>();
                bonus.name = b.GetProperty("name").GetString();
                bonus.texture = new Sprite(bonus.name);
                bonus.stages = b.GetProperty("stages").EnumerateArray().Select(Level).ToArray();
                bonusLevels.Add(bonus);
            }
            skins = Skins(root.GetProperty("skins"));
            skins2 = Skins(root.GetProperty("skins2"));
        }
        s_Loaded = true;
    }

    static LevelPack Pack(JsonElement e)
    {
        var pack = ScriptableObject.CreateInstance<LevelPack>();
        pack.name = e.GetProperty("name").GetString();
        pack.looped = e.GetProperty("looped").GetBoolean();
        pack.levels = e.GetProperty("levels").EnumerateArray().Select(Level).ToList();
        return pack;
    }

    static LevelData Level(JsonElement e)
    {
        var level = ScriptableObject.CreateInstance<LevelData>();
        level.name = e.GetProperty("name").GetString();
        level.guid = e.GetProperty("guid").GetString();
        level.goalContour = e.GetProperty("goalContour").EnumerateArray().Select(Point).ToList();
        JsonElement p;
        // Both bonus positions are optional; when one is absent, the field keeps whatever
        // LevelData starts with.
        if (e.TryGetProperty("bonusGoalPinPosition", out p)) level.bonusGoalPinPosition = Point(p);
        if (e.TryGetProperty("bonusGoalPosition", out p)) level.bonusGoalPosition = Point(p);
        return level;
    }

    /// <summary>
    /// Reads the first two array items as floats, so [1.5, -2] becomes (1.5, -2); any further items
    /// are ignored.
    /// </summary>
    static Vector2 Point(JsonElement e) => new Vector2(e[0].GetSingle(), e[1].GetSingle());

    static ShopController.Skin[] Skins(JsonElement e) => e.EnumerateArray().Select(s => s.GetString())
        .Select(n => new ShopController.Skin { name = n, mat = new Material(n), icon = new Sprite(n) }).ToArray();
}
